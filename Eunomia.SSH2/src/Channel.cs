using System;
using System.Collections;
using System.IO;
using System.Threading;

using Eunomia.SSH2.Packets;

namespace Eunomia.SSH2 {
/// <summary>
/// One channel of a connection (RFC 4254, section 5) as a stream: Read returns the data that the
/// server sent, and 0 at its end; Write sends data within the server's window. Extended data (a
/// command's stderr) is dropped. The fields are guarded by the channel, which is also the monitor
/// of its waiters.
/// </summary>
internal class Channel : Stream {
	internal const int WINDOW=262144;
	internal const int MAX_PACKET=32768;

	internal Connection conn;
	internal int localID;
	private int remoteID;
	private int remoteWindow;
	private int remoteMaxPacket;

	/// <summary>
	/// 0 while the server has not answered the open, 1 when open, 2 when refused or closed.
	/// </summary>
	private int state=0;
	private string failure;
	private bool eof=false;
	private bool closeSent=false;
	private Queue data=new Queue();
	private int dataPos=0;

	/// <summary>
	/// Bytes read since the last window adjustment; the window is adjusted once half of it is read.
	/// </summary>
	private int consumed=0;
	private int requestReply=0;
	private int? exitStatus;

	internal Channel(Connection conn, int localID) {
		this.conn=conn;
		this.localID=localID;
	}

	private TypesWriter NewMessage(int type) {
		TypesWriter tw=new TypesWriter(type);
		tw.WriteUINT32(remoteID);
		return tw;
	}

	/// <summary>
	/// Sends a message of this channel unless CLOSE has gone out: once both sides have sent CLOSE
	/// the server forgets the channel, and a message for it would end the connection. The caller
	/// holds the lock, which keeps the channel's messages in order.
	/// </summary>
	private void Send(TypesWriter tw) {
		if (!closeSent)
			conn.tm.SendMessage(tw.GetBytes());
	}

	private void SendWindowAdjust(int len) {
		TypesWriter tw=NewMessage(Constants.SSH_MSG_CHANNEL_WINDOW_ADJUST);
		tw.WriteUINT32(len);
		Send(tw);
	}

	internal void HandleMessage(byte[] msg) {
		TypesReader tr=new TypesReader(msg, 5, msg.Length - 5);
		lock (this) {
			switch (msg[0]) {
				case Constants.SSH_MSG_CHANNEL_OPEN_CONFIRMATION:
					Opened(tr.ReadUINT32(), tr.ReadUINT32(), tr.ReadUINT32());
					break;
				case Constants.SSH_MSG_CHANNEL_OPEN_FAILURE:
					tr.ReadUINT32();
					failure=tr.ReadString();
					state=2;
					break;
				case Constants.SSH_MSG_CHANNEL_WINDOW_ADJUST:
					remoteWindow += tr.ReadUINT32();
					break;
				case Constants.SSH_MSG_CHANNEL_DATA:
					data.Enqueue(tr.ReadByteString());
					break;
				case Constants.SSH_MSG_CHANNEL_EXTENDED_DATA:
					tr.ReadUINT32();
					SendWindowAdjust(tr.ReadByteString().Length);
					break;
				case Constants.SSH_MSG_CHANNEL_EOF:
					eof=true;
					break;
				case Constants.SSH_MSG_CHANNEL_CLOSE:
					eof=true;
					state=2;
					Send(NewMessage(Constants.SSH_MSG_CHANNEL_CLOSE));
					closeSent=true;
					break;
				case Constants.SSH_MSG_CHANNEL_REQUEST:
					string type=tr.ReadString();
					if (tr.ReadBoolean())
						Send(NewMessage(Constants.SSH_MSG_CHANNEL_FAILURE));
					if (type.Equals("exit-status"))
						exitStatus=tr.ReadUINT32();
					break;
				default:
					requestReply=msg[0];
					break;
			}
			if (state == 2)
				conn.RemoveChannel(this);
			Monitor.PulseAll(this);
		}
	}

	/// <summary>
	/// The server's side of the channel, from its confirmation or from its own open.
	/// </summary>
	internal void Opened(int remoteID, int window, int maxPacket) {
		lock (this) {
			this.remoteID=remoteID;
			remoteWindow=window;
			remoteMaxPacket=maxPacket;
			state=1;
		}
	}

	internal void HandleClose() {
		lock (this) {
			state=2;
			eof=true;
			closeSent=true;
			Monitor.PulseAll(this);
		}
	}

	internal void WaitOpen() {
		lock (this) {
			while (state == 0)
				Monitor.Wait(this);
			if (state != 1)
				throw new IOException("The server refused to open the channel (" + failure + ").");
		}
	}

	internal TypesWriter NewRequest(string type) {
		TypesWriter tw=NewMessage(Constants.SSH_MSG_CHANNEL_REQUEST);
		tw.WriteString(type);
		tw.WriteBoolean(true);
		return tw;
	}

	/// <summary>
	/// Sends a request made by NewRequest and waits for its answer; a refusal throws.
	/// </summary>
	internal void Request(TypesWriter tw) {
		lock (this) {
			requestReply=0;
			Send(tw);
			while ((requestReply == 0) && (state == 1))
				Monitor.Wait(this);
			if (requestReply != Constants.SSH_MSG_CHANNEL_SUCCESS)
				throw new IOException("The server denied the request.");
		}
	}

	/// <summary>
	/// Waits for the server's exit-status or the channel's close; null when no status came.
	/// </summary>
	internal int? WaitExitStatus() {
		lock (this) {
			while ((exitStatus == null) && (state == 1))
				Monitor.Wait(this);
			return exitStatus;
		}
	}

	public override int Read(byte[] buffer, int offset, int count) {
		lock (this) {
			while ((data.Count == 0) && !eof)
				Monitor.Wait(this);
			if (data.Count == 0)
				return 0;
			byte[] chunk=(byte[])data.Peek();
			int n=Math.Min(count, chunk.Length - dataPos);
			Array.Copy(chunk, dataPos, buffer, offset, n);
			dataPos += n;
			if (dataPos == chunk.Length) {
				data.Dequeue();
				dataPos=0;
			}
			consumed += n;
			if (consumed >= WINDOW / 2) {
				SendWindowAdjust(consumed);
				consumed=0;
			}
			return n;
		}
	}

	public override void Write(byte[] buffer, int offset, int count) {
		lock (this) {
			while (count > 0) {
				while ((remoteWindow == 0) && (state == 1))
					Monitor.Wait(this);
				if ((state != 1) || closeSent)
					throw new IOException("The channel is closed.");
				int n=Math.Min(count, Math.Min(remoteWindow, remoteMaxPacket));
				TypesWriter tw=NewMessage(Constants.SSH_MSG_CHANNEL_DATA);
				tw.WriteString(buffer, offset, n);
				Send(tw);
				remoteWindow -= n;
				offset += n;
				count -= n;
			}
		}
	}

	public override void Close() {
		lock (this) {
			if (state == 1)
				Send(NewMessage(Constants.SSH_MSG_CHANNEL_CLOSE));
			closeSent=true;
		}
	}

	public override bool CanRead { get { return true; } }

	public override bool CanSeek { get { return false; } }

	public override bool CanWrite { get { return true; } }

	public override long Length { get { throw new NotSupportedException(); } }

	public override long Position {
		get { throw new NotSupportedException(); }
		set { throw new NotSupportedException(); }
	}

	public override void Flush() {
	}

	public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }

	public override void SetLength(long value) { throw new NotSupportedException(); }
}
}
