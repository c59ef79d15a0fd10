using System;
using System.IO;
using Org.BouncyCastle.Math;

using Eunomia.SSH2.Util;

namespace Eunomia.SSH2.Packets {
/// <summary>
/// Builds a message out of the SSH data types (RFC 4251, section 5), big-endian.
/// </summary>
public class TypesWriter {
	private MemoryStream ms=new MemoryStream();

	public TypesWriter() {
	}

	/// <summary>
	/// Starts a message with its message number.
	/// </summary>
	public TypesWriter(int type) {
		WriteByte(type);
	}

	public void WriteByte(int v) {
		ms.WriteByte((byte)v);
	}

	public void WriteBoolean(bool v) {
		WriteByte(v ? 1 : 0);
	}

	public void WriteUINT32(int v) {
		WriteByte(v >> 24);
		WriteByte(v >> 16);
		WriteByte(v >> 8);
		WriteByte(v);
	}

	public void WriteUINT64(long v) {
		WriteUINT32((int)(v >> 32));
		WriteUINT32((int)v);
	}

	public void WriteBytes(byte[] buff, int off, int len) {
		ms.Write(buff, off, len);
	}

	public void WriteBytes(byte[] buff) {
		WriteBytes(buff, 0, buff.Length);
	}

	public void WriteString(byte[] buff, int off, int len) {
		WriteUINT32(len);
		WriteBytes(buff, off, len);
	}

	public void WriteString(byte[] buff) {
		WriteString(buff, 0, buff.Length);
	}

	public void WriteString(string v) {
		WriteString(StringEncoder.GetBytes(v));
	}

	/// <summary>
	/// Zero is written as a string of no bytes, as an mpint must be.
	/// </summary>
	public void WriteMPInt(BigInteger b) {
		WriteString(b.SignValue == 0 ? new byte[0] : b.ToByteArray());
	}

	public void WriteNameList(string[] v) {
		WriteString(String.Join(",", v));
	}

	public byte[] GetBytes() {
		return ms.ToArray();
	}
}
}
