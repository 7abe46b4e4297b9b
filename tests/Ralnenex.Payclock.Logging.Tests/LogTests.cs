/*
 * xUnit tests that write through Log and then read the resulting files back from the log
 * directory. Each test starts with ClearLogs on its own destinations, and no two tests share a
 * destination, so runs do not depend on leftover files. Every WriteLine line is checked as a
 * parseable timestamp followed by ": " and the message. The rollover test seeds file sizes
 * directly to hit each branch of the million-byte limit.
 */
using System;
using System.IO;
using Ralnenex.Payclock.Logging;
using Xunit;

namespace Ralnenex.Payclock.Logging.Tests
{
    public class LogTests
    {
        // The path of the destination's log ("") or of one of its overflow files ("1" to "3").
        private static string LogFile(string Prefix, LoggingDestination Destination)
        {
            return Log.GetLogDirectory() + Prefix + Destination + ".log";
        }

        // Deletes the destination's log and its overflow files; returns the log's path.
        private static string ClearLogs(LoggingDestination Destination)
        {
            // The directory is created first because File.Delete throws when the directory is
            // missing, though not when only the file is missing.
            Directory.CreateDirectory(Log.GetLogDirectory());
            foreach (string Prefix in new[] { "", "1", "2", "3" })
                File.Delete(LogFile(Prefix, Destination));
            return LogFile("", Destination);
        }

        private static void AssertStampedLine(string Line, string Message)
        {
            Assert.EndsWith(": " + Message, Line);
            // The stamp is all text before ": " and the message; for "first" (5 characters) on a
            // 27-character line, the first 27 - 5 - 2 = 20 characters are parsed.
            Assert.True(DateTime.TryParse(Line.Substring(0, Line.Length - Message.Length - 2), out _), Line);
        }

        [Fact]
        public void WriteLineAppendsStampedLinesToTheDestinationsLog()
        {
            string LogPath = ClearLogs(LoggingDestination.PC100);
            // FaceIN is cleared too, so the single-line check below proves the PC100 writes never
            // reached its file.
            string OtherLogPath = ClearLogs(LoggingDestination.FaceIN);

            Assert.True(Log.WriteLine("first", LoggingDestination.PC100));
            Assert.True(Log.WriteLine("second", LoggingDestination.PC100));
            Assert.True(Log.WriteLine("other", LoggingDestination.FaceIN));

            string[] Lines = File.ReadAllLines(LogPath);
            Assert.Equal(2, Lines.Length);
            AssertStampedLine(Lines[0], "first");
            AssertStampedLine(Lines[1], "second");
            // Assert.Single fails unless FaceIN's log holds exactly one line.
            string OtherLine = Assert.Single(File.ReadAllLines(OtherLogPath));
            AssertStampedLine(OtherLine, "other");
        }

        [Fact]
        public void InsertBlankLineAppendsAnEmptyLine()
        {
            string LogPath = ClearLogs(LoggingDestination.AutoPolling);

            Assert.True(Log.WriteLine("before", LoggingDestination.AutoPolling));
            Assert.True(Log.InsertBlankLine(LoggingDestination.AutoPolling));

            string[] Lines = File.ReadAllLines(LogPath);
            Assert.Equal(2, Lines.Length);
            AssertStampedLine(Lines[0], "before");
            // ReadAllLines returns the inserted blank line as an empty string.
            Assert.Equal(string.Empty, Lines[1]);
        }

        [Fact]
        public void WriteExceptionAppendsTheExceptionsDetails()
        {
            string LogPath = ClearLogs(LoggingDestination.PC600Service);
            // The exception is kept after the catch so its StackTrace, set by the throw, can be
            // compared with the log's text.
            Exception Caught = null;
            try
            {
                throw new InvalidOperationException("clock punch failed");
            }
            catch (Exception ex)
            {
                Caught = ex;
            }

            Assert.True(Log.WriteException("While saving a punch", Caught, LoggingDestination.PC600Service));

            string Content = File.ReadAllText(LogPath);
            Assert.Contains(": While saving a punch", Content);
            Assert.Contains("Exception Type: System.InvalidOperationException", Content);
            Assert.Contains("Error Message: clock punch failed", Content);
            Assert.Contains("Stack Trace: " + Caught.StackTrace, Content);
        }

        [Fact]
        public void LogsOfAMillionBytesRollOverIntoThreeOverflowFiles()
        {
            LoggingDestination Destination = LoggingDestination.PC600Update;
            string LogPath = ClearLogs(Destination);
            string Overflow1 = LogFile("1", Destination);
            string Overflow2 = LogFile("2", Destination);
            string Overflow3 = LogFile("3", Destination);

            // Just under the limit: the next write appends.
            File.WriteAllText(LogPath, new string('a', 999999));
            Assert.True(Log.WriteLine("appended", Destination));
            Assert.False(File.Exists(Overflow1));
            // The old content still leads the file, so the line was appended without rolling over.
            Assert.StartsWith(new string('a', 999999), File.ReadAllText(LogPath));

            // At the limit: the log becomes the first overflow file.
            string FullLog = new string('b', 1000000);
            File.WriteAllText(LogPath, FullLog);
            Assert.True(Log.WriteLine("rolled", Destination));
            // The full log moves to the first overflow file unchanged, and a fresh log holds only
            // the new line.
            Assert.Equal(FullLog, File.ReadAllText(Overflow1));
            AssertStampedLine(Assert.Single(File.ReadAllLines(LogPath)), "rolled");

            // All overflow files present: the oldest is deleted and the rest shift.
            File.WriteAllText(LogPath, FullLog);
            File.WriteAllText(Overflow1, "one");
            File.WriteAllText(Overflow2, "two");
            File.WriteAllText(Overflow3, "three");
            Assert.True(Log.WriteLine("shifted", Destination));
            Assert.Equal(FullLog, File.ReadAllText(Overflow1));
            Assert.Equal("one", File.ReadAllText(Overflow2));
            Assert.Equal("two", File.ReadAllText(Overflow3));
            AssertStampedLine(Assert.Single(File.ReadAllLines(LogPath)), "shifted");
        }

        [Fact]
        public void WriteLineReturnsFalseWhileTheLogIsHeldOpen()
        {
            string LogPath = ClearLogs(LoggingDestination.RTS);

            // FileShare.None keeps Log from opening the file, and WriteLine reports this by
            // returning false rather than throwing.
            using (new FileStream(LogPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                Assert.False(Log.WriteLine("blocked", LoggingDestination.RTS));
            }

            // FileMode.Create left an empty file, so once the handle is closed the log holds only
            // this line.
            Assert.True(Log.WriteLine("free", LoggingDestination.RTS));
            AssertStampedLine(Assert.Single(File.ReadAllLines(LogPath)), "free");
        }
    }
}
