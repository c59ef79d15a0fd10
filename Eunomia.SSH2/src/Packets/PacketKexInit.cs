/*
 * Holds one SSH_MSG_KEXINIT message in two forms: the raw payload and the name lists parsed into a
 * KexParameters. One constructor builds the client's message from a CryptoWishList and a random
 * cookie and writes the fields in protocol order. The other copies a received message and reads
 * the same fields back in that order. Either way, Payload keeps the exact bytes that the exchange
 * hash needs.
 */
using System;
using System.IO;
using Org.BouncyCastle.Security;

using Eunomia.SSH2.Crypto;
using Eunomia.SSH2.Transport;

namespace Eunomia.SSH2.Packets {
/// <summary>
/// SSH_MSG_KEXINIT: the client's own, made from a CryptoWishList, or the server's, parsed. The
/// payload is kept as it was sent, since the exchange hash covers it.
/// </summary>
public class PacketKexInit {
	private byte[] payload;
	private KexParameters kp=new KexParameters();

	public PacketKexInit(CryptoWishList cwl, SecureRandom rnd) {
		// Sixteen fresh random bytes make each KEXINIT, and so each exchange hash, differ even
		// when the lists are the same.
		kp.Cookie=new byte[16];
		rnd.NextBytes(kp.Cookie);
		kp.KexAlgorithms=cwl.KexAlgorithms;
		kp.ServerHostkeyAlgorithms=cwl.ServerHostKeyAlgorithms;
		kp.EncryptionAlgorithmsClientToServer=cwl.C2SEncryptionAlgorithms;
		kp.EncryptionAlgorithmsServerToClient=cwl.S2CEncryptionAlgorithms;
		kp.MacAlgorithmsClientToServer=cwl.C2SMACAlgorithms;
		kp.MacAlgorithmsServerToClient=cwl.S2CMACAlgorithms;
		// Compression is fixed at "none" and no languages are offered; neither comes from the wish
		// list.
		kp.CompressionAlgorithmsClientToServer=new string[] { "none" };
		kp.CompressionAlgorithmsServerToClient=new string[] { "none" };
		kp.LanguagesClientToServer=new string[0];
		kp.LanguagesServerToClient=new string[0];

		TypesWriter tw=new TypesWriter(Constants.SSH_MSG_KEXINIT);
		tw.WriteBytes(kp.Cookie);
		tw.WriteNameList(kp.KexAlgorithms);
		tw.WriteNameList(kp.ServerHostkeyAlgorithms);
		tw.WriteNameList(kp.EncryptionAlgorithmsClientToServer);
		tw.WriteNameList(kp.EncryptionAlgorithmsServerToClient);
		tw.WriteNameList(kp.MacAlgorithmsClientToServer);
		tw.WriteNameList(kp.MacAlgorithmsServerToClient);
		tw.WriteNameList(kp.CompressionAlgorithmsClientToServer);
		tw.WriteNameList(kp.CompressionAlgorithmsServerToClient);
		tw.WriteNameList(kp.LanguagesClientToServer);
		tw.WriteNameList(kp.LanguagesServerToClient);
		// Writes first_kex_packet_follows as false, then the reserved uint32 as 0. This write
		// order must match the read order in the parsing constructor.
		tw.WriteBoolean(false);
		tw.WriteUINT32(0);
		payload=tw.GetBytes();
	}

	public PacketKexInit(byte[] msg, int off, int len) {
		// The copy is made before parsing, so Payload is the len bytes from off exactly as
		// received.
		payload=new byte[len];
		Array.Copy(msg, off, payload, 0, len);

		TypesReader tr=new TypesReader(msg, off, len);
		if (tr.ReadByte() != Constants.SSH_MSG_KEXINIT)
			throw new IOException("This is not a KexInitPacket!");

		kp.Cookie=tr.ReadBytes(16);
		kp.KexAlgorithms=tr.ReadNameList();
		kp.ServerHostkeyAlgorithms=tr.ReadNameList();
		kp.EncryptionAlgorithmsClientToServer=tr.ReadNameList();
		kp.EncryptionAlgorithmsServerToClient=tr.ReadNameList();
		kp.MacAlgorithmsClientToServer=tr.ReadNameList();
		kp.MacAlgorithmsServerToClient=tr.ReadNameList();
		kp.CompressionAlgorithmsClientToServer=tr.ReadNameList();
		kp.CompressionAlgorithmsServerToClient=tr.ReadNameList();
		kp.LanguagesClientToServer=tr.ReadNameList();
		kp.LanguagesServerToClient=tr.ReadNameList();
		// The trailing reserved uint32 is left unread, though its bytes stay in Payload.
		kp.FirstKexPacketFollows=tr.ReadBoolean();
	}

	public byte[] Payload { get { return payload; } }

	public KexParameters KexParameters { get { return kp; } }

	public bool FirstKexPacketFollows { get { return kp.FirstKexPacketFollows; } }
}
}
