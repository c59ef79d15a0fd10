using System;
using System.Collections;
using System.IO;

using Eunomia.SSH2.Packets;

namespace Eunomia.SSH2 {
/// <summary>
/// A client of the SFTP protocol, version 3 (draft-ietf-secsh-filexfer-02), over the server's
/// "sftp" subsystem. One request is on its way at a time.
/// </summary>
public class SFTPv3Client {
	private const int SSH_FXP_INIT=1;
	private const int SSH_FXP_VERSION=2;
	private const int SSH_FXP_OPEN=3;
	private const int SSH_FXP_CLOSE=4;
	private const int SSH_FXP_READ=5;
	private const int SSH_FXP_WRITE=6;
	private const int SSH_FXP_OPENDIR=11;
	private const int SSH_FXP_READDIR=12;
	private const int SSH_FXP_STATUS=101;
	private const int SSH_FXP_HANDLE=102;
	private const int SSH_FXP_DATA=103;
	private const int SSH_FXP_NAME=104;
	private const int SSH_FX_OK=0;
	private const int SSH_FX_EOF=1;

	/// <summary>
	/// The largest amount of file data in one request.
	/// </summary>
	private const int MAX_DATA=32768;

	private Session sess;
	private Stream io;
	private int requestId=0;
	internal bool closed=false;

	public SFTPv3Client(Connection conn) {
		sess=conn.OpenSession();
		sess.StartSubSystem("sftp");
		io=sess.StandardOutput;
		TypesWriter tw=new TypesWriter(SSH_FXP_INIT);
		tw.WriteUINT32(3);
		SendMessage(tw);
		if (ReceiveMessage().ReadByte() != SSH_FXP_VERSION)
			throw new IOException("The server did not answer with SSH_FXP_VERSION.");
	}

	private void SendMessage(TypesWriter tw) {
		TypesWriter framed=new TypesWriter();
		framed.WriteString(tw.GetBytes());
		byte[] msg=framed.GetBytes();
		io.Write(msg, 0, msg.Length);
	}

	private TypesReader ReceiveMessage() {
		byte[] len=new byte[4];
		io.ReadExactly(len, 0, 4);
		byte[] msg=new byte[new TypesReader(len).ReadUINT32()];
		io.ReadExactly(msg, 0, msg.Length);
		return new TypesReader(msg);
	}

	private TypesWriter NewRequest(int type) {
		TypesWriter tw=new TypesWriter(type);
		tw.WriteUINT32(++requestId);
		return tw;
	}

	/// <summary>
	/// Sends a request and returns its answer, read past the id, when it is of the expected type;
	/// null for a status of end of file. Any other status but OK throws an IOException with the
	/// server's message.
	/// </summary>
	private TypesReader Request(TypesWriter tw, int expected) {
		SendMessage(tw);
		TypesReader tr=ReceiveMessage();
		int type=tr.ReadByte();
		if (tr.ReadUINT32() != requestId)
			throw new IOException("The server answered another request.");
		if (type != SSH_FXP_STATUS) {
			if (type != expected)
				throw new IOException("The server sent an unexpected packet type (" + type + ").");
			return tr;
		}
		int code=tr.ReadUINT32();
		if ((code == SSH_FX_OK) && (expected == SSH_FXP_STATUS))
			return tr;
		if (code == SSH_FX_EOF)
			return null;
		throw new IOException(tr.ReadString() + " (SFTP status " + code + ")");
	}

	/// <summary>
	/// Lists a directory: an SFTPv3DirectoryEntry for each name, "." and ".." included.
	/// </summary>
	public ArrayList Ls(string dirName) {
		TypesWriter tw=NewRequest(SSH_FXP_OPENDIR);
		tw.WriteString(dirName);
		byte[] handle=Request(tw, SSH_FXP_HANDLE).ReadByteString();
		ArrayList files=new ArrayList();
		while (true) {
			tw=NewRequest(SSH_FXP_READDIR);
			tw.WriteString(handle);
			TypesReader tr=Request(tw, SSH_FXP_NAME);
			if (tr == null)
				break;
			for (int count=tr.ReadUINT32(); count > 0; count--) {
				SFTPv3DirectoryEntry entry=new SFTPv3DirectoryEntry();
				entry.FileName=tr.ReadString();
				tr.ReadString(); /* the long name, as ls -l shows it */
				SkipAttributes(tr);
				files.Add(entry);
			}
		}
		tw=NewRequest(SSH_FXP_CLOSE);
		tw.WriteString(handle);
		Request(tw, SSH_FXP_STATUS);
		return files;
	}

	/// <summary>
	/// Passes over an ATTRS structure; its flags tell which fields follow.
	/// </summary>
	private static void SkipAttributes(TypesReader tr) {
		int flags=tr.ReadUINT32();
		if ((flags & 0x01) != 0) /* size */
			tr.ReadUINT64();
		if ((flags & 0x02) != 0) /* uid and gid */
			tr.ReadUINT64();
		if ((flags & 0x04) != 0) /* permissions */
			tr.ReadUINT32();
		if ((flags & 0x08) != 0) /* atime and mtime */
			tr.ReadUINT64();
		if (flags < 0) /* extended pairs */
			for (int count=tr.ReadUINT32(); count > 0; count--) {
				tr.ReadByteString();
				tr.ReadByteString();
			}
	}

	/// <summary>
	/// Opens a file for reading and writing, made anew or cut to nothing.
	/// </summary>
	public SFTPv3FileHandle CreateFileTruncate(string fileName) {
		return OpenFile(fileName, 0x1b); /* READ | WRITE | CREAT | TRUNC */
	}

	public SFTPv3FileHandle OpenFileRO(string fileName) {
		return OpenFile(fileName, 0x01); /* READ */
	}

	private SFTPv3FileHandle OpenFile(string fileName, int flags) {
		TypesWriter tw=NewRequest(SSH_FXP_OPEN);
		tw.WriteString(fileName);
		tw.WriteUINT32(flags);
		tw.WriteUINT32(0); /* no attributes */
		return new SFTPv3FileHandle(this, Request(tw, SSH_FXP_HANDLE).ReadByteString());
	}

	public void Write(SFTPv3FileHandle handle, long fileOffset, byte[] src, int srcoff, int len) {
		while (len > 0) {
			int n=Math.Min(len, MAX_DATA);
			TypesWriter tw=NewRequest(SSH_FXP_WRITE);
			tw.WriteString(handle.handle);
			tw.WriteUINT64(fileOffset);
			tw.WriteString(src, srcoff, n);
			Request(tw, SSH_FXP_STATUS);
			fileOffset += n;
			srcoff += n;
			len -= n;
		}
	}

	/// <summary>
	/// Reads at most len bytes at fileOffset; the number read, or -1 at the end of the file.
	/// </summary>
	public int Read(SFTPv3FileHandle handle, long fileOffset, byte[] dst, int dstoff, int len) {
		TypesWriter tw=NewRequest(SSH_FXP_READ);
		tw.WriteString(handle.handle);
		tw.WriteUINT64(fileOffset);
		tw.WriteUINT32(Math.Min(len, MAX_DATA));
		TypesReader tr=Request(tw, SSH_FXP_DATA);
		if (tr == null)
			return -1;
		byte[] data=tr.ReadByteString();
		Array.Copy(data, 0, dst, dstoff, data.Length);
		return data.Length;
	}

	public void Close() {
		closed=true;
		sess.Close();
	}
}

/// <summary>
/// A name in a directory listing.
/// </summary>
public class SFTPv3DirectoryEntry {
	public string FileName;
}

/// <summary>
/// An open remote file; it counts as closed once its client is closed.
/// </summary>
public class SFTPv3FileHandle {
	private SFTPv3Client client;
	internal byte[] handle;

	internal SFTPv3FileHandle(SFTPv3Client client, byte[] handle) {
		this.client=client;
		this.handle=handle;
	}

	public bool Closed { get { return client.closed; } }
}
}
