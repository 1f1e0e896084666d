using System;
using System.Diagnostics;

namespace Torrimex.Obdatra.Logging
{
	/// <summary>
	/// Writes to the trace listeners the messages whose level passes its switch
	/// (TraceLogFilter in the program's system.diagnostics switches; Info when absent).
	/// </summary>
	public class TraceLogFilter
	{
		private static TraceLogFilter _default = new TraceLogFilter();
		public static TraceLogFilter Default
		{
			get { return _default; }
		}

		private TraceSwitch _switch = new TraceSwitch("TraceLogFilter", "Messages written to the trace log", "Info");

		public void WriteLine(TraceLevel level, string message)
		{
			if (level != TraceLevel.Off && level <= _switch.Level)
			{
				Trace.WriteLine(message, level.ToString());
			}
		}
	}
}
