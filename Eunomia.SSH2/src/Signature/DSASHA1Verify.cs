using System;
using System.IO;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

using Eunomia.SSH2.Packets;

namespace Eunomia.SSH2.Signature {
/// <summary>
/// An ssh-dss public key: p, q, g and y.
/// </summary>
public class DSAPublicKey : DsaPublicKeyParameters {
	public DSAPublicKey(BigInteger p, BigInteger q, BigInteger g, BigInteger y) : base(y, new DsaParameters(p, q, g)) {
	}
}

/// <summary>
/// An ssh-dss signature: r and s, of 160 bits each.
/// </summary>
public class DSASignature {
	public BigInteger R;
	public BigInteger S;
}

/// <summary>
/// Decodes ssh-dss keys and signatures (RFC 4253, section 6.6) and checks a DSA signature of the
/// message's SHA-1 hash.
/// </summary>
public class DSASHA1Verify {
	public static DSAPublicKey DecodeSSHDSAPublicKey(byte[] key) {
		TypesReader tr=new TypesReader(key);
		if (!tr.ReadString().Equals("ssh-dss"))
			throw new IOException("This is not a ssh-dss public key");
		BigInteger p=tr.ReadMPINT();
		BigInteger q=tr.ReadMPINT();
		BigInteger g=tr.ReadMPINT();
		return new DSAPublicKey(p, q, g, tr.ReadMPINT());
	}

	public static DSASignature DecodeSSHDSASignature(byte[] sig) {
		TypesReader tr=new TypesReader(sig);
		if (!tr.ReadString().Equals("ssh-dss"))
			throw new IOException("Peer sent wrong signature format");
		byte[] rs=tr.ReadByteString();
		if (rs.Length != 40)
			throw new IOException("Peer sent corrupt signature");
		DSASignature ds=new DSASignature();
		ds.R=new BigInteger(1, rs, 0, 20);
		ds.S=new BigInteger(1, rs, 20, 20);
		return ds;
	}

	public static bool VerifySignature(byte[] message, DSASignature ds, DSAPublicKey dpk) {
		DsaSigner signer=new DsaSigner();
		signer.Init(false, dpk);
		return signer.VerifySignature(DigestUtilities.CalculateDigest("SHA1", message), ds.R, ds.S);
	}
}
}
