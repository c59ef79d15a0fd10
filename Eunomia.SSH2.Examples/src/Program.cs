using System;
using System.IO;
using System.Collections;
using System.Globalization;
using Eunomia.SSH2;

#pragma warning disable 1634, 1691

namespace Eunomia.SSH2.Examples
{
	/**
	 * A simple example how to use this library.
	 */
	public static class Program
	{
		/// <summary>
		/// These are set once in Main and read by every test method.
		/// </summary>
		private static String hostName;
		private static Int32 hostPort;
		private static String userName;
		private static String password;

		/**
		 * Create a simple example on the ssh2 library which first outputs the
		 * remote hosts date and then sends a file to the remote host (with scp).
		 *
		 */
		public static void Main()
		{
			Console.Write ("Enter host name: ");
			hostName = Console.ReadLine();
			Console.Write ("Enter host port: ");
			String val = Console.ReadLine();
			if(String.IsNullOrEmpty(val))
				val = "22";
			// Parsing uses the invariant culture, so the port is read the same way on every
			// locale. Blank input means 22, and text that is not a number throws a
			// FormatException.
			hostPort = Int32.Parse(val, NumberStyles.Integer, CultureInfo.InvariantCulture);
			Console.Write ("Enter username: ");
			userName = Console.ReadLine();
			Console.Write ("Enter password: ");
			password = Console.ReadLine();

			// Each test opens and authenticates its own connection, so the tests do not depend on
			// each other's state, only on the fields read above.
			TrySSH();
			TrySFTP("BasicTest.bin");
			TrySCP("BasicTest.bin");
			TryLocalForward();
			TryRemoteForward();
			TryX11Forward();

			Console.Write ("Hit a key to close this program: ");
			Console.ReadKey();
		}

		public static void TrySSH()
		{
			Console.WriteLine("===============> Now testing ssh <====================");

			/* Create a connection instance */

			Connection conn = new Connection(hostName, hostPort);

			/* Now connect */

			conn.Connect();

			/* Authenticate.
			 */

			bool isAuthenticated = conn.AuthenticateWithPassword(userName, password);

			// Environment.Exit ends the whole process at once. The remaining tests never run and
			// this connection is not closed.
			if (isAuthenticated == false)
			{
				Console.WriteLine("Authentication failed.");
				Console.Write ("Hit a key to close this program: ");
				Console.ReadKey();
				Environment.Exit (1);
			}

			/* Create a session */

			Session sess = conn.OpenSession();

			sess.ExecCommand("uname -a && date");

			Console.WriteLine("Here is some information about the remote host:");

			Stream stdout = new StreamGobbler(sess.StandardOutput);

			StreamReader br = new StreamReader(stdout);

			while (true)
			{
				String line = br.ReadLine();
				if (line == null) {
					break;
				}
				Console.WriteLine(line);
			}

			// The exit status is read only after standard output has hit end of stream, when the
			// remote command has finished.
			Console.WriteLine("ExitCode: " + sess.ExitStatus);

			sess.Close();

			conn.Close();
		}

		public static void TrySFTP(String fileName)
		{
			InitFileTransfers(fileName);
			Console.WriteLine("===============> Now testing sftp <====================");
			Connection conn = new Connection(hostName, hostPort);

			conn.Connect();

			bool isAuthenticated = conn.AuthenticateWithPassword(userName, password);

			if (isAuthenticated == false)
			{
				Console.WriteLine("Authentication failed.");
				Console.Write ("Hit a key to close this program: ");
				Console.ReadKey();
				Environment.Exit (1);
			}

			SFTPv3Client client = new SFTPv3Client(conn);

			ArrayList filesTest = client.Ls(".");

			Console.WriteLine(filesTest.Count.ToString(CultureInfo.InvariantCulture));
			// This takes the last entry of the listing. An empty listing would give index -1 and
			// throw ArgumentOutOfRangeException.
			SFTPv3DirectoryEntry dir = (SFTPv3DirectoryEntry) filesTest[filesTest.Count - 1];
			Console.WriteLine("Last file name: " + dir.FileName);

			Console.WriteLine("Sending file to server with sftp.");
			// copy the existing file (xxx.ext) to the server with the name (xxx.ext)
			// (this would overwrite the xxx.ext if it would exist on the server)
			// The original file will not be touched.
			SFTPv3FileHandle handle =
			    client.CreateFileTruncate(fileName);
			FileStream input = new FileStream(fileName, FileMode.Open);
			Byte[] buffer = new Byte[32768];
			Int64 offs = 0;
			Int32 readCount = 0;

			while ((readCount = input.Read(buffer, 0, buffer.Length)) > 0) {
				// Each chunk is written at the running offset, right after the previous one. With
				// the 32768-byte buffer, the 1,048,576-byte test file takes 32 writes and prints
				// 32 dots.
				client.Write(handle, offs, buffer, 0, readCount);
				Console.Write(".");
				offs += readCount;
			}
			input.Close();
			Console.WriteLine(String.Empty);
			Console.WriteLine("Receiving file from server with sftp.");

			// copy the file back to the local system with the same name

			handle = client.OpenFileRO(fileName);

			// This writes back into the file that was just uploaded, so the downloaded bytes
			// replace the local test file in place. The "org" copy keeps the original contents.
			input = new FileStream(fileName, FileMode.OpenOrCreate);
			offs = 0;

			// The loop stops when the handle reports closed or when Read returns a negative count.
			// A zero count writes nothing and moves the offset by zero.
			while (handle.Closed == false) {
				readCount = client.Read(handle, offs, buffer, 0, buffer.Length);
				if (readCount < 0) {
					break;
				}
				input.Write(buffer, 0, readCount);
				Console.Write(".");
				offs += readCount;
			}
			input.Close();
			Console.WriteLine(String.Empty);

			client.Close();

			conn.Close();
		}

		public static void TrySCP(String fileName)
		{
			// The test file is regenerated here, so SCP starts from fresh data and not from the
			// file SFTP wrote back.
			InitFileTransfers(fileName);
			Console.WriteLine("===============> Now testing scp <====================");
			String cwd = Directory.GetCurrentDirectory();

			/* Create a connection instance */
			Connection conn = new Connection(hostName, hostPort);
			Console.WriteLine("current working directory: " + cwd);

			conn.Connect();

			bool isAuthenticated = conn.AuthenticateWithPassword(userName, password);

			if (isAuthenticated == false)
			{
				Console.WriteLine("Authentication failed.");
				Console.Write ("Hit a key to close this program: ");
				Console.ReadKey();
				Environment.Exit (1);
			}

			SCPClient scp = new SCPClient(conn);

			Console.WriteLine("Putting the file to the server");
			// "." is the remote login directory, so the file lands next to where the SFTP copy
			// went.
			scp.Put(fileName, ".");

			Console.WriteLine("Getting the file from the server");
			// The file is fetched into the local working directory, over the copy that was just
			// sent.
			scp.Get(fileName, cwd);

			conn.Close();
		}

		public static void TryLocalForward()
		{
			Console.WriteLine("===============> Now testing local forwarding <====================");

			/* Create a connection instance */

			Connection conn1 = new Connection(hostName, hostPort);

			/* Now connect */

			conn1.Connect();

			/* Authenticate */

			bool isAuthenticated = conn1.AuthenticateWithPassword(userName, password);
			if (isAuthenticated == false)
			{
				Console.WriteLine("Authentication failed.");
				Console.Write ("Hit a key to close this program: ");
				Console.ReadKey();
				Environment.Exit (1);
			}

			/* Ok, now let's setup the forwarding */

			conn1.CreateLocalPortForwarder(2200, hostName, hostPort);

			/* Connect to your local forwarding port */

			Connection conn2 = new Connection("localhost", 2200);

			// This connects to local port 2200, which conn1 forwards over the first connection to
			// hostPort on hostName.
			conn2.Connect();

			isAuthenticated = conn2.AuthenticateWithPassword(userName, password);

			Session sess = conn2.OpenSession();

			sess.ExecCommand("uname -a && date");

			Stream stdout = new StreamGobbler(sess.StandardOutput);

			StreamReader br = new StreamReader(stdout);

			int count = 0;

			while (true)
			{
				String line = br.ReadLine();
				// The line is printed before the null check, so the final end-of-stream read also
				// prints an empty line.
				Console.WriteLine(line);
				if (line == null)
					break;
				count++;
			}

			sess.Close();

			conn2.Close();

			conn1.Close();
			Console.WriteLine("If you see a login banner above, the forward worked.");
			Console.WriteLine("Hit a key to continue...");
			Console.ReadKey();
			Console.WriteLine();
		}

		public static void TryRemoteForward()
		{
			Console.WriteLine("===============> Now testing remote forwarding <====================");

			/* Create a connection instance */

			Connection conn1 = new Connection(hostName, hostPort);

			/* Now connect */

			conn1.Connect();

			/* Authenticate */

			bool isAuthenticated = conn1.AuthenticateWithPassword(userName, password);
			if (isAuthenticated == false)
			{
				Console.WriteLine("Authentication failed.");
				Console.Write ("Hit a key to close this program: ");
				Console.ReadKey();
				Environment.Exit (1);
			}

			/* Ok, now let's setup the remote forwarding.  This tells the
			 * SSH-2 server to open a port and forward any incoming connections
			 * on that port back to you.
			 */

			conn1.RequestRemotePortForwarding(hostName, 2222, hostName, hostPort);

			/* Now we try to connect to the remote forward we just opened */

			Connection conn2 = new Connection(hostName, 2222);

			// The server listens on port 2222 and sends each incoming connection back through
			// conn1 to hostName on hostPort. conn1 must stay open until this session is done.
			conn2.Connect();

			isAuthenticated = conn2.AuthenticateWithPassword(userName, password);

			Session sess = conn2.OpenSession();

			sess.ExecCommand("uname -a && date");

			Stream stdout = new StreamGobbler(sess.StandardOutput);

			StreamReader br = new StreamReader(stdout);

			int count = 0;

			while (true)
			{
				String line = br.ReadLine();
				Console.WriteLine(line);
				if (line == null)
					break;
				count++;
			}
			sess.Close();

			conn2.Close();

			/* This is optional - you can tell the server to stop listening
			 * on the remote forward.
			 */

			conn1.CancelRemotePortForwarding(2222);
			// The remote listener is cancelled while conn1 is still open, since the cancel request
			// travels over it.
			conn1.Close();
			Console.WriteLine("If you see a login banner above, the forward worked.");

			Console.WriteLine("Hit a key to continue...");
			Console.ReadKey();
			Console.WriteLine();
		}

		public static void TryX11Forward()
		{
			Console.WriteLine("===============> Now testing X11 forwarding <====================");

			/* Create a connection instance */

			Connection conn1 = new Connection(hostName, hostPort);

			/* Now connect */

			conn1.Connect();

			/* Authenticate */

			bool isAuthenticated = conn1.AuthenticateWithPassword(userName, password);
			if (isAuthenticated == false)
			{
				Console.WriteLine("Authentication failed.");
				Console.Write ("Hit a key to close this program: ");
				Console.ReadKey();
				Environment.Exit (1);
			}

			/* Open a session */

			Session sess = conn1.OpenSession();

			/* Request X11 forwarding */

			byte[] cookie = null;

			// The forward targets display port 6000 on the local side, the port X display 0
			// conventionally uses. The cookie is null here.
			sess.RequestX11Forwarding("localHost", 6000, cookie, false);

			/* Execute a command that can be used to show some X11 stuff */

			sess.ExecCommand("xwininfo -root");

			Stream stdout = new StreamGobbler(sess.StandardOutput);

			StreamReader br = new StreamReader(stdout);

			int count = 0;

			while (true)
			{
				String line = br.ReadLine();
				Console.WriteLine(line);
				if (line == null)
					break;
				count++;
			}

			sess.Close();

			conn1.Close();
			Console.WriteLine("If you see a bunch of information about an X11 window");
			Console.WriteLine("the forward worked.  Hit a key to continue...");
			Console.ReadKey();
			Console.WriteLine();
		}

		private static void InitFileTransfers(String fileName) {
			if(File.Exists(fileName))
				File.Delete(fileName);
			// The stale "org" copy must be removed first, because File.Copy without overwrite
			// throws an IOException when the target exists.
			if(File.Exists("org" + fileName))
				File.Delete("org" + fileName);
			// create a file to send with random stuff in it.
			Random rand = new Random();
			FileStream output = new FileStream(fileName, FileMode.Create, FileAccess.Write);
			Byte[] tmp = new Byte[1024];
			// The 1024 outer passes write 1024 random bytes each, giving 1024 * 1024 = 1,048,576
			// bytes. The inner loop runs exactly once per pass.
			for(Int32 i = 0; i < 1024; ++i)
			{
				for(Int32 j = 0; j < 1; ++j)
				{
					rand.NextBytes(tmp);
					output.Write(tmp, 0, tmp.Length);
				}
			}
			output.Close();

			// second copy remains unchanged on the local disc, the other one will get
			// modified by the operation
			File.Copy(fileName, "org" + fileName);
		}
	}
}
