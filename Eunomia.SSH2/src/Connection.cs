using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Threading;

using Eunomia.SSH2.Packets;
using Eunomia.SSH2.Transport;

namespace Eunomia.SSH2 {
/// <summary>
/// A connection to an SSH-2 server: connect, log in with a password, then open sessions and
/// forward ports over it. The transport's receive thread hands every message that is not part of
/// a key exchange to HandleMessage.
/// </summary>
public class Connection {
	private string hostname;
	private int port;
	internal TransportManager tm;

	private object sync=new object(); /* guards authQueue and globalReply, and is their monitor */
	private Queue authQueue=new Queue();
	private bool serviceAccepted=false;
	private int globalReply;
	private object globalLock=new object(); /* one global request at a time */

	private Hashtable channels=new Hashtable();
	private int nextChannelID=100;
	private ArrayList forwarders=new ArrayList();
	private Hashtable remoteForwards=new Hashtable();
	internal Hashtable x11Targets=new Hashtable();

	public Connection(string hostname) : this(hostname, 22) {
	}

	public Connection(string hostname, int port) {
		this.hostname=hostname;
		this.port=port;
	}

	public ConnectionInfo Connect() {
		return Connect(null);
	}

	/// <summary>
	/// Connects and runs the first key exchange. With no verifier, any host key is accepted.
	/// </summary>
	public ConnectionInfo Connect(IServerHostkeyVerifier verifier) {
		tm=new TransportManager(this);
		try {
			return tm.Initialize(hostname, port, verifier);
		}
		catch (IOException e) {
			tm.Close(e);
			throw new IOException("There was a problem during connect.", tm.reason);
		}
	}

	/// <summary>
	/// True when the server accepts the password, false when it refuses; banners are passed over.
	/// </summary>
	public bool AuthenticateWithPassword(string user, string password) {
		if (!serviceAccepted) {
			TypesWriter sr=new TypesWriter(Constants.SSH_MSG_SERVICE_REQUEST);
			sr.WriteString("ssh-userauth");
			tm.SendMessage(sr.GetBytes());
			if (NextAuthMessage()[0] != Constants.SSH_MSG_SERVICE_ACCEPT)
				throw new IOException("The server did not accept the ssh-userauth service.");
			serviceAccepted=true;
		}

		TypesWriter tw=new TypesWriter(Constants.SSH_MSG_USERAUTH_REQUEST);
		tw.WriteString(user);
		tw.WriteString("ssh-connection");
		tw.WriteString("password");
		tw.WriteBoolean(false);
		tw.WriteString(password);
		tm.SendMessage(tw.GetBytes());

		byte[] msg;
		do {
			msg=NextAuthMessage();
		} while (msg[0] == Constants.SSH_MSG_USERAUTH_BANNER);
		return msg[0] == Constants.SSH_MSG_USERAUTH_SUCCESS;
	}

	private byte[] NextAuthMessage() {
		lock (sync) {
			while (authQueue.Count == 0) {
				if (tm.reason != null)
					throw new IOException("The connection is closed.", tm.reason);
				Monitor.Wait(sync);
			}
			return (byte[])authQueue.Dequeue();
		}
	}

	public Session OpenSession() {
		return new Session(OpenChannel("session", null, 0, null));
	}

	public LocalPortForwarder CreateLocalPortForwarder(int localPort, string hostToConnect, int portToConnect) {
		LocalPortForwarder lpf=new LocalPortForwarder(this, localPort, hostToConnect, portToConnect);
		lock (forwarders)
			forwarders.Add(lpf);
		return lpf;
	}

	/// <summary>
	/// Asks the server to listen on bindAddress:bindPort; each connection that comes in there is
	/// joined to targetAddress:targetPort.
	/// </summary>
	public void RequestRemotePortForwarding(string bindAddress, int bindPort, string targetAddress, int targetPort) {
		ForwardTarget t=new ForwardTarget(targetAddress, targetPort, null);
		t.BindAddress=bindAddress;
		remoteForwards[bindPort]=t;
		try {
			GlobalRequest("tcpip-forward", bindAddress, bindPort);
		}
		catch (IOException) {
			remoteForwards.Remove(bindPort);
			throw;
		}
	}

	public void CancelRemotePortForwarding(int bindPort) {
		ForwardTarget t=(ForwardTarget)remoteForwards[bindPort];
		if (t == null)
			throw new IOException("There is no remote forwarding for port " + bindPort + ".");
		GlobalRequest("cancel-tcpip-forward", t.BindAddress, bindPort);
		remoteForwards.Remove(bindPort);
	}

	private void GlobalRequest(string type, string address, int port) {
		lock (globalLock) {
			TypesWriter tw=new TypesWriter(Constants.SSH_MSG_GLOBAL_REQUEST);
			tw.WriteString(type);
			tw.WriteBoolean(true);
			tw.WriteString(address);
			tw.WriteUINT32(port);
			lock (sync)
				globalReply=0;
			tm.SendMessage(tw.GetBytes());
			lock (sync) {
				while ((globalReply == 0) && (tm.reason == null))
					Monitor.Wait(sync);
				if (globalReply != Constants.SSH_MSG_REQUEST_SUCCESS)
					throw new IOException("The server denied the " + type + " request.");
			}
		}
	}

	/// <summary>
	/// Stops the local port forwarders of this connection and closes it.
	/// </summary>
	public void Close() {
		lock (forwarders) {
			foreach (LocalPortForwarder lpf in forwarders)
				lpf.Close();
		}
		if (tm != null)
			tm.Close(new IOException("Closed due to user request."));
	}

	/// <summary>
	/// Opens a channel and waits for the server's answer. A direct-tcpip channel carries the host
	/// and port to connect to and where the connection came from.
	/// </summary>
	internal Channel OpenChannel(string type, string host, int port, IPEndPoint origin) {
		Channel c=NewChannel();
		TypesWriter tw=new TypesWriter(Constants.SSH_MSG_CHANNEL_OPEN);
		tw.WriteString(type);
		tw.WriteUINT32(c.localID);
		tw.WriteUINT32(Channel.WINDOW);
		tw.WriteUINT32(Channel.MAX_PACKET);
		if (host != null) {
			tw.WriteString(host);
			tw.WriteUINT32(port);
			tw.WriteString(origin.Address.ToString());
			tw.WriteUINT32(origin.Port);
		}
		tm.SendMessage(tw.GetBytes());
		c.WaitOpen();
		return c;
	}

	private Channel NewChannel() {
		lock (channels) {
			Channel c=new Channel(this, nextChannelID++);
			channels[c.localID]=c;
			return c;
		}
	}

	internal void RemoveChannel(Channel c) {
		lock (channels)
			channels.Remove(c.localID);
	}

	internal void HandleMessage(byte[] msg) {
		int type=msg[0];
		TypesReader tr=new TypesReader(msg, 1, msg.Length - 1);

		if ((type >= Constants.SSH_MSG_CHANNEL_OPEN_CONFIRMATION) && (type <= Constants.SSH_MSG_CHANNEL_FAILURE)) {
			Channel c;
			lock (channels)
				c=(Channel)channels[tr.ReadUINT32()];
			if (c != null)
				c.HandleMessage(msg);
			return;
		}

		if (type == Constants.SSH_MSG_CHANNEL_OPEN) {
			HandleChannelOpen(tr);
			return;
		}

		// Requests that the client does not serve, such as hostkeys-00@openssh.com.
		if (type == Constants.SSH_MSG_GLOBAL_REQUEST) {
			tr.ReadString();
			if (tr.ReadBoolean())
				tm.SendMessage(new byte[] { Constants.SSH_MSG_REQUEST_FAILURE });
			return;
		}

		lock (sync) {
			if ((type == Constants.SSH_MSG_REQUEST_SUCCESS) || (type == Constants.SSH_MSG_REQUEST_FAILURE))
				globalReply=type;
			else if ((type == Constants.SSH_MSG_SERVICE_ACCEPT) || ((type >= Constants.SSH_MSG_USERAUTH_REQUEST) && (type < Constants.SSH_MSG_GLOBAL_REQUEST)))
				authQueue.Enqueue(msg);
			Monitor.PulseAll(sync);
		}
	}

	/// <summary>
	/// Accepts a forwarded-tcpip channel for a port that was asked for, and an x11 channel once X11
	/// forwarding was asked for; a StreamForwarder then serves it. Anything else is refused.
	/// </summary>
	private void HandleChannelOpen(TypesReader tr) {
		string type=tr.ReadString();
		int remoteID=tr.ReadUINT32();
		int window=tr.ReadUINT32();
		int maxPacket=tr.ReadUINT32();
		ForwardTarget t=null;
		if (type.Equals("forwarded-tcpip")) {
			tr.ReadString();
			t=(ForwardTarget)remoteForwards[tr.ReadUINT32()];
		}

		if ((t == null) && !(type.Equals("x11") && (x11Targets.Count > 0))) {
			TypesWriter tw=new TypesWriter(Constants.SSH_MSG_CHANNEL_OPEN_FAILURE);
			tw.WriteUINT32(remoteID);
			tw.WriteUINT32(1); /* SSH_OPEN_ADMINISTRATIVELY_PROHIBITED */
			tw.WriteString("Not asked for.");
			tw.WriteString("");
			tm.SendMessage(tw.GetBytes());
			return;
		}

		Channel c=NewChannel();
		c.Opened(remoteID, window, maxPacket);
		TypesWriter cw=new TypesWriter(Constants.SSH_MSG_CHANNEL_OPEN_CONFIRMATION);
		cw.WriteUINT32(remoteID);
		cw.WriteUINT32(c.localID);
		cw.WriteUINT32(Channel.WINDOW);
		cw.WriteUINT32(Channel.MAX_PACKET);
		tm.SendMessage(cw.GetBytes());
		new StreamForwarder(this, c, t).Start();
	}

	/// <summary>
	/// Called once the transport has ended: every waiter wakes up and every channel is closed.
	/// </summary>
	internal void HandleClose() {
		lock (sync)
			Monitor.PulseAll(sync);
		ArrayList all;
		lock (channels)
			all=new ArrayList(channels.Values);
		foreach (Channel c in all)
			c.HandleClose();
	}
}
}
