using System;
using System.IO;
using Org.BouncyCastle.Math;

namespace Eunomia.SSH2.Packets {
/// <summary>
/// SSH_MSG_KEXDH_INIT: the client's public value e.
/// </summary>
public class PacketKexDHInit {
	private byte[] payload;

	public PacketKexDHInit(BigInteger e) : this(Constants.SSH_MSG_KEXDH_INIT, e) {
	}

	protected PacketKexDHInit(int type, BigInteger e) {
		TypesWriter tw=new TypesWriter(type);
		tw.WriteMPInt(e);
		payload=tw.GetBytes();
	}

	public byte[] Payload { get { return payload; } }
}

/// <summary>
/// SSH_MSG_KEXDH_REPLY: the server's host key, its public value f and its signature of H.
/// </summary>
public class PacketKexDHReply {
	private byte[] hostkey;
	private BigInteger f;
	private byte[] signature;

	public PacketKexDHReply(byte[] msg, int off, int len) : this(Constants.SSH_MSG_KEXDH_REPLY, msg, off, len) {
	}

	protected PacketKexDHReply(int type, byte[] msg, int off, int len) {
		TypesReader tr=new TypesReader(msg, off, len);
		if (tr.ReadByte() != type)
			throw new IOException("This is not a message of type " + type + ".");
		hostkey=tr.ReadByteString();
		f=tr.ReadMPINT();
		signature=tr.ReadByteString();
	}

	public byte[] Hostkey { get { return hostkey; } }

	public BigInteger F { get { return f; } }

	public byte[] Signature { get { return signature; } }
}

/// <summary>
/// SSH_MSG_NEWKEYS.
/// </summary>
public class PacketNewKeys {
	public byte[] Payload { get { return new byte[] { Constants.SSH_MSG_NEWKEYS }; } }
}

/// <summary>
/// SSH_MSG_KEX_DH_GEX_REQUEST_OLD: only the preferred group size.
/// </summary>
public class PacketKexDHGexRequestOld {
	private byte[] payload;

	public PacketKexDHGexRequestOld(DHGexParameters para) {
		TypesWriter tw=new TypesWriter(Constants.SSH_MSG_KEX_DH_GEX_REQUEST_OLD);
		tw.WriteUINT32(para.PrefGroupLength);
		payload=tw.GetBytes();
	}

	public byte[] Payload { get { return payload; } }
}

/// <summary>
/// SSH_MSG_KEX_DH_GEX_REQUEST: minimum, preferred and maximum group size.
/// </summary>
public class PacketKexDHGexRequest {
	private byte[] payload;

	public PacketKexDHGexRequest(DHGexParameters para) {
		TypesWriter tw=new TypesWriter(Constants.SSH_MSG_KEX_DH_GEX_REQUEST);
		tw.WriteUINT32(para.MinGroupLength);
		tw.WriteUINT32(para.PrefGroupLength);
		tw.WriteUINT32(para.MaxGroupLength);
		payload=tw.GetBytes();
	}

	public byte[] Payload { get { return payload; } }
}

/// <summary>
/// SSH_MSG_KEX_DH_GEX_GROUP: the prime P and generator G that the server chose.
/// </summary>
public class PacketKexDHGexGroup {
	private BigInteger p;
	private BigInteger g;

	public PacketKexDHGexGroup(byte[] msg, int off, int len) {
		TypesReader tr=new TypesReader(msg, off, len);
		if (tr.ReadByte() != Constants.SSH_MSG_KEX_DH_GEX_GROUP)
			throw new IOException("This is not a SSH_MSG_KEX_DH_GEX_GROUP message.");
		p=tr.ReadMPINT();
		g=tr.ReadMPINT();
	}

	public BigInteger P { get { return p; } }

	public BigInteger G { get { return g; } }
}

/// <summary>
/// SSH_MSG_KEX_DH_GEX_INIT: as SSH_MSG_KEXDH_INIT, under its own number.
/// </summary>
public class PacketKexDHGexInit : PacketKexDHInit {
	public PacketKexDHGexInit(BigInteger e) : base(Constants.SSH_MSG_KEX_DH_GEX_INIT, e) {
	}
}

/// <summary>
/// SSH_MSG_KEX_DH_GEX_REPLY: as SSH_MSG_KEXDH_REPLY, under its own number.
/// </summary>
public class PacketKexDHGexReply : PacketKexDHReply {
	public PacketKexDHGexReply(byte[] msg, int off, int len) : base(Constants.SSH_MSG_KEX_DH_GEX_REPLY, msg, off, len) {
	}
}
}
