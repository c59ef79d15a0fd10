/*
 * NUnit tests that run against a live SSH server whose host, port and login come from the
 * application config. Every test opens its own Connection, logs in with a password, and fails at
 * once through Assert.Fail if the login is refused. One test runs a shell command, two forward
 * ports and log in again through the tunnel, and two move a file to the server and back. Before
 * the SFTP and SCP tests, InitFileTransfers writes a random test file and an "org" copy of it. The
 * test then compares the file it got back against that copy.
 */
using System;
using System.IO;
using System.Configuration;
using System.Globalization;
using System.Collections;
using NUnit.Framework;

using Eunomia.SSH2;

namespace Eunomia.Tests
{
	[TestFixture]
	public static class EunomiaBasicTests
	{		
		/// <summary>
		/// These fields are read when the class is first used. If hostPort is missing or not
		/// numeric, int.Parse throws, the type fails to initialize, and every test fails.
		/// </summary>
		static string hostName = ConfigurationManager.AppSettings["hostName"];
		static string hpstr = ConfigurationManager.AppSettings["hostPort"];
		static int hostPort = int.Parse(hpstr, NumberStyles.Integer, CultureInfo.InvariantCulture); 
		static string userName = ConfigurationManager.AppSettings["userName"];
		static string password = ConfigurationManager.AppSettings["password"];
		/// <summary>
		/// A relative path, so it resolves against the current directory. Prefixing "org" names the
		/// reference copy that later comparisons use.
		/// </summary>
		static string testFile = "EunomiaTestFile.bin";
		
		[Test] 
		public static void TestSSH()
		{
			Connection conn = new Connection(hostName, hostPort);
			conn.Connect();
			
			bool res = conn.AuthenticateWithPassword(userName, password);
			
			if (res == false)
			{
				Assert.Fail("Could not login to ssh server");
			}
						
			Session sess = conn.OpenSession();
			sess.ExecCommand("uname -a && date");
			
			Stream stdout = new StreamGobbler(sess.StandardOutput);
			
			StreamReader lr = new StreamReader(stdout);
			
			int count = 0;
			
			// Counts lines until ReadLine returns null at end of stream. Only whether any output
			// arrived is checked, not what it says.
			while (true)
			{
				string line = lr.ReadLine();
				
				if (line == null)
					break;
				
				count++;
			}
			
			if (count == 0)
			{
				Assert.Fail("Nothing received from the ssh server for cammand 'uname'"); 
			}
			
			sess.Close();
			conn.Close();
		}
		
		[Test]
		public static void TestSFTP()
		{
			InitFileTransfers();
						
			Connection conn = new Connection(hostName, hostPort);
			conn.Connect();
			
			bool res = conn.AuthenticateWithPassword(userName, password);
			
			if (res == false)
			{
				Assert.Fail("Could not login to ssh server");
			}
			
			SFTPv3Client sftp = new SFTPv3Client(conn);
			
			ArrayList f = sftp.Ls(".");
			
			Console.WriteLine("Command ls returned "+f.Count.ToString(CultureInfo.InvariantCulture)+" entries.");
			
			// Indexing an ArrayList at Count - 1 throws when the listing is empty, so the remote
			// directory must return at least one entry.
			SFTPv3DirectoryEntry lastFile = (SFTPv3DirectoryEntry) f[f.Count - 1];
			
			Console.WriteLine("Last file is: "+lastFile.FileName);
			
			string localFile = testFile;
			
			Console.WriteLine("Sending file to server with sftp.");
			// Opens a remote file with the same relative name as the local one, in the server's
			// working directory.
			SFTPv3FileHandle h = sftp.CreateFileTruncate(localFile);
			FileStream fs = new FileStream(localFile, FileMode.Open);
			byte[] buff = new byte[32768];
			long fileOffset = 0;
			int read;
			
			// With the 1,048,576-byte test file and a 32768-byte buffer, this loop sends 32 writes
			// at offsets 0, 32768 and so on, printing 32 dots.
			while ((read = fs.Read(buff, 0, buff.Length)) > 0)
			{
				sftp.Write(h, fileOffset, buff, 0, read);
				Console.Write(".");
				fileOffset += read;
			}
			fs.Close();
			Console.WriteLine(string.Empty);

			Console.WriteLine("Receiving file from server with sftp.");
			
			h = sftp.OpenFileRO(localFile);
			// The download writes over the local test file that was just uploaded. The comparison
			// with the "org" copy therefore checks the full round trip.
			fs = new FileStream(localFile, FileMode.OpenOrCreate);
			
			fileOffset = 0;
			read = 0; 
			
			while (true)
			{
				// The loop stops when the handle reports it is closed or when Read returns a
				// negative count. Each positive count is appended at the running offset.
				if (h.Closed)
					break;
					
				read = sftp.Read(h, fileOffset, buff, 0, buff.Length);
				
				if (read < 0)
					break;
					
				fs.Write(buff, 0, read);
				fileOffset += read;
			}
			fs.Close();
			
			sftp.Close();
			conn.Close();
			
			// Compares the two files byte for byte. This fails if the downloaded file differs in
			// length or in content from the copy made before the upload.
			FileAssert.AreEqual("org"+localFile, localFile, "File received via sftp is not the same!");
		}
		
		[Test]
		public static void TestSCP()
		{
			InitFileTransfers();
			
			Connection conn = new Connection(hostName, hostPort);
			conn.Connect();
			
			bool res = conn.AuthenticateWithPassword(userName, password);
			
			if (res == false)
			{
				Assert.Fail("Could not login to ssh server");
			}			
			
			string localFile = testFile;
			string localTarget = Directory.GetCurrentDirectory();

			Console.WriteLine("Testing scp.");
			SCPClient scp = new SCPClient(conn);
			
			Console.WriteLine("Doing the put.");
			// Uploads into the server's working directory. The following Get expects to find the
			// file there under the same name, then stores it in the current local directory.
			scp.Put(localFile, ".");
			
			Console.WriteLine("Doing the get.");
			scp.Get(localFile, localTarget);
			
			conn.Close();
			
			FileAssert.AreEqual("org"+localFile, localFile, "File received via scp is not the same!");		
		}
		
		[Test]
		public static void TestLocalForward()
		{
			Connection conn = new Connection(hostName, hostPort);
			conn.Connect();

			bool res = conn.AuthenticateWithPassword(userName, password);
			
			if (res == false)
			{
				Assert.Fail("Could not login to ssh server");
			}
						
			// Local port 2200 is tunnelled through conn to hostPort on hostName, so conn2 below
			// logs in through the tunnel. Port 2200 must be free on this machine.
			conn.CreateLocalPortForwarder(2200, hostName, hostPort);

			// Connects to the local end of the tunnel, which the forwarder set up on the line
			// above.
			Connection conn2 = new Connection("localhost", 2200);
			conn2.Connect();

			res = conn2.AuthenticateWithPassword(userName, password);
			
			if (res == false)
			{
				Assert.Fail("Could not login to ssh server through forwarded port");
			}

			Session sess = conn2.OpenSession();
			sess.ExecCommand("uname -a && date");
			
			Stream stdout = new StreamGobbler(sess.StandardOutput);
			
			StreamReader lr = new StreamReader(stdout);

			int count = 0;
			
			while (true)
			{
				string line = lr.ReadLine();
				
				if (line == null)
					break;
				
				count++;
			}
			
			if (count == 0)
			{
				Assert.Fail("Nothing received from the ssh server for cammand 'uname'"); 
			}
			
			sess.Close();
			conn2.Close();
			conn.Close();
		}

		[Test]
		public static void TestRemoteForward()
		{
			Connection conn = new Connection(hostName, hostPort);
			conn.Connect();

			bool res = conn.AuthenticateWithPassword(userName, password);
			
			if (res == false)
			{
				Assert.Fail("Could not login to ssh server");
			}
						
			// The server listens on port 2222 and sends traffic back through conn to hostName:hostPort.
			// conn2 then reaches the same server through that forward.
			conn.RequestRemotePortForwarding(hostName, 2222, hostName, hostPort);

			// Connects to the port that the server opened for the remote forward.
			Connection conn2 = new Connection(hostName, 2222);
			conn2.Connect();

			res = conn2.AuthenticateWithPassword(userName, password);
			
			if (res == false)
			{
				Assert.Fail("Could not login to ssh server through forwarded port");
			}

			Session sess = conn2.OpenSession();
			sess.ExecCommand("uname -a && date");
			
			Stream stdout = new StreamGobbler(sess.StandardOutput);
			
			StreamReader lr = new StreamReader(stdout);

			int count = 0;
			
			while (true)
			{
				string line = lr.ReadLine();
				
				if (line == null)
					break;
				
				count++;
			}
			
			if (count == 0)
			{
				Assert.Fail("Nothing received from the ssh server for cammand 'uname'"); 
			}
			
			sess.Close();
			conn2.Close();
			conn.Close();
		}
		
		private static void InitFileTransfers()
		{
			// Both files are removed first because File.Copy below throws if its destination
			// already exists.
			if (File.Exists(testFile))
				File.Delete(testFile);
				
			if (File.Exists("org"+testFile))
				File.Delete("org"+testFile);			

			Random r = new Random();
						
			FileStream fs = new FileStream(testFile, FileMode.Create, FileAccess.Write);
			
			byte[] blk = new byte[1024];

			// Writes 1024 blocks of 1024 random bytes, so the file is 1,048,576 bytes. The inner
			// loop runs once per block.
			for (int j = 0;j < 1024;j++)
                                        for (int k = 0;k < 1; k++)
					{
						r.NextBytes(blk);
						fs.Write(blk, 0, blk.Length);
					}

			fs.Close();

			File.Copy(testFile, "org"+testFile);
		}
	}
}
