/*
 * Reads big-endian SSH wire types in sequence from the window off to off+len of a byte array,
 * advancing one position. Each read goes through ReadByte or ReadBytes, which throw IOException
 * rather than pass max.
 */
using System;
using System.IO;
using Org.BouncyCastle.Math;

using Eunomia.SSH2.Util;

namespace Eunomia.SSH2.Packets {
/// <summary>
/// Reads the SSH data types out of a message; reading past its end throws an IOException.
/// </summary>
public class TypesReader {
	private byte[] arr;
	private int pos;
	private int max;

	public TypesReader(byte[] arr, int off, int len) {
		this.arr=arr;
		this.pos=off;
		this.max=off + len;
	}

	public TypesReader(byte[] arr) : this(arr, 0, arr.Length) {
	}

	public int ReadByte() {
		if (pos >= max)
			throw new IOException("Packet too short.");
		return arr[pos++];
	}

	public bool ReadBoolean() {
		return ReadByte() != 0;
	}

	public int ReadUINT32() {
		// C# evaluates operands left to right, so the first byte lands in the top bits. A value of
		// 2^31 or more comes out negative, and ReadBytes refuses it as a length.
		return (ReadByte() << 24) | (ReadByte() << 16) | (ReadByte() << 8) | ReadByte();
	}

	public long ReadUINT64() {
		// The uint cast stops the low half from sign-extending. For FF FF FF FF it adds
		// 0xFFFFFFFF, not -1, which would set all 64 bits.
		return ((long)ReadUINT32() << 32) | (uint)ReadUINT32();
	}

	public byte[] ReadBytes(int len) {
		// Writing the check as max - pos keeps it from overflowing for a huge len.
		if ((len < 0) || (len > max - pos))
			throw new IOException("Malformed SSH byte string.");
		byte[] res=new byte[len];
		Array.Copy(arr, pos, res, 0, len);
		pos += len;
		return res;
	}

	public byte[] ReadByteString() {
		return ReadBytes(ReadUINT32());
	}

	public string ReadString() {
		byte[] b=ReadByteString();
		return StringEncoder.GetString(b, 0, b.Length);
	}

	public BigInteger ReadMPINT() {
		byte[] b=ReadByteString();
		return (b.Length == 0) ? BigInteger.Zero : new BigInteger(b);
	}

	public string[] ReadNameList() {
		string s=ReadString();
		// An empty string gives no names, since Split would return one empty name.
		return (s.Length == 0) ? new string[0] : s.Split(',');
	}
}
}
