using System;
using System.Text;
using System.IO;
using Org.BouncyCastle.Security;

using Eunomia.SSH2.Packets;
using Eunomia.SSH2.Crypto;
using Eunomia.SSH2.Crypto.Cipher;
using Eunomia.SSH2.Crypto.Digest;
using Eunomia.SSH2.Util;
using Eunomia.SSH2.Log;

namespace Eunomia.SSH2.Transport {
/// <summary>
/// Implementation of SSH2 initial version string exchange.
/// Not really exciting stuff.
/// </summary>
public class ClientServerHello {
	private string server_line;
	private string client_line;
    private string server_versioncomment;
    /// <summary>
    /// Sends the client version line first, then reads lines until one from the server starts with
    /// "SSH-". Only protocol 2.0 and 1.99 are accepted.
    /// </summary>
    public ClientServerHello(Stream inStream, Stream outStream) {
		client_line="SSH-2.0-Eunomia Build 0.50";

		byte[] client_version_string=StringEncoder.GetBytes(client_line + "\r\n");

		outStream.Write(client_version_string, 0, client_version_string.Length);
    	outStream.Flush();
    	
		// A 512-byte cap bounds each received line, CR and LF included. ReadLineRN throws on a
		// longer line.
		byte[] server_version_string_bytes=new byte[512];

		/* The server may send garbage lines before its version string, we 
		 * ignore this garbage according to the ssh standard. This garbage
		 * is not stored!
		 */

		for (int remoteIdent=0; remoteIdent < 50; remoteIdent++) 
		{
			int len=ReadLineRN(inStream, server_version_string_bytes);

		    /* Make a copy, the array server_version_string_bytes will be reused in the next iteration if needed */
		    
		    server_line = StringEncoder.GetString(server_version_string_bytes, 0, len);
	
			if (server_line.StartsWith("SSH-", StringComparison.Ordinal))
			    break;
		}
		
		if (!server_line.StartsWith("SSH-", StringComparison.Ordinal))
            throw new IOException("Malformed server identification string. There was no line starting with 'SSH-' amongst the first 50 lines.");

		if (server_line.StartsWith("SSH-1.99-", StringComparison.Ordinal))
		{
		    // The comment is the rest of the line after the prefix; "SSH-1.99-" is 9 characters
		    // long.
		    server_versioncomment=server_line.Substring(9);
		    return;
		}

		if (server_line.StartsWith("SSH-2.0-", StringComparison.Ordinal))
		{
			server_versioncomment=server_line.Substring(8);
			return;		
		}

		throw new IOException("Server uses incompatible protocol, it is not SSH-2 compatible.");
	}
	
	public string ServerVersionComment { get { return server_versioncomment; } }
	
	/// <summary>
	/// reads a line, accepts only "\r\n" as line ending
	/// </summary>
    public static int ReadLineRN(System.IO.Stream inStream, byte[] buffer)
    {
		int pos=0;
		bool sawCR=false;
		int count=0;
		
		while(true)
		{
			int b=inStream.ReadByte();
				
			if(b==-1)
				throw new IOException("Premature connection close");
			
			buffer[pos++]=(byte)b;

			if (b == '\r') 
			{
				sawCR = true;
				continue;
			} 
			
			if (b == '\n') 
			{
				// A bare LF ends the line as well, because sawCR is not checked here.
				return count;
			}

			if (sawCR) 
            {
                throw new IOException("Malformed line sent by the server, the line does not end correctly.");			
			}
			
			count++;
			
			if (pos >= buffer.Length)
                throw new IOException("The server sent a too long line.");   	      
    	}
    }

	/// <summary>
	/// Get the client identification string.
	/// </summary>
	/// <returns>client identification line</returns>
   	public byte[] GetClientString() { 
   		// The identification lines are returned without CR/LF because the exchange hash covers
   		// only the bare strings.
   		return StringEncoder.GetBytes(client_line); 
   	}

	/// <summary>
	/// Get the server identification string.
	/// </summary>
	/// <returns>server identification line</returns>
   	public byte[] GetServerString() { 
   		return StringEncoder.GetBytes(server_line); 
   	}
}
}
