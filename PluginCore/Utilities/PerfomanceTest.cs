/*
 * Runs a delegate and logs how long it took, in seconds, at debug level.
 */
using System;
using log4net;

namespace PluginCore.Utilities
{
    public class PerfomanceTest
    {
        public delegate void Operation();

        public static void InvokeWithTimeMeasure(ILog logger, string logMessage,
                                                 Operation oper)
        {
            DateTime beforeTime = DateTime.Now;
            
            oper();

            TimeSpan spanTime = DateTime.Now - beforeTime;

            // logMessage is a format string whose {0} receives the elapsed seconds; for example,
            // "Loaded in {0} s" becomes "Loaded in 1.5 s".
            logger.DebugFormat(logMessage, spanTime.TotalSeconds);
        }
    }
}
