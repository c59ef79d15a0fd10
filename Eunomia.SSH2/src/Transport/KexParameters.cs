/*
 * Holds one side's KEXINIT fields in wire order: the cookie, ten name lists and the guess flag.
 */
using System;

namespace Eunomia.SSH2.Transport {
/// <summary>
/// The name lists of one side's KEXINIT message.
/// </summary>
public class KexParameters {
	/// <summary>
	/// Sixteen bytes when built or parsed by PacketKexInit.
	/// </summary>
	public byte[] Cookie;
	public string[] KexAlgorithms;
	public string[] ServerHostkeyAlgorithms;
	public string[] EncryptionAlgorithmsClientToServer;
	public string[] EncryptionAlgorithmsServerToClient;
	public string[] MacAlgorithmsClientToServer;
	public string[] MacAlgorithmsServerToClient;
	public string[] CompressionAlgorithmsClientToServer;
	public string[] CompressionAlgorithmsServerToClient;
	public string[] LanguagesClientToServer;
	public string[] LanguagesServerToClient;
	public bool FirstKexPacketFollows;
}
}
