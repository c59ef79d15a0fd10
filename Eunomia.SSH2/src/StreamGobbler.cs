/*
 * Wraps a readable stream with a background thread that keeps pulling bytes from it into a
 * growable in-memory buffer, so callers read from that buffer instead of the wrapped stream. The
 * thread and the readers share the buffer, both positions, the EOF flag and any stored exception,
 * all guarded by one lock. Readers block with Monitor.Wait until the thread pulses after new data,
 * EOF or a failure. Close marks the stream ended, wakes waiting readers and closes the wrapped
 * stream.
 */
using System;
using System.IO;

namespace Eunomia.SSH2 {
public class StreamGobbler : Stream {
	private Stream istr;
	private GobblerThread t;
	/// <summary>
	/// Every shared field below is read and written only while holding this lock, and it is also
	/// the monitor that readers wait on.
	/// </summary>
	private object synchronizer= new Object(); /* We synchronize our methods on this */
	
	private bool isEOF=false;
	private bool isClosed=false;
	/// <summary>
	/// Set by the reader thread when the wrapped stream throws; readers rethrow it only after all
	/// buffered bytes have been consumed.
	/// </summary>
	private IOException exception=null;
	
	/// <summary>
	/// Unread data occupies buffer[read_pos..write_pos); equal positions mean nothing is buffered.
	/// </summary>
	private byte[] buffer=new byte[2048];
	private int read_pos=0;
	private int write_pos=0;

	public StreamGobbler(Stream inStream)
	{
		istr=inStream;
		t=new GobblerThread(this);
		t.IsBackground = true;
		t.Start();
	}

    public override bool CanRead {
        get { return true; }
    }
    public override bool CanSeek { 
        get { return false; }
    }

    public override bool CanTimeout {
        get { return false; }
    }

    public override bool CanWrite {
        get { return false; }
    }


    /// <summary>
    /// Reports only the bytes buffered but not yet read, not the total size of the stream.
    /// </summary>
    public override long Length {
        get {
		    lock(synchronizer) {
		    	return (write_pos - read_pos);
			}
        }
    }

    public override long Position {
        get { return 0; }
        set { }
    }

    /// <summary>
    /// An interrupt during the wait is recorded and waiting continues; the interrupt is raised
    /// again in finally, once the lock is released.
    /// </summary>
    public override int ReadByte() {
		bool wasInterrupted=false;
		
		try
		{
			lock(synchronizer)
			{
		    	if (isClosed){
		    		throw new IOException("This StreamGobbler is closed.");
		    	}
		    	
		    	while(true)
		    	{
			  		if (read_pos == write_pos)
			  		{
					   	if (exception != null) {
							throw exception;
					   	}
			  		
				   		if (isEOF) {
							return -1;
				   		}
				   		
						try {
							System.Threading.Monitor.Wait(synchronizer); 
						}
						catch (System.Threading.ThreadInterruptedException) { 
							wasInterrupted=true; 
						}
			  		}
			  		else
			  		{
				    	return buffer[read_pos++];		  					  			
			  		}
		    	}
     	} //end lock
		}
		finally
		{
			if(wasInterrupted) 
				JavaThread.Current().Interrupt();
		}	
    }

	public int Read(byte[] buffer)
	{
		return this.Read(buffer,0,buffer.Length);	
	}

    /// <summary>
    /// Closing twice does nothing. Setting isEOF lets readers already waiting return end-of-stream
    /// when woken, because the closed check runs only on entry.
    /// </summary>
    public override void Close() {
    	lock(synchronizer) {
    		if (isClosed) 
    			return;
    			
    		isClosed = true;
    		isEOF = true;

			System.Threading.Monitor.PulseAll(synchronizer);
			
			istr.Close();			
     	} //end lock    

    }

    public override int Read(byte[] buffer, int offset, int count) {
    	int avail;
    	
		if (buffer == null) {
			throw new ArgumentException("buffer is null");
		}
		
		// The negative-sum test catches int overflow: offset 1 with count int.MaxValue wraps below
		// zero.
		if ((offset < 0) || 
			(count < 0) ||
			((offset + count) > buffer.Length) ||
			((offset + count) < 0) ||
			(offset > buffer.Length))
		{
			throw new ArgumentException("offset or count values are invalid");
		}
		
		if (count == 0) {
			return 0;
		}
		
    	bool wasInterrupted=false;
    	
    	try
    	{
	    	lock (synchronizer)
	    	{
		    	if (isClosed){
		    		throw new IOException("This StreamGobbler is closed.");
		    	}
		    	
		    	while(true)
		    	{
			  		if (read_pos == write_pos)
			  		{
					   	if (exception != null) {
							throw exception;
					   	}
			  		
				   		if (isEOF) {
							// Returning 0 signals end of stream, following the Stream.Read
							// convention.
							return 0;
				   		}
				   		
						try 
						{
							System.Threading.Monitor.Wait(synchronizer);
						}
						catch (System.Threading.ThreadInterruptedException) 
						{ 
							wasInterrupted=true; 
						}	    		
		    		}
		    		else
		    		{
						// Copies whatever is buffered, up to count, without waiting for more. With
						// 100 bytes buffered and count 30, it copies 30 and advances read_pos by
						// 30.
						avail = (write_pos - read_pos);
						avail = ((avail > count) ? count : avail);
						Array.Copy(this.buffer,read_pos,buffer,offset,avail);
						read_pos += avail;
						return avail;
		    		}
		    	}
	    	} //end lock
	    }
	    finally
	    {
	    	//asynchronous interrupt - perform a cooperative interrupt
	    	//on our current Java thread- running on .NET this should just delegate
	    	//to Thread.Interrupt - but we are doing this in the finally clause
		    if(wasInterrupted)
					JavaThread.Current().Interrupt();
	    }
    }

	public override void SetLength(Int64 value)
    { throw new NotSupportedException();} 
	
    public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
    
    public override void Flush() { throw new NotSupportedException(); }
    
    public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }

	internal class GobblerThread : JavaThread
	{
		StreamGobbler sg;

		public GobblerThread(StreamGobbler sg)
		{
			this.sg = sg;
		}

		/// <summary>
		/// Reader loop: pulls chunks of up to 8192 bytes from the wrapped stream and appends them
		/// under the lock. It stops once a read of zero or less has marked EOF and woken the
		/// readers, or when an IOException is thrown.
		/// </summary>
		public override void Run()
		{
			byte[] readBuf=new byte[8192];

			try 
			{
				while (true) 
				{
					int read = sg.istr.Read(readBuf, 0, readBuf.Length);

					lock (sg.synchronizer) 
					{
					
						if (read <= 0) 
						{
							sg.isEOF = true;
						}
						else 
						{
							// When the free tail is too small, unread bytes are moved to the
							// front, into a new array only if they no longer fit. Example: 2000
							// unread plus 8192 read gives 10192; a third, 3397, is added within
							// the 256 to 8192 limits, so the new array holds 13589 bytes.
							int avail = sg.buffer.Length - sg.write_pos;

							if (avail < read) 
							{
								int act_size = sg.write_pos - sg.read_pos;
								int new_size = act_size + read;

								byte[] newBuf = sg.buffer;

								if (new_size > sg.buffer.Length) 
								{
									int toadd = new_size / 3;

									if (toadd < 256) 
										toadd = 256;

									if (toadd > 8192) 
										toadd = 8192;

									new_size += toadd;

									newBuf = new byte[new_size];

								}

								if (act_size > 0) 
								{
									Array.Copy(sg.buffer, sg.read_pos, newBuf, 0, act_size);
								}

								sg.buffer = newBuf;
								sg.read_pos = 0;
								sg.write_pos = act_size;
							}

							Array.Copy(readBuf, 0, sg.buffer, sg.write_pos, read);
							sg.write_pos += read;
						}

						// Readers are woken after every chunk and after EOF; the thread exits once
						// EOF is recorded.
						System.Threading.Monitor.PulseAll(sg.synchronizer);
						if (sg.isEOF)
							return;
						System.Threading.Thread.Sleep(1);
					}
				}
			}
			catch(IOException e)
			{
				// The failure is stored without setting isEOF, so readers rethrow it rather than
				// report a clean end.
				lock(sg.synchronizer)
				{
			   		sg.exception = e;
			   		System.Threading.Monitor.PulseAll(sg.synchronizer);
				} //end lock
			} //end catch
		} //end Run
	} //end class
}
}
