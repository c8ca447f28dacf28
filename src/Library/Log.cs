using System;
using System.IO;

namespace Library
{
    /// <summary>
    /// A log file for one project. Every line is appended with its date, type, project and method.
    /// </summary>
    public class Log
    {
        readonly string path;
        readonly string projectName;
        readonly object fileLock = new object();

        public Log(string path, string projectName)
        {
            this.path = path;
            this.projectName = projectName;
        }

        /// <summary>
        /// Does nothing when log is null. Creates the file's folder when missing; a write that
        /// fails is dropped, so logging never throws into the caller's catch block.
        /// </summary>
        public static void LogWrite(Log log, LogType type, string method, string message)
        {
            if (log == null)
                return;
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}: {4}", DateTime.Now, type, log.projectName, method, message);
            lock (log.fileLock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(log.path));
                    File.AppendAllText(log.path, line + Environment.NewLine);
                }
                catch { }
            }
        }
    }
}
