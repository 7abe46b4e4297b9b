/*
 * Appends text lines to one log file per destination, all in a shared folder under common
 * application data, and rolls a file into numbered overflow copies once it reaches a size limit.
 * Each public write goes through LogMessage. LogMessage first lets ScrubLogs rotate the target
 * file, then opens it for append through GetStreamWriter, which retries a few times. All settings
 * are static fields set once by the static constructor, and LogMessage reports its failures by
 * returning false rather than throwing.
 */
using System;
using System.IO;
using System.Text;

namespace Ralnenex.Payclock.Logging
{
    public static class Log
    {
        private static string LogDirectory;
        private static long MaxLogFileSize;
        private static int MaxNumberOfOverflowFiles;
        private static int MaxWriteAttempts;
        private static TimeSpan WriteAttemptInterval;

        static Log()
        {
            // The path keeps its trailing separator because file paths are later built by plain
            // string concatenation, such as LogDirectory + LogFileName, not by Path.Combine.
            LogDirectory = Path.Combine(Environment.GetFolderPath(
                                            Environment.SpecialFolder.CommonApplicationData),
                                            @"Ralnenex Time Corporation\PayClock\Logs\");
            // Size in bytes; ScrubLogs rotates a file once its FileInfo.Length is at or above this
            // value.
            MaxLogFileSize = 1000000;
            // With 3, a destination keeps the main file plus copies prefixed 1, 2 and 3, e.g.
            // FaceIN.log, 1FaceIN.log, 2FaceIN.log and 3FaceIN.log.
            MaxNumberOfOverflowFiles = 3;
            MaxWriteAttempts = 5;
            // Minimum gap between attempts in GetStreamWriter; 5 attempts 20ms apart span roughly
            // 80ms before giving up.
            WriteAttemptInterval = new TimeSpan(0, 0, 0, 0, 20);  // 20ms
        }

        #region LogMessage

        private static bool LogMessage(string Message, LoggingDestination Destination)
        {
            try
            {
                // The enum member name becomes the file name, so LoggingDestination.RTS writes to
                // RTS.log.
                string LogFileName = Destination.ToString() + ".log";

                // check to see that the directory exists and create it if it does not.
                if (!Directory.Exists(LogDirectory))
                    Directory.CreateDirectory(LogDirectory);

                // Rotation runs before opening, so when the old file was full the message lands in
                // a fresh main file.
                ScrubLogs(LogDirectory, LogFileName);

                // The using block closes the file after every message, which leaves ScrubLogs free
                // to rename it on the next call.
                using (TextWriter SW = GetStreamWriter(LogDirectory + LogFileName, MaxWriteAttempts, WriteAttemptInterval))
                {
                    // Null means every open attempt threw.
                    if (SW != null)
                    {
                        SW.WriteLine(Message);
                        return true;
                    }
                    else
                        return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tries to open FilePath for appending up to MaxNumberOfAttempts times. The first try is
        /// immediate, and each later one waits, by spinning in the loop rather than sleeping, until
        /// AttemptInterval has passed since the previous try. Counter is incremented before the
        /// constructor runs, so an attempt that throws still counts.
        /// </summary>
        private static StreamWriter GetStreamWriter(string FilePath, int MaxNumberOfAttempts, TimeSpan AttemptInterval)
        {
            int Counter = 0;
            DateTime PriorStreamWriterAttempt = System.DateTime.Now;

            while (Counter < MaxNumberOfAttempts)
            {
                TimeSpan PriorStreamWriterAttemptLength = (DateTime.Now - PriorStreamWriterAttempt);

                if (Counter == 0 || PriorStreamWriterAttemptLength >= AttemptInterval)
                {
                    try
                    {
                        PriorStreamWriterAttempt = System.DateTime.Now;
                        Counter++;
                        return new StreamWriter(FilePath, true);
                    }
                    catch
                    {
                    }
                }
            }

            return null;
        }

        #endregion

        private static string GetCurrentDateTimeStamp()
        {
            // Format G gives the current culture's short date and long time, followed by a colon
            // and a space.
            return DateTime.Now.ToString("G") + ": ";
        }

        #region Log Scrubbing

        /// <summary>
        /// Rotates LogFileName when it has reached MaxLogFileSize. Any exception is swallowed,
        /// including the one raised when a missing main file's Length is read, so the write
        /// continues.
        /// </summary>
        private static void ScrubLogs(string LogPath, string LogFileName)
        {
            try
            {
                string LogFileAbsolutePath = LogPath + LogFileName;

                long FileLength = new FileInfo(LogFileAbsolutePath).Length;
                if (FileLength < MaxLogFileSize)
                    return;

                // Last existing overflow file will determine the next available number
                int NextAvailableFileNumber = GetNextAvailableOverflowNumber(LogFileAbsolutePath, LogPath, LogFileName);

                if (NextAvailableFileNumber == 0)
                {
                    // A main log file does not even exist, so create one and return
                    File.Create(LogPath + LogFileName).Close();
                }
                else if (NextAvailableFileNumber <= MaxNumberOfOverflowFiles)
                {
                    // Available number is one of the overflow files
                    PerformRollingRename(LogFileAbsolutePath, LogPath, LogFileName);
                }
                else if (NextAvailableFileNumber > MaxNumberOfOverflowFiles)
                {
                    // Delete the last overflow file before performing a rolling rename
                    File.Delete(LogPath + MaxNumberOfOverflowFiles + LogFileName);
                    // Example with all 3 overflow files present: the next number is 4, so
                    // 3FaceIN.log is deleted, 2 moves to 3, 1 moves to 2 and the main file moves
                    // to 1.
                    PerformRollingRename(LogFileAbsolutePath, LogPath, LogFileName);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Scans from the highest overflow number down and returns one past the first file that
        /// exists. With only the main file it returns 1, and with no files at all it returns 0.
        /// Gaps below the highest file are ignored, so a lone 2X.log gives 3.
        /// </summary>
        private static int GetNextAvailableOverflowNumber(string MainLogFileAbsolutePath, string LogPath, string LogFileName)
        {
            int NextAvailableOverflowNumber = (File.Exists(MainLogFileAbsolutePath)) ? 1 : 0;

            for (int i = MaxNumberOfOverflowFiles; i >= 1; i--)
            {
                if (File.Exists(LogPath + i + LogFileName))
                {
                    NextAvailableOverflowNumber = i + 1;
                    break;
                }
            }

            return NextAvailableOverflowNumber;
        }

        private static bool PerformRollingRename(string MainLogFileAbsolutePath, string LogPath, string LogFileName)
        {
            try
            {
                // Shifts from the highest number downward so each move targets a name that is
                // already vacated; going upward would collide with the next existing file.
                for (int i = MaxNumberOfOverflowFiles - 1; i >= 1; i--)
                {
                    string OverflowFilePath = LogPath + i + LogFileName;

                    if(File.Exists(OverflowFilePath))
                    {
                        File.Move(OverflowFilePath, LogPath + (i + 1) + LogFileName);
                    }
                }

                // The main name is recreated empty right away so the file exists for the append
                // that follows.
                File.Move(MainLogFileAbsolutePath, LogPath + "1" + LogFileName);
                File.Create(MainLogFileAbsolutePath).Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        public static bool WriteLine(string Message, LoggingDestination Destination)
        {
            return LogMessage(GetCurrentDateTimeStamp() + Message, Destination);
        }

        public static bool InsertBlankLine(LoggingDestination Destination)
        {
            // An empty message still writes a line terminator, which gives a blank line with no
            // timestamp.
            return LogMessage(string.Empty, Destination);
        }

        /// <summary>
        /// Builds one multi-line block: blank lines, the timestamped description, a blank line,
        /// then one labelled line per exception property, where null properties format as empty
        /// text. ex must not be null because its members are read directly.
        /// </summary>
        public static bool WriteException(string ExceptionDescription, Exception ex, LoggingDestination Destination)
        {
            string Timestamp = GetCurrentDateTimeStamp();
            StringBuilder ExceptionMessageBuilder = new StringBuilder();
            ExceptionMessageBuilder.AppendLine();
            ExceptionMessageBuilder.AppendLine();
            ExceptionMessageBuilder.AppendLine().Append(Timestamp).Append(ExceptionDescription);
            ExceptionMessageBuilder.AppendLine();
            ExceptionMessageBuilder.AppendLine().AppendFormat("Exception Type: {0}", ex.GetType().ToString());
            ExceptionMessageBuilder.AppendLine().AppendFormat("Error Message: {0}", ex.Message);
            ExceptionMessageBuilder.AppendLine().AppendFormat("Source: {0}", ex.Source);
            ExceptionMessageBuilder.AppendLine().AppendFormat("Target Site: {0}", ex.TargetSite);
            ExceptionMessageBuilder.AppendLine().AppendFormat("Inner Exception: {0}", ex.InnerException);
            // Data is an IDictionary, so only its type name is written, not its entries.
            ExceptionMessageBuilder.AppendLine().AppendFormat("Data: {0}", ex.Data);
            ExceptionMessageBuilder.AppendLine().AppendFormat("Stack Trace: {0}", ex.StackTrace);
            ExceptionMessageBuilder.AppendLine().AppendFormat("Help Link: {0}", ex.HelpLink);
            ExceptionMessageBuilder.AppendLine();
            ExceptionMessageBuilder.AppendLine();
            return LogMessage(ExceptionMessageBuilder.ToString(), Destination);
        }

        public static string GetLogDirectory()
        {
            return LogDirectory;
        }
    }
}
