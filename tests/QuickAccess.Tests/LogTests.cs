/*
 * Checks that LogWrite creates missing folders and appends one line per call, and that a null log
 * is a no-op.
 */
using System;
using System.IO;
using Library;
using Xunit;

namespace QuickAccess.Tests
{
    public class LogTests
    {
        [Fact]
        public void LogWrite_AppendsALineCreatingTheFolder()
        {
            // A unique folder under the temp path, which the finally block deletes even when an
            // assertion fails.
            string folder = Path.Combine(Path.GetTempPath(), "QATest_" + Guid.NewGuid().ToString("N"));
            // The file sits two levels below folder, so LogWrite must create both folder and its
            // Log subfolder.
            string path = Path.Combine(folder, "Log", "user_QuickAccess.log");
            try
            {
                Log log = new Log(path, "QuickAccess");
                Log.LogWrite(log, LogType.Error, "MenuItem_Load", "An error occurred: first");
                Log.LogWrite(log, LogType.Info, "Window_Loaded", "second");
                string[] lines = File.ReadAllLines(path);
                Assert.Equal(2, lines.Length);
                Assert.Contains("Error", lines[0]);
                Assert.Contains("MenuItem_Load", lines[0]);
                // EndsWith works because the line format puts the message last, after the date,
                // type, project and method.
                Assert.EndsWith("An error occurred: first", lines[0]);
            }
            finally
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void LogWrite_WithNullLogDoesNothing()
        {
            // The test passes if no exception is thrown.
            Log.LogWrite(null, LogType.Error, "MenuItem_Load", "message");
        }
    }
}
