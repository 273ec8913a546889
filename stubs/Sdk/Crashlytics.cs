// Stand-in for Fabric Crashlytics (crash reporting): reports are kept in Reports and printed, not uploaded.
using System;
using System.Collections.Generic;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public class Report
        {
            public string name, reason, stackTrace;
        }

        /// <summary>Every report recorded so far (lock it to read while the game runs).</summary>
        public static readonly List<Report> Reports = new List<Report>();

        public static void RecordCustomException(string name, string reason, string stackTrace)
        {
            lock (Reports) Reports.Add(new Report { name = name, reason = reason, stackTrace = stackTrace });
            // not through Debug: the game forwards logged errors here
            Console.WriteLine("[Crashlytics] " + name + ": " + reason + Environment.NewLine + stackTrace);
        }
    }
}
