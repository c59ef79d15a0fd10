using System;

using Eunomia.SSH2.Crypto.Cipher;
using Eunomia.SSH2.Crypto.Digest;
using Eunomia.SSH2.Transport;

namespace Eunomia.SSH2.Crypto {
/// <summary>
/// The algorithms that the client offers, most wanted first. Compression is always "none".
/// </summary>
public class CryptoWishList {
	public string[] KexAlgorithms=KexManager.DefaultKexAlgorithmList;
	public string[] ServerHostKeyAlgorithms=KexManager.DefaultServerHostkeyAlgorithmList;
	public string[] C2SEncryptionAlgorithms=BlockCipherFactory.DefaultCipherList;
	public string[] S2CEncryptionAlgorithms=BlockCipherFactory.DefaultCipherList;
	public string[] C2SMACAlgorithms=MAC.DefaultMacList;
	public string[] S2CMACAlgorithms=MAC.DefaultMacList;
}
}
