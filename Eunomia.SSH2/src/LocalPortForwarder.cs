using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Eunomia.SSH2 {
/// <summary>
/// Listens on a port of this machine's loopback; each connection that comes in is joined to a
/// direct-tcpip channel to hostToConnect:portToConnect. Close stops the listening.
/// </summary>
public class LocalPortForwarder : JavaThread {
	private Connection conn;
	private TcpListener listener;
	private string hostToConnect;
	private int portToConnect;

	internal LocalPortForwarder(Connection conn, int localPort, string hostToConnect, int portToConnect) {
		this.conn=conn;
		this.hostToConnect=hostToConnect;
		this.portToConnect=portToConnect;
		listener=new TcpListener(IPAddress.Loopback, localPort);
		listener.Start();
		IsBackground=true;
		Start();
	}

	public override void Run() {
		try {
			while (true) {
				TcpClient s=listener.AcceptTcpClient();
				try {
					StreamForwarder.Pump(conn.OpenChannel("direct-tcpip", hostToConnect, portToConnect, (IPEndPoint)s.Client.RemoteEndPoint), s);
				}
				catch (IOException) {
					s.Close();
				}
			}
		}
		catch (Exception) {
			/* the listener was stopped */
		}
	}

	public void Close() {
		listener.Stop();
	}
}
}
