using System;

namespace Eunomia.SSH2 {
/// <summary>
/// What a key exchange agreed on. KeyExchangeCounter is 1 after the first exchange.
/// </summary>
public class ConnectionInfo {
	public string KeyExchangeAlgorithm;
	public int KeyExchangeCounter;
	public string ClientToServerCryptoAlgorithm;
	public string ServerToClientCryptoAlgorithm;
	public string ClientToServerMACAlgorithm;
	public string ServerToClientMACAlgorithm;
	public string ServerHostkeyAlgorithm;
	public byte[] ServerHostkey;
}
}
