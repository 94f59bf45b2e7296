/*
 * Starts an external process with optional arguments without blocking the calling thread.
 */
using System;

namespace PluginCore.Utilities
{
    public class ProcessHelper
    {
        private delegate void ProcessWithArgsStarter(string path, string arguments);

        public void StartAsync(string path)
        {
            StartAsync(path, string.Empty);
        }
        
        public void StartAsync(string path, string arguments)
        {
            ProcessWithArgsStarter starter = Start;
            // BeginInvoke runs Start on a thread-pool thread and returns at once, so the caller
            // learns nothing about whether the process started.
            starter.BeginInvoke(path, arguments, null, null);
        }

        private void Start(string path, string arguments)
        {
            try
            {
                System.Diagnostics.Process.Start(path, arguments);
            }
            catch (Exception)
            {
            }
        }
    }
}
