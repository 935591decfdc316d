using System;
using System.Diagnostics;

namespace SyvoRix.VS10X.Common
{
    /// <summary>
    /// Log of the extension, written to System.Diagnostics.Trace.
    /// </summary>
    public static class Xout
    {
        public static void LogExc(Exception exc)
        {
            Trace.TraceError(exc.ToString());
        }

        public static void LogInf(string message)
        {
            Trace.TraceInformation(message);
        }
    }
}
