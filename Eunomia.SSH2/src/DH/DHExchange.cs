using System;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

using Eunomia.SSH2.Packets;

namespace Eunomia.SSH2.DH {
/// <summary>
/// Diffie-Hellman over the fixed groups 1 (RFC 2409, 1024 bits) and 14 (RFC 3526, 2048 bits):
/// e=g^x mod p is sent, f is received, and K=f^x mod p is the shared secret.
/// </summary>
public class DHExchange {
	protected BigInteger p;
	protected BigInteger g;
	private BigInteger x;
	private BigInteger e;
	private BigInteger f;
	private BigInteger k;

	public void Init(int group, SecureRandom rnd) {
		DHParameters dp=(group == 1) ? DHStandardGroups.rfc2409_1024 : DHStandardGroups.rfc3526_2048;
		p=dp.P;
		g=dp.G;
		Init(rnd);
	}

	public void Init(SecureRandom rnd) {
		x=new BigInteger(p.BitLength - 1, rnd);
		e=g.ModPow(x, p);
	}

	public BigInteger E { get { return e; } }

	public BigInteger F {
		get { return f; }
		set { f=value; }
	}

	public BigInteger K { get { return k; } }

	public byte[] CalculateH(byte[] clientversion, byte[] serverversion, byte[] clientKexPayload, byte[] serverKexPayload, byte[] hostKey) {
		return CalculateH(clientversion, serverversion, clientKexPayload, serverKexPayload, hostKey, null);
	}

	/// <summary>
	/// The exchange hash H (RFC 4253, section 8; RFC 4419, section 3, when para is given). An f
	/// outside 1 &lt; f &lt; p-1 throws an ArgumentException.
	/// </summary>
	public byte[] CalculateH(byte[] clientversion, byte[] serverversion, byte[] clientKexPayload, byte[] serverKexPayload, byte[] hostKey, DHGexParameters para) {
		if ((f.CompareTo(BigInteger.One) <= 0) || (f.CompareTo(p.Subtract(BigInteger.One)) >= 0))
			throw new ArgumentException("Invalid f specified!");
		k=f.ModPow(x, p);

		TypesWriter tw=new TypesWriter();
		tw.WriteString(clientversion);
		tw.WriteString(serverversion);
		tw.WriteString(clientKexPayload);
		tw.WriteString(serverKexPayload);
		tw.WriteString(hostKey);
		if (para != null) {
			if (para.MinGroupLength != 0)
				tw.WriteUINT32(para.MinGroupLength);
			tw.WriteUINT32(para.PrefGroupLength);
			if (para.MinGroupLength != 0)
				tw.WriteUINT32(para.MaxGroupLength);
			tw.WriteMPInt(p);
			tw.WriteMPInt(g);
		}
		tw.WriteMPInt(e);
		tw.WriteMPInt(f);
		tw.WriteMPInt(k);
		return DigestUtilities.CalculateDigest("SHA1", tw.GetBytes());
	}
}
}
