/*
 * Derives the six keys and IVs of a key exchange. Create calls CalculateKey once for each letter
 * from A to F, passing the length that the chosen cipher or MAC needs. CalculateKey hashes K, H,
 * the letter and the session id, then lengthens the digest and cuts it to that length.
 */
using System;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

using Eunomia.SSH2.Packets;

namespace Eunomia.SSH2.Crypto {
/// <summary>
/// The keys and IVs of both directions, derived from K, H and the session id (RFC 4253,
/// section 7.2).
/// </summary>
public class KeyMaterial {
	public byte[] InitialIVClientToServer;
	public byte[] InitialIVServerToClient;
	public byte[] EncKeyClientToServer;
	public byte[] EncKeyServerToClient;
	public byte[] IntegrityKeyClientToServer;
	public byte[] IntegrityKeyServerToClient;

	public static KeyMaterial Create(string hashType, byte[] H, BigInteger K, byte[] sessionId,
		int keyLengthCS, int blockSizeCS, int macLengthCS, int keyLengthSC, int blockSizeSC, int macLengthSC)
	{
		KeyMaterial km=new KeyMaterial();
		// The letters fix which value is which: A and B are the IVs, C and D the cipher keys, E
		// and F the MAC keys, with client-to-server first in each pair.
		km.InitialIVClientToServer=CalculateKey(hashType, H, K, sessionId, 'A', blockSizeCS);
		km.InitialIVServerToClient=CalculateKey(hashType, H, K, sessionId, 'B', blockSizeSC);
		km.EncKeyClientToServer=CalculateKey(hashType, H, K, sessionId, 'C', keyLengthCS);
		km.EncKeyServerToClient=CalculateKey(hashType, H, K, sessionId, 'D', keyLengthSC);
		km.IntegrityKeyClientToServer=CalculateKey(hashType, H, K, sessionId, 'E', macLengthCS);
		km.IntegrityKeyServerToClient=CalculateKey(hashType, H, K, sessionId, 'F', macLengthSC);
		return km;
	}

	/// <summary>
	/// HASH(K || H || letter || session_id), extended by HASH(K || H || all so far) until it is
	/// long enough.
	/// </summary>
	private static byte[] CalculateKey(string hashType, byte[] H, BigInteger K, byte[] sessionId, char letter, int len) {
		TypesWriter tw=new TypesWriter();
		// K goes in mpint-encoded; the letter goes in as one byte, so 'A' is 0x41.
		tw.WriteMPInt(K);
		tw.WriteBytes(H);
		tw.WriteByte(letter);
		tw.WriteBytes(sessionId);
		byte[] res=DigestUtilities.CalculateDigest(hashType, tw.GetBytes());

		// With SHA1 (20 bytes) and a 32-byte aes256 key, the first digest gives 20 bytes, one
		// round brings it to 40, and the resize cuts it to 32. A 16-byte AES IV needs no extra
		// round and is cut from 20.
		while (res.Length < len) {
			tw=new TypesWriter();
			tw.WriteMPInt(K);
			tw.WriteBytes(H);
			// Each round hashes everything produced so far, not only the last digest.
			tw.WriteBytes(res);
			byte[] more=DigestUtilities.CalculateDigest(hashType, tw.GetBytes());
			byte[] both=new byte[res.Length + more.Length];
			res.CopyTo(both, 0);
			more.CopyTo(both, res.Length);
			res=both;
		}

		Array.Resize(ref res, len);
		return res;
	}
}
}
