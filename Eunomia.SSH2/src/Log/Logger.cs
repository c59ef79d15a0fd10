using System;
using System.Diagnostics;

namespace Eunomia.SSH2.Log {
/// <summary>
/// Writes a class's log lines through System.Diagnostics.Trace, with the level as category.
/// </summary>
public class Logger {
	private string className;

	private Logger(string className) {
		this.className=className;
	}

	public static Logger GetLogger(Type type) {
		return new Logger(type.Name);
	}

	public void Log(int level, string message) {
		Trace.WriteLine(className + ": " + message, "Level " + level);
	}
}
}
