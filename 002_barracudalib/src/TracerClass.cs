/*
 * Sends trace output to a file and writes lines stamped with the time and the thread ID in hex.
 */
using System;
using System.Threading;
using System.Diagnostics;

namespace barracudalib
{
	public class TracerClass
	{
		public TracerClass(string fileName)
		{
			TextWriterTraceListener writer = new TextWriterTraceListener(fileName);

			// Trace.Listeners is process-wide, so each new instance adds another listener that
			// receives every line.
			Trace.Listeners.Add(writer);
			Trace.AutoFlush = true;
		}

		public void DoTraceLine(string traceMessage)
		{
			Trace.WriteLine(DateTime.Now.ToString() + " " + Thread.CurrentThread.ManagedThreadId.ToString("X2") + " " + traceMessage);
		}
	}
}
