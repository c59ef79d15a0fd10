using System;
using System.Text;

namespace Eunomia.SSH2.Util {
/// <summary>
/// Turns strings into the bytes sent on the wire and back. ISO-8859-1 maps each byte to one
/// character, so a received line gives the same bytes again when it goes into the exchange hash.
/// </summary>
public class StringEncoder {
	public static byte[] GetBytes(string data) {
		return Encoding.Latin1.GetBytes(data);
	}

	public static string GetString(byte[] data, int off, int len) {
		return Encoding.Latin1.GetString(data, off, len);
	}
}
}
