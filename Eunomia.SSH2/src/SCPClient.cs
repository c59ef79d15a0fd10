using System;
using System.IO;
using System.Text;

using Eunomia.SSH2.Util;

namespace Eunomia.SSH2 {
/// <summary>
/// Copies one file to or from the server with the remote scp program, each copy on a session of
/// its own. In scp's protocol a zero byte accepts each step.
/// </summary>
public class SCPClient {
	private Connection conn;

	public SCPClient(Connection conn) {
		this.conn=conn;
	}

	/// <summary>
	/// Sends localFile into remoteTargetDirectory under its own name, with mode 0600.
	/// </summary>
	public void Put(string localFile, string remoteTargetDirectory) {
		Session sess=conn.OpenSession();
		try {
			sess.ExecCommand("scp -t -d " + remoteTargetDirectory);
			Stream io=sess.StandardOutput;
			ReadResponse(io);
			FileInfo fi=new FileInfo(localFile);
			byte[] cline=StringEncoder.GetBytes("C0600 " + fi.Length + " " + fi.Name + "\n");
			io.Write(cline, 0, cline.Length);
			ReadResponse(io);
			using (FileStream fs=fi.OpenRead())
				fs.CopyTo(io);
			io.WriteByte(0);
			ReadResponse(io);
		}
		finally {
			sess.Close();
		}
	}

	/// <summary>
	/// Fetches remoteFile into localTargetDirectory under its own name.
	/// </summary>
	public void Get(string remoteFile, string localTargetDirectory) {
		Session sess=conn.OpenSession();
		try {
			sess.ExecCommand("scp -f " + remoteFile);
			Stream io=sess.StandardOutput;
			io.WriteByte(0);
			/* C<mode> <length> <name> */
			string[] cline=ReadResponse(io).Split(new char[] { ' ' }, 3);
			long remain=Int64.Parse(cline[1]);
			io.WriteByte(0);
			byte[] buf=new byte[32768];
			using (FileStream fs=new FileStream(Path.Combine(localTargetDirectory, cline[2]), FileMode.Create)) {
				while (remain > 0) {
					int n=io.Read(buf, 0, (int)Math.Min(remain, buf.Length));
					if (n == 0)
						throw new IOException("Remote scp terminated unexpectedly.");
					fs.Write(buf, 0, n);
					remain -= n;
				}
			}
			ReadResponse(io);
			io.WriteByte(0);
		}
		finally {
			sess.Close();
		}
	}

	/// <summary>
	/// Reads scp's answer to a step: null for a zero byte; else the line that follows, which is
	/// returned when it announces a file, and thrown as an IOException when it is a refusal (1 or 2).
	/// </summary>
	private static string ReadResponse(Stream io) {
		int c=io.ReadByte();
		if (c == 0)
			return null;
		StringBuilder sb=new StringBuilder();
		while (c != '\n') {
			if (c < 0)
				throw new IOException("Remote scp terminated unexpectedly.");
			sb.Append((char)c);
			c=io.ReadByte();
		}
		if (sb[0] != 'C')
			throw new IOException("Remote scp terminated with error (" + sb.ToString(1, sb.Length - 1) + ").");
		return sb.ToString();
	}
}
}
