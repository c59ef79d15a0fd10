using System;
using Org.BouncyCastle.Math;

using Eunomia.SSH2.DH;
using Eunomia.SSH2.Packets;

namespace Eunomia.SSH2.Transport {
/// <summary>
/// The state of one running key exchange; State is explained where KexManager sets it.
/// </summary>
public class KexState {
	public PacketKexInit LocalKEX;
	public PacketKexInit RemoteKEX;
	public NegotiatedParameters NP;
	public int State=0;
	public BigInteger K;
	public byte[] H;
	public byte[] Hostkey;
	public DHExchange DHX;
	public DHGroupExchange DHGX;
	public DHGexParameters DHGexParameters;
}
}
