using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;

namespace Eunomia.SSH2.Crypto.Digest {
/// <summary>
/// The HMACs that the client offers; the "-96" ones send only the first 12 bytes. An unknown name
/// throws an ArgumentException.
/// </summary>
public class MAC {
	public static readonly string[] DefaultMacList={ "hmac-sha1", "hmac-sha1-96", "hmac-md5", "hmac-md5-96" };

	private IMac mac;
	private int size;

	public MAC(string type, byte[] key) {
		mac=new HMac((GetKeyLen(type) == 20) ? (IDigest)new Sha1Digest() : new MD5Digest());
		mac.Init(new KeyParameter(key));
		size=type.EndsWith("-96") ? 12 : mac.GetMacSize();
	}

	public static int GetKeyLen(string type) {
		switch (Array.IndexOf(DefaultMacList, type)) {
			case 0: case 1: return 20;
			case 2: case 3: return 16;
		}
		throw new ArgumentException("Unknown MAC " + type);
	}

	public int Size { get { return size; } }

	/// <summary>
	/// The MAC of a packet: HMAC(key, sequence number || unencrypted packet), cut to Size bytes.
	/// </summary>
	public byte[] Compute(int seq, byte[] packet, int off, int len) {
		byte[] seqBytes={ (byte)(seq >> 24), (byte)(seq >> 16), (byte)(seq >> 8), (byte)seq };
		mac.BlockUpdate(seqBytes, 0, 4);
		mac.BlockUpdate(packet, off, len);
		byte[] res=new byte[mac.GetMacSize()];
		mac.DoFinal(res, 0);
		Array.Resize(ref res, size);
		return res;
	}
}
}
