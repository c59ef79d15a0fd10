using System;

namespace Eunomia.SSH2.Crypto.Cipher {
/// <summary>
/// A cipher in its mode, keyed for one direction, that the transport runs over whole blocks.
/// </summary>
public interface IBlockCipher {
	int BlockSize { get; }

	/// <summary>
	/// Encrypts or decrypts len bytes in place; len is a multiple of BlockSize.
	/// </summary>
	void Transform(byte[] buf, int off, int len);
}
}
