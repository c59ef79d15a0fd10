using System;
using Org.BouncyCastle.Math;

namespace Eunomia.SSH2.DH {
/// <summary>
/// Diffie-Hellman over the group that the server chose (RFC 4419).
/// </summary>
public class DHGroupExchange : DHExchange {
	public DHGroupExchange(BigInteger p, BigInteger g) {
		this.p=p;
		this.g=g;
	}
}
}
