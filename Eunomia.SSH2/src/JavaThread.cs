using System;
using System.Threading;

namespace Eunomia.SSH2 {
/// <summary>
/// A thread in the manner of java.lang.Thread: a subclass overrides Run, and Start runs it on a
/// System.Threading.Thread.
/// </summary>
public class JavaThread {
	private Thread thread;

	public JavaThread() {
		thread=new Thread(new ThreadStart(Run));
	}

	private JavaThread(Thread thread) {
		this.thread=thread;
	}

	public virtual void Run() {
	}

	public void Start() {
		thread.Start();
	}

	public bool IsBackground {
		get { return thread.IsBackground; }
		set { thread.IsBackground=value; }
	}

	public static JavaThread Current() {
		return new JavaThread(Thread.CurrentThread);
	}

	public void Interrupt() {
		thread.Interrupt();
	}
}
}
