/*
 * Integration tests for an SSH client library, run against two servers whose host, ports and
 * credentials come from the application settings, plus offline checks that need no server. The
 * static settings fields are read once and shared by every test. Login, Output and Hello are the
 * common paths: Login connects and asserts a password login, Output drains a session's standard
 * output to text, and Hello runs the version-line exchange over in-memory streams. Tests that log
 * in close their sessions and connections themselves.
 */
using System;
using System.IO;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NUnit.Framework;

using Eunomia.SSH2;
using Eunomia.SSH2.Transport;
using Eunomia.SSH2.Util;

namespace Eunomia.Tests
{
	/// <summary>
	/// X11 forwarding, and the rules and error paths that the jobs rest on. The second host is an
	/// OpenSSH server that offers only diffie-hellman-group14-sha1 and ssh-dss.
	/// </summary>
	[TestFixture]
	public static class EunomiaProtocolTests
	{
		static string hostName = ConfigurationManager.AppSettings["hostName"];
		/// <summary>
		/// Parsing with the invariant culture keeps the port independent of the machine's locale.
		/// </summary>
		static int hostPort = int.Parse(ConfigurationManager.AppSettings["hostPort"], NumberStyles.Integer, CultureInfo.InvariantCulture);
		static int secondHostPort = int.Parse(ConfigurationManager.AppSettings["secondHostPort"], NumberStyles.Integer, CultureInfo.InvariantCulture);
		static string userName = ConfigurationManager.AppSettings["userName"];
		static string password = ConfigurationManager.AppSettings["password"];

		/// <summary>
		/// Returning false rejects every host key, which makes Connect throw an IOException.
		/// </summary>
		class RefusingVerifier : IServerHostkeyVerifier
		{
			public bool VerifyServerHostkey(string hostname, int port, string serverHostKeyAlgorithm, byte[] serverHostKey)
			{
				return false;
			}
		}

		/// <summary>
		/// Counts Read calls so a test can see whether a reader keeps reading after end of stream.
		/// </summary>
		class CountingStream : MemoryStream
		{
			public int Reads;

			public override int Read(byte[] buffer, int offset, int count)
			{
				Reads++;
				return base.Read(buffer, offset, count);
			}
		}

		static Connection Login(int port)
		{
			Connection conn = new Connection(hostName, port);
			conn.Connect();
			Assert.IsTrue(conn.AuthenticateWithPassword(userName, password), "Could not login to ssh server");
			return conn;
		}

		static string Output(Session sess)
		{
			// ReadToEnd returns only once the gobbler reports end of stream.
			return new StreamReader(new StreamGobbler(sess.StandardOutput)).ReadToEnd();
		}

		static ClientServerHello Hello(string serverLines)
		{
			// The server's lines are the input and the client's own version line goes into a
			// throwaway stream. A failing exchange throws from the constructor.
			return new ClientServerHello(new MemoryStream(StringEncoder.GetBytes(serverLines)), new MemoryStream());
		}

		[Test]
		public static void TestX11Forward()
		{
			Connection conn = Login(hostPort);
			Session sess = conn.OpenSession();
			// The forwarding is requested before the command starts, so xwininfo has a display to
			// reach.
			sess.RequestX11Forwarding("localhost", 6000, null, false);
			sess.ExecCommand("xwininfo -root");

			StringAssert.Contains("(the root window)", Output(sess));

			sess.Close();
			conn.Close();
		}

		[Test]
		public static void TestGroup14AndDSSHostkey()
		{
			Connection conn = new Connection(hostName, secondHostPort);
			ConnectionInfo info = conn.Connect();
			Assert.AreEqual("diffie-hellman-group14-sha1", info.KeyExchangeAlgorithm);
			Assert.AreEqual("ssh-dss", info.ServerHostkeyAlgorithm);
			Assert.IsTrue(conn.AuthenticateWithPassword(userName, password));

			Session sess = conn.OpenSession();
			sess.ExecCommand("echo hello; exit 3");
			Assert.AreEqual("hello\n", Output(sess));
			Assert.AreEqual(3, sess.ExitStatus);

			sess.Close();
			conn.Close();
		}

		[Test]
		public static void TestRefusedLogins()
		{
			Connection conn = new Connection(hostName, hostPort);
			conn.Connect();
			// A wrong password makes the call return false rather than throw.
			Assert.IsFalse(conn.AuthenticateWithPassword(userName, password + "x"));
			conn.Close();

			Assert.Throws<IOException>(delegate { new Connection(hostName, hostPort).Connect(new RefusingVerifier()); });
		}

		[Test]
		public static void TestClientServerHello()
		{
			// The leading "garbage" line is skipped. A 1.99 version is accepted and the text after
			// the second dash becomes the comment.
			Assert.AreEqual("OpenSSH_9.2", Hello("garbage\r\nSSH-1.99-OpenSSH_9.2\r\n").ServerVersionComment);

			StringAssert.Contains("incompatible", Assert.Throws<IOException>(delegate { Hello("SSH-1.5-old\r\n"); }).Message);
			// Fifty junk lines come before the version line, which is one line too late.
			StringAssert.Contains("first 50 lines", Assert.Throws<IOException>(delegate { Hello(new StringBuilder().Insert(0, "x\r\n", 50) + "SSH-2.0-late\r\n"); }).Message);
			// The carriage return is followed by "y" rather than a line feed.
			StringAssert.Contains("does not end correctly", Assert.Throws<IOException>(delegate { Hello("SSH-2.0-x\ry\n"); }).Message);
		}

		[Test]
		public static void TestGobblerStopsAtEndOfStream()
		{
			CountingStream stream = new CountingStream();
			Assert.AreEqual(-1, new StreamGobbler(stream).ReadByte());
			Thread.Sleep(100);
			// The pause leaves time for any extra read, so a count of one shows reading stops
			// after the first empty result.
			Assert.AreEqual(1, stream.Reads);
		}

		[Test]
		public static void TestMissingRemoteFile()
		{
			Connection conn = Login(hostPort);

			SFTPv3Client sftp = new SFTPv3Client(conn);
			StringAssert.Contains("No such file", Assert.Throws<IOException>(delegate { sftp.OpenFileRO("no-such-file"); }).Message);
			sftp.Close();

			StringAssert.Contains("No such file", Assert.Throws<IOException>(delegate { new SCPClient(conn).Get("no-such-file", "."); }).Message);

			conn.Close();
		}

		[Test]
		public static void TestForwardingsEnd()
		{
			Connection conn = Login(hostPort);
			conn.CreateLocalPortForwarder(2200, hostName, hostPort);
			conn.RequestRemotePortForwarding(hostName, 2222, hostName, hostPort);

			conn.CancelRemotePortForwarding(2222);
			// After cancelling, nothing accepts connections on 2222 any more.
			Assert.Throws<SocketException>(delegate { new TcpClient(hostName, 2222); });

			// Close stops the local forwarder, so the port is free again.
			conn.Close();
			TcpListener listener = new TcpListener(IPAddress.Loopback, 2200);
			// Start throws if port 2200 is still bound.
			listener.Start();
			listener.Stop();
		}
	}
}
