using System;

namespace Eunomia.SSH2 {
/// <summary>
/// Decides whether the host key that a server shows is accepted; false ends the key exchange.
/// </summary>
public interface IServerHostkeyVerifier {
	bool VerifyServerHostkey(string hostname, int port, string serverHostKeyAlgorithm, byte[] serverHostKey);
}
}
