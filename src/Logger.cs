using System;
using System.IO;

namespace MQXMLReaderEF
{
    /// <summary>
    /// Appends one line per call, with the time, to MQXMLReaderEF.log in the working directory.
    /// The lock keeps the timer thread and the window from writing at the same time.
    /// </summary>
    public static class Logger
    {
        public const string LogFile = "MQXMLReaderEF.log";
        static readonly object sync = new object();

        public static void WriteText(string text)
        {
            lock (sync)
            {
                File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
            }
        }

        public static void Write(Exception e)
        {
            WriteText(e.ToString());
        }
    }
}
