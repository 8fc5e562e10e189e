/*
 * Writes exception reports through Trace to a log file beside the executable. The static
 * constructor runs once before first use: it deletes any previous log, replaces all trace
 * listeners with one file listener and records whether that worked. Write silently does nothing if
 * setup failed. Each entry has a timestamped separator, an optional critical marker, the exception
 * type and message, and the current call stack rather than the exception's own.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace ChatExaminer.Business
{
    /// <summary>
    /// Клас занят с запис на грешки в системата
    /// </summary>

    public class Log
	{
        private static string LogFileName;
        private static bool Initialized = false;

        static Log()
        {
            try
            {
                LogFileName = System.Windows.Forms.Application.StartupPath + "\\Chat Examiner.log";

                // Clearing first leaves the file as the only trace output.
                Trace.Listeners.Clear();

                System.IO.FileInfo f = new System.IO.FileInfo(LogFileName);
                if (f.Exists)
                {
                    f.Delete();
                }

                Trace.Listeners.Add(new TextWriterTraceListener(LogFileName));
                Initialized = true;
            }
            catch (Exception ) 
            {
                Initialized = false;
            }

        }
		public static void Write(Exception ex)
		{
			Write(ex, false);
		}

		public static void Write(Exception ex, bool critical)
		{
            if (Initialized)
            {

                Trace.WriteLine(DateTime.Now.ToString() + " >--------------------------------------------------------<");
                if (critical)
                {
                    Trace.WriteLine("!!! CRITICAL !!!");
                }
                Trace.WriteLine("Exception :" + ex.GetType().ToString());
                Trace.WriteLine("Message :" + ex.Message);
                string s = System.Environment.StackTrace;
                // Each pass drops text up to the next carriage return, removing the first four
                // stack lines; with none left, IndexOf gives -1 and Substring(0) keeps the text.
                for (int i = 0; i < 4; i++)
                {
                    s = s.Substring(s.IndexOf('\r') + 1);
                }
                Trace.WriteLine("Stack :" + s);
                Trace.WriteLine("");
                Trace.Flush();
            }

        }

    }
}
