using System;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

using Eunomia.SSH2.Packets;

namespace Eunomia.SSH2.Signature {
/// <summary>
/// An ssh-rsa public key: exponent e and modulus n.
/// </summary>
public class RSAPublicKey : RsaKeyParameters {
	public RSAPublicKey(BigInteger e, BigInteger n) : base(false, n, e) {
	}
}

/// <summary>
/// An ssh-rsa signature blob's bytes.
/// </summary>
public class RSASignature {
	public byte[] S;
}

/// <summary>
/// Decodes ssh-rsa keys and signatures (RFC 4253, section 6.6) and checks an RSASSA-PKCS1-v1_5
/// signature with SHA-1.
/// </summary>
public class RSASHA1Verify {
	public static RSAPublicKey DecodeSSHRSAPublicKey(byte[] key) {
		TypesReader tr=new TypesReader(key);
		if (!tr.ReadString().Equals("ssh-rsa"))
			throw new IOException("This is not a ssh-rsa public key");
		BigInteger e=tr.ReadMPINT();
		return new RSAPublicKey(e, tr.ReadMPINT());
	}

	public static RSASignature DecodeSSHRSASignature(byte[] sig) {
		TypesReader tr=new TypesReader(sig);
		if (!tr.ReadString().Equals("ssh-rsa"))
			throw new IOException("Peer sent wrong signature format");
		RSASignature rs=new RSASignature();
		rs.S=tr.ReadByteString();
		return rs;
	}

	public static bool VerifySignature(byte[] message, RSASignature ds, RSAPublicKey dpk) {
		ISigner signer=SignerUtilities.GetSigner("SHA-1withRSA");
		signer.Init(false, dpk);
		signer.BlockUpdate(message, 0, message.Length);
		return signer.VerifySignature(ds.S);
	}
}
}
