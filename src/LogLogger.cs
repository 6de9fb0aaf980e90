/*
 * Appends one timestamped line per call to a single log file. When the file has grown past
 * maxsizelimit megabytes, it is deleted first, so the log restarts instead of growing. The two
 * writers differ only in the bracketed tag, either a fixed MANAGER or the caller's project name.
 * Any failure is printed to the console and swallowed, so logging never throws to the caller.
 */
using IxlaTo.Enums;
using System;
using System.IO;

namespace IxlaTo;

public class LogLogger
{
	private string _logfilename { get; set; }
	/// <summary>
	/// Megabytes, and 0 turns the size check off. At 10, the file is removed once it exceeds 10 *
	/// 1024 * 1024 = 10,485,760 bytes.
	/// </summary>
	public uint maxsizelimit = 10;//mb

	public LogLogger(string logfilename)
	{
		_logfilename = logfilename;
	}
	/// <summary>
	/// if LogFile length is bigger than this limit ->  delete log file
	/// </summary>
	public void WriteLogManager(string subOrfunctionName, LogLevel loglevel, string MSG, string other1 = "", string other2 = "")
	{
		try
		{
			// Deletion happens before the append, so the line written next starts a fresh file.
			if (File.Exists(_logfilename) & maxsizelimit != 0 && new FileInfo(_logfilename).Length > maxsizelimit * 1024 * 1024)
				File.Delete(_logfilename);

			// The # signs are literal characters around a day.month.year stamp with a 24-hour
			// time.
			string datumcas = DateTime.Now.ToString("# dd.MM.yyyy HH:mm:ss #");

			string logmsg = datumcas + "  [" + loglevel.ToString() + "]   (MANAGER)   Sub or Function name=" + subOrfunctionName + "    Message=" + MSG + "   Ex Command=" + other1 + "  " + other2 + "  ";
			File.AppendAllText(_logfilename, logmsg + Environment.NewLine);
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);//no log this error isnt critical
		}
	}

	public void WriteLogProject(string projectname, string subOrfunctionName, LogLevel loglevel, string MSG, string other1 = "", string other2 = "")
	{
		try
		{
			if (File.Exists(_logfilename) & maxsizelimit != 0 && new FileInfo(_logfilename).Length > maxsizelimit * 1024 * 1024)
				File.Delete(_logfilename);

			string datumcas = DateTime.Now.ToString("# dd.MM.yyyy HH:mm:ss #");

			string logmsg = datumcas + "  [" + loglevel.ToString() + "]   (" + projectname + ")   Sub or Function name=" + subOrfunctionName + "    Message=" + MSG + "   Ex Command=" + other1 + "  " + other2 + "  ";
			File.AppendAllText(_logfilename, logmsg + Environment.NewLine);
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);//no log this error isnt critical
		}
	}
}
