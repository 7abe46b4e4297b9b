/*
 * Writes two lines, a blank line and a caught exception's details to the PayClockV6 log through
 * Log, printing each call's boolean result. It then builds that destination's log path from the
 * log directory and prints the file's whole content, so the output shows exactly what the calls
 * appended.
 */
using System;
using System.IO;
using Ralnenex.Payclock.Logging;

namespace LogExample
{
    public static class Program
    {
        public static void Main()
        {
            LoggingDestination Destination = LoggingDestination.PayClockV6;

            Console.WriteLine("WriteLine: " + Log.WriteLine("PayClock started", Destination));
            Console.WriteLine("WriteLine: " + Log.WriteLine("Employee 1042 punched in", Destination));
            Console.WriteLine("InsertBlankLine: " + Log.InsertBlankLine(Destination));
            try
            {
                throw new InvalidOperationException("Terminal did not answer");
            }
            catch (Exception ex)
            {
                Console.WriteLine("WriteException: " + Log.WriteException("Polling terminal 3", ex, Destination));
            }

            // The path is the log directory, then the destination's name, then ".log", the same
            // rule the tests' LogFile helper follows with an empty prefix.
            string LogPath = Log.GetLogDirectory() + Destination + ".log";
            Console.WriteLine("Log: " + LogPath);
            Console.Write(File.ReadAllText(LogPath));
        }
    }
}
