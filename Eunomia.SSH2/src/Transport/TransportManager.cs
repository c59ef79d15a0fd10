using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;

using Eunomia.SSH2.Crypto;
using Eunomia.SSH2.Crypto.Cipher;
using Eunomia.SSH2.Crypto.Digest;
using Eunomia.SSH2.Log;
using Eunomia.SSH2.Packets;

namespace Eunomia.SSH2.Transport {
/// <summary>
/// The binary packet protocol over one TCP connection (RFC 4253, section 6): padding, cipher, MAC
/// and sequence numbers. A background thread reads the packets and hands key exchange messages to
/// the KexManager and the others to the Connection. While a key exchange runs, other outgoing
/// messages wait.
/// </summary>
public class TransportManager {
	static readonly Logger log=Logger.GetLogger(typeof(TransportManager));

	private Connection owner;
	private TcpClient sock;
	private Stream stream;
	private KexManager km;
	private SecureRandom random=new SecureRandom();

	private object sendLock=new object(); /* guards the send side, kexOngoing and reason */
	private IBlockCipher sendCipher;
	private MAC sendMac;
	private int sendSeq=0;
	private bool kexOngoing=false;

	private IBlockCipher recvCipher;
	private MAC recvMac;
	private int recvSeq=0;

	/// <summary>
	/// Why the connection ended; null while it is open.
	/// </summary>
	internal Exception reason;

	public TransportManager(Connection owner) {
		this.owner=owner;
	}

	/// <summary>
	/// Connects, exchanges the version lines and runs the first key exchange.
	/// </summary>
	public ConnectionInfo Initialize(string host, int port, IServerHostkeyVerifier verifier) {
		sock=new TcpClient(host, port);
		sock.NoDelay=true;
		stream=sock.GetStream();
		ClientServerHello csh=new ClientServerHello(stream, stream);
		CryptoWishList cwl=new CryptoWishList();
		km=new KexManager(this, csh, cwl, host, port, verifier, random);
		Thread receiver=new Thread(new ThreadStart(ReceiveLoop));
		receiver.IsBackground=true;
		receiver.Start();
		km.InitiateKEX(cwl, new DHGexParameters());
		return km.GetOrWaitForConnectionInfo(1);
	}

	public void SendKexMessage(byte[] msg) {
		lock (sendLock) {
			if (msg[0] == Constants.SSH_MSG_KEXINIT)
				kexOngoing=true;
			WritePacket(msg);
		}
	}

	public void SendMessage(byte[] msg) {
		lock (sendLock) {
			while (kexOngoing && (reason == null))
				Monitor.Wait(sendLock);
			WritePacket(msg);
		}
	}

	public void ChangeSendCipher(IBlockCipher bc, MAC mac) {
		lock (sendLock) {
			sendCipher=bc;
			sendMac=mac;
		}
	}

	public void ChangeReceiveCipher(IBlockCipher bc, MAC mac) {
		recvCipher=bc;
		recvMac=mac;
	}

	public void KexFinished() {
		lock (sendLock) {
			kexOngoing=false;
			Monitor.PulseAll(sendLock);
		}
	}

	/// <summary>
	/// Ends the connection once, with the given reason, and wakes everyone who waits on it.
	/// </summary>
	public void Close(Exception e) {
		lock (sendLock) {
			if (reason != null)
				return;
			reason=e;
			Monitor.PulseAll(sendLock);
		}
		if (sock != null)
			sock.Close();
		if (km != null)
			km.HandleMessage(null, 0);
		owner.HandleClose();
	}

	private void WritePacket(byte[] msg) {
		if (reason != null)
			throw new IOException("The connection is closed.", reason);

		int bs=(sendCipher == null) ? 8 : Math.Max(8, sendCipher.BlockSize);
		int padLen=bs - ((msg.Length + 5) % bs);
		if (padLen < 4)
			padLen += bs;
		byte[] padding=new byte[padLen];
		random.NextBytes(padding);

		TypesWriter tw=new TypesWriter();
		tw.WriteUINT32(msg.Length + 1 + padLen);
		tw.WriteByte(padLen);
		tw.WriteBytes(msg);
		tw.WriteBytes(padding);
		byte[] packet=tw.GetBytes();

		byte[] mac=(sendMac == null) ? new byte[0] : sendMac.Compute(sendSeq, packet, 0, packet.Length);
		if (sendCipher != null)
			sendCipher.Transform(packet, 0, packet.Length);
		stream.Write(packet, 0, packet.Length);
		stream.Write(mac, 0, mac.Length);
		sendSeq++;
	}

	private byte[] ReceivePacket() {
		int bs=(recvCipher == null) ? 8 : Math.Max(8, recvCipher.BlockSize);
		byte[] head=new byte[bs];
		stream.ReadExactly(head, 0, bs);
		if (recvCipher != null)
			recvCipher.Transform(head, 0, bs);

		int len=new TypesReader(head).ReadUINT32() + 4;
		if ((len < bs) || (len > 262144) || ((len % bs) != 0))
			throw new IOException("Illegal packet size! (" + len + ")");

		byte[] packet=new byte[len];
		head.CopyTo(packet, 0);
		stream.ReadExactly(packet, bs, len - bs);
		if (recvCipher != null)
			recvCipher.Transform(packet, bs, len - bs);

		if (recvMac != null) {
			byte[] mac=new byte[recvMac.Size];
			stream.ReadExactly(mac, 0, mac.Length);
			if (!Arrays.FixedTimeEquals(mac, recvMac.Compute(recvSeq, packet, 0, len)))
				throw new IOException("Remote sent corrupt MAC.");
		}
		recvSeq++;

		byte[] msg=new byte[len - 5 - packet[4]];
		Array.Copy(packet, 5, msg, 0, msg.Length);
		return msg;
	}

	/// <summary>
	/// The receive thread. Numbers 20 to 49 belong to the key exchange (RFC 4250, section 4.1.2).
	/// </summary>
	private void ReceiveLoop() {
		try {
			while (true) {
				byte[] msg=ReceivePacket();
				int type=msg[0];

				if ((type == Constants.SSH_MSG_IGNORE) || (type == Constants.SSH_MSG_DEBUG) || (type == Constants.SSH_MSG_UNIMPLEMENTED))
					continue;

				if (type == Constants.SSH_MSG_DISCONNECT) {
					TypesReader tr=new TypesReader(msg, 1, msg.Length - 1);
					int code=tr.ReadUINT32();
					throw new IOException("Peer sent DISCONNECT message (reason code " + code + "): " + tr.ReadString());
				}

				if ((type >= Constants.SSH_MSG_KEXINIT) && (type < 50))
					km.HandleMessage(msg, msg.Length);
				else
					owner.HandleMessage(msg);
			}
		}
		catch (Exception e) {
			log.Log(20, "Receive thread ends: " + e.Message);
			Close(e);
		}
	}
}
}
