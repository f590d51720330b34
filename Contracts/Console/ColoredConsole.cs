/*
 * Writes lines to the console in a chosen foreground color, optionally followed by the seconds
 * elapsed on one shared stopwatch. The static Enable flag turns off every write and both stopwatch
 * calls. Callers start the stopwatch with StartStopWatch and then pass showEstimatedTime to any
 * write to add the elapsed time. Once StopStopWatch has run, nothing is added, because only a
 * running stopwatch is reported. Every write goes through one lock, so concurrent writers cannot
 * mix up each other's color changes.
 */
using System;
using System.Diagnostics;

namespace Contracts.Console
{
    public static class ColoredConsole
    {
        #region Nested
        /// <summary>
        /// All colored writes share this lock, so changing the color, writing the line and
        /// restoring the color happen as one step.
        /// </summary>
        private static readonly object _locker = new object();
        #endregion

        #region Properties
        /// <summary>
        /// Computed fresh on each read, so the time shown is the time when the line is written.
        /// </summary>
        private static string _stopWatchText { get { return GetEstimatedTimeInfo(); } }

        private static Stopwatch _stopWatch;

        private static TimeSpan _lastEstimatedTime = TimeSpan.Zero;

        /// <summary>
        /// When false, every public method returns at once; a stopwatch that is already running
        /// keeps running.
        /// </summary>
        public static bool Enable { get; set; } = true;
        #endregion

        #region Service
        public static void StartStopWatch()
        {
            if (!Enable)
                return;

            _lastEstimatedTime = TimeSpan.Zero;
            // Replaces any earlier stopwatch, so elapsed time always counts from the latest start.
            _stopWatch = Stopwatch.StartNew();
        }

        public static void StopStopWatch()
        {
            if (!Enable)
                return;

            _stopWatch?.Stop();
        }

        public static void WriteInfo(string text, bool showEstimatedTime = false)
        {
            if (!Enable)
                return;

            WriteColored(text, System.Console.ForegroundColor, showEstimatedTime);
        }

        public static void WriteSuccess(string text, bool showEstimatedTime = false)
        {
            if (!Enable)
                return;

            WriteColored(text, ConsoleColor.Green, showEstimatedTime);
        }

        public static void WriteWarning(string text, bool showEstimatedTime = false)
        {
            if (!Enable)
                return;

            WriteColored(text, ConsoleColor.DarkYellow, showEstimatedTime);
        }

        public static void WriteError(string text, bool showEstimatedTime = false)
        {
            if (!Enable)
                return;

            WriteColored(text, ConsoleColor.Red, showEstimatedTime);
        }

        static void WriteColored(string text, ConsoleColor consoleColor, bool showEstimatedTime = false)
        {
            lock (_locker)
            {
                ConsoleColor previousColor = System.Console.ForegroundColor;
                System.Console.ForegroundColor = consoleColor;
                // The time text is an empty string when the flag is off or the stopwatch is
                // stopped or was never started.
                System.Console.WriteLine(text + (showEstimatedTime ? _stopWatchText : ""));
                // Restoring the saved color inside the lock keeps the chosen color from affecting
                // later output.
                System.Console.ForegroundColor = previousColor;
            }
        }

        static string GetEstimatedTimeInfo()
        {
            string info = string.Empty;
            if (_stopWatch != null)
            {
                if (_stopWatch.IsRunning)
                {
                    // Elapsed time is rounded to three decimals, so 1.23456 seconds appears as "
                    // (1.235 sec)".
                    info = string.Format(" ({0} sec)", Math.Round((_stopWatch.Elapsed - _lastEstimatedTime).TotalSeconds, 3));
                }
            }
            return info;
        }
        #endregion
    }
}
