using System;
using System.IO;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;

using Eunomia.SSH2.Packets;

namespace Eunomia.SSH2 {
/// <summary>
/// A session channel: one command or subsystem, its output and its exit status.
/// </summary>
public class Session {
	internal Channel channel;

	internal Session(Channel channel) {
		this.channel=channel;
	}

	/// <summary>
	/// Asks the server to forward the session's X11 connections to hostname:port. The server gets a
	/// random fake MIT-MAGIC-COOKIE-1, so that the client knows its own X11 channels and the real
	/// cookie (none when it is null) never leaves this machine.
	/// </summary>
	public void RequestX11Forwarding(string hostname, int port, byte[] cookie, bool singleConnection) {
		byte[] fakeCookie=new byte[16];
		new SecureRandom().NextBytes(fakeCookie);
		string hexCookie=Hex.ToHexString(fakeCookie);
		channel.conn.x11Targets[hexCookie]=new ForwardTarget(hostname, port, cookie);

		TypesWriter tw=channel.NewRequest("x11-req");
		tw.WriteBoolean(singleConnection);
		tw.WriteString("MIT-MAGIC-COOKIE-1");
		tw.WriteString(hexCookie);
		tw.WriteUINT32(0); /* screen number */
		channel.Request(tw);
	}

	public void ExecCommand(string cmd) {
		TypesWriter tw=channel.NewRequest("exec");
		tw.WriteString(cmd);
		channel.Request(tw);
	}

	internal void StartSubSystem(string name) {
		TypesWriter tw=channel.NewRequest("subsystem");
		tw.WriteString(name);
		channel.Request(tw);
	}

	/// <summary>
	/// The command's output; it returns 0 at its end.
	/// </summary>
	public Stream StandardOutput { get { return channel; } }

	/// <summary>
	/// Waits for the server's exit-status or the channel's close; null when no status came.
	/// </summary>
	public int? ExitStatus { get { return channel.WaitExitStatus(); } }

	public void Close() {
		channel.Close();
	}
}
}
