/*
 * Builds the transport's ciphers by name. CreateCipher checks the name against DefaultCipherList,
 * picks the 3DES or AES engine and the CTR or CBC mode, keys it, and wraps it in ModeCipher, which
 * encrypts or decrypts buffers in place one block at a time. GetKeySize and GetBlockSize give the
 * sizes that key derivation needs.
 */
using System;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace Eunomia.SSH2.Crypto.Cipher {
/// <summary>
/// Makes the ciphers that the client offers, from BouncyCastle's engines and modes. An unknown
/// name throws an ArgumentException.
/// </summary>
public class BlockCipherFactory {
	/// <summary>
	/// Each name pairs with the keySizes entry at the same index, so a new name needs its size at
	/// the same place.
	/// </summary>
	public static readonly string[] DefaultCipherList={ "aes128-ctr", "aes192-ctr", "aes256-ctr", "aes128-cbc", "aes192-cbc", "aes256-cbc", "3des-cbc" };
	private static readonly int[] keySizes={ 16, 24, 32, 16, 24, 32, 24 };

	public static IBlockCipher CreateCipher(string type, bool encrypt, byte[] key, byte[] iv) {
		// Called only so that an unknown name throws before any engine is built.
		GetKeySize(type);
		Org.BouncyCastle.Crypto.IBlockCipher engine=type.StartsWith("3des") ? (Org.BouncyCastle.Crypto.IBlockCipher)new DesEdeEngine() : new AesEngine();
		// SicBlockCipher is BouncyCastle's counter mode; any name not ending in -ctr gets CBC, and
		// iv becomes the starting counter or the first chaining block.
		Org.BouncyCastle.Crypto.IBlockCipher mode=type.EndsWith("-ctr") ? (Org.BouncyCastle.Crypto.IBlockCipher)new SicBlockCipher(engine) : new CbcBlockCipher(engine);
		mode.Init(encrypt, new ParametersWithIV(new KeyParameter(key), iv));
		return new ModeCipher(mode);
	}

	public static int GetKeySize(string type) {
		int i=Array.IndexOf(DefaultCipherList, type);
		if (i < 0)
			throw new ArgumentException("Unknown cipher " + type);
		return keySizes[i];
	}

	/// <summary>
	/// For example, "3des-cbc" gives 8 and "aes256-ctr" gives 16.
	/// </summary>
	public static int GetBlockSize(string type) {
		GetKeySize(type);
		return type.StartsWith("3des") ? 8 : 16;
	}

	private class ModeCipher : IBlockCipher {
		private Org.BouncyCastle.Crypto.IBlockCipher mode;

		public ModeCipher(Org.BouncyCastle.Crypto.IBlockCipher mode) {
			this.mode=mode;
		}

		public int BlockSize { get { return mode.GetBlockSize(); } }

		/// <summary>
		/// Input and output are the same buffer, and the mode keeps its chaining or counter state
		/// from one call to the next.
		/// </summary>
		public void Transform(byte[] buf, int off, int len) {
			for (int i=0; i < len; i += mode.GetBlockSize())
				mode.ProcessBlock(buf, off + i, buf, off + i);
		}
	}
}
}
