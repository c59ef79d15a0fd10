using System;
using System.IO;
using System.Net.Sockets;
using Org.BouncyCastle.Utilities.Encoders;

using Eunomia.SSH2.Util;

namespace Eunomia.SSH2 {
/// <summary>
/// Where a forwarded connection goes, with the real X11 cookie for an X11 target. BindAddress is
/// where the server listens for a remote forwarding.
/// </summary>
internal class ForwardTarget {
	internal string Host;
	internal int Port;
	internal byte[] Cookie;
	internal string BindAddress;

	internal ForwardTarget(string host, int port, byte[] cookie) {
		Host=host;
		Port=port;
		Cookie=cookie;
	}
}

/// <summary>
/// Joins a channel to a TCP connection. Each direction is copied by a thread of its own until
/// either side ends, and then both are closed. For a channel that the server opened, Run first
/// connects to its target; an x11 channel must carry a fake cookie that this client handed out.
/// </summary>
internal class StreamForwarder : JavaThread {
	private Connection conn;
	private Channel c;
	private ForwardTarget target;
	private TcpClient sock;
	private Stream from;
	private Stream to;

	/// <summary>
	/// For a channel that the server opened; target is null for an x11 channel.
	/// </summary>
	internal StreamForwarder(Connection conn, Channel c, ForwardTarget target) {
		this.conn=conn;
		this.c=c;
		this.target=target;
		IsBackground=true;
	}

	private StreamForwarder(Channel c, TcpClient sock, Stream from, Stream to) {
		this.c=c;
		this.sock=sock;
		this.from=from;
		this.to=to;
		IsBackground=true;
	}

	internal static void Pump(Channel c, TcpClient sock) {
		NetworkStream ns=sock.GetStream();
		new StreamForwarder(c, sock, ns, c).Start();
		new StreamForwarder(c, sock, c, ns).Start();
	}

	public override void Run() {
		try {
			if (from == null) {
				Pump(c, Connect());
				return;
			}
			byte[] buf=new byte[16384];
			int n;
			while ((n=from.Read(buf, 0, buf.Length)) > 0)
				to.Write(buf, 0, n);
		}
		catch (Exception) {
			/* either side ended */
		}
		try {
			c.Close();
			if (sock != null)
				sock.Close();
		}
		catch (IOException) {
			/* the connection has ended */
		}
	}

	/// <summary>
	/// Connects to the target. For X11 the setup's authorization (X11 protocol, chapter 8) is read
	/// first, and passed on with the real cookie, or none, in place of the fake one.
	/// </summary>
	private TcpClient Connect() {
		byte[] setup=null;
		if (target == null) {
			byte[] head=new byte[12];
			c.ReadExactly(head, 0, 12);
			bool msb=(head[0] == 'B');
			int nameLen=Get16(head, 6, msb);
			int dataLen=Get16(head, 8, msb);
			byte[] auth=new byte[Pad(nameLen) + Pad(dataLen)];
			c.ReadExactly(auth, 0, auth.Length);
			if (StringEncoder.GetString(auth, 0, nameLen).Equals("MIT-MAGIC-COOKIE-1"))
				target=(ForwardTarget)conn.x11Targets[Hex.ToHexString(auth, Pad(nameLen), dataLen)];
			if (target == null)
				throw new IOException("X11 connection with an unknown cookie refused.");

			byte[] cookie=(target.Cookie == null) ? new byte[0] : target.Cookie;
			byte[] name=StringEncoder.GetBytes((target.Cookie == null) ? "" : "MIT-MAGIC-COOKIE-1");
			setup=new byte[12 + Pad(name.Length) + Pad(cookie.Length)];
			head.CopyTo(setup, 0);
			name.CopyTo(setup, 12);
			cookie.CopyTo(setup, 12 + Pad(name.Length));
			Put16(setup, 6, name.Length, msb);
			Put16(setup, 8, cookie.Length, msb);
		}
		TcpClient s=new TcpClient(target.Host, target.Port);
		if (setup != null)
			s.GetStream().Write(setup, 0, setup.Length);
		return s;
	}

	private static int Pad(int len) {
		return (len + 3) & ~3;
	}

	private static int Get16(byte[] b, int off, bool msb) {
		return msb ? ((b[off] << 8) | b[off + 1]) : ((b[off + 1] << 8) | b[off]);
	}

	private static void Put16(byte[] b, int off, int v, bool msb) {
		b[off]=(byte)(msb ? (v >> 8) : v);
		b[off + 1]=(byte)(msb ? v : (v >> 8));
	}
}
}
