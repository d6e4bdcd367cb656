/*
 * Runs an external program with no shell and no window, and captures its standard output and error
 * line by line through asynchronous handlers. Lines go into separate buffers and into one
 * interleaved buffer, each capped at MaxStdIOLength characters. Invoke must come first, because
 * every other member uses the process it creates. WaitForExit with a timeout then drains the
 * remaining output before the text properties are read.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.IO;

namespace MissionEditor
{
	public class ExternalProgramInvoker: IDisposable
	{
		/// <summary>
		/// A line is skipped if adding it would reach the cap, but shorter later lines can still
		/// fit: at 10485700 characters, a 100-character line is dropped while a 50-character one is
		/// appended.
		/// </summary>
		const int MaxStdIOLength = 10485760;

		Process m_process;
		readonly StringBuilder m_stdAll = new StringBuilder();
		readonly StringBuilder m_stdOutput = new StringBuilder();
		readonly StringBuilder m_stdError = new StringBuilder();

		public void Invoke
		(
			string fileName,
			string arguments,
			string workingDirectory
		)
		{
			m_process = new Process();
			// Clearing the buffers keeps the text of an earlier Invoke out of this run's results.
			m_stdOutput.Length = 0;
			m_stdError.Length = 0;
			m_stdAll.Length = 0;

			m_process.StartInfo.FileName = fileName;

			if (workingDirectory != null)
				m_process.StartInfo.WorkingDirectory = workingDirectory;

			// Mono on Unix splits the arguments as a POSIX shell does, where a backslash escapes
			// the next character: doubled, each backslash reaches the program as written.
			if (arguments != null)
				m_process.StartInfo.Arguments = Path.DirectorySeparatorChar == '/' ? arguments.Replace("\\", "\\\\") : arguments;

			// .NET requires shell execution to be off for the standard streams to be redirected.
			m_process.StartInfo.UseShellExecute = false;
			m_process.StartInfo.RedirectStandardOutput = true;
			m_process.StartInfo.RedirectStandardError = true;
			m_process.StartInfo.CreateNoWindow = true;
			m_process.OutputDataReceived += OutputHandler;
			m_process.ErrorDataReceived += ErrorHandler;
			m_process.Start();
			// Asynchronous reading can only begin after Start, and each line then raises a handler
			// on a background thread.
			m_process.BeginOutputReadLine();
			m_process.BeginErrorReadLine();
		}

		public bool WaitForExit(int milliseconds)
		{
			// On timeout this returns false and leaves the process running.
			if (m_process.WaitForExit(milliseconds))
			{
				// A second call to WaitForExit is needed to ensure all captured standard IO is completed.
				// https://social.msdn.microsoft.com/Forums/en-US/473afee2-54d6-4883-8a1c-a97f469f97b4/capturing-output-from-the-windows-console?forum=csharpgeneral
				m_process.WaitForExit();
				return true;
			}
			else
				return false;
		}

		public void WaitForExit()
		{
			m_process.WaitForExit();
		}

		public bool HasExited
		{
			get { return m_process.HasExited; }
		}

		public int ExitCode
		{
			// Reading this before the process has exited throws.
			get { return m_process.ExitCode; }
		}

		public IntPtr MainWindowHandle
		{
			get { return m_process.MainWindowHandle; }
		}

		public string StdAll
		{
			get { return m_stdAll.ToString(); }
		}

		public string StdOutput
		{
			get { return m_stdOutput.ToString(); }
		}

		public string StdError
		{
			get { return m_stdError.ToString(); }
		}

		/// <summary>
		/// On Unix this shows the arguments after their backslashes have been doubled.
		/// </summary>
		public string CommandLine
		{
			get
			{
				return
				(
                    m_process.StartInfo.FileName + ' ' +
                    m_process.StartInfo.Arguments
				);
			}
		}

		void OutputHandler(object sender, DataReceivedEventArgs args)
		{
			if (args.Data != null)
			{
				if (args.Data.Length + m_stdOutput.Length < MaxStdIOLength)
					m_stdOutput.AppendLine(args.Data);

				// The output and error handlers can run at the same time, and both append here, so
				// this buffer keeps the lines in the order they arrive.
				lock (m_stdAll)
				{
					if (args.Data.Length + m_stdAll.Length < MaxStdIOLength)
						m_stdAll.AppendLine(args.Data);
				}
			}
		}

		void ErrorHandler(object sender, DataReceivedEventArgs args)
		{
			if (args.Data != null)
			{
				if (args.Data.Length + m_stdError.Length < MaxStdIOLength)
					m_stdError.AppendLine(args.Data);

				lock (m_stdAll)
				{
					if (args.Data.Length + m_stdAll.Length < MaxStdIOLength)
						m_stdAll.AppendLine(args.Data);
				}
			}
		}

		/// <summary>
		/// Only the disposing path releases the process, since managed objects must not be touched
		/// during finalization.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_process != null)
					m_process.Dispose();
			}
		}

		public void Dispose()
		{
            Dispose(true);
            GC.SuppressFinalize(this);
		}
    }
}
