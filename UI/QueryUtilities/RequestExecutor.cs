/*
 * Runs a parsed query as a pipe, where each request's output becomes the next request's input. The
 * first request starts from an empty list. Every command runs through Run, which turns a null
 * result or an exception into an empty list. A lone WaitObject in the results ends the pipe at
 * once.
 */
using System;
using System.Collections.Generic;
using log4net;
using PluginCore;
using PluginCore.Utilities;
using UI.Utilities;

namespace UI.QueryUtilities
{
    /// <summary>
    /// Runs a query's requests in turn: the first through the plugin of its alias (otherwise the
    /// default command), each later one through the filter or plugin of its name on the results so
    /// far.
    /// </summary>
    public static class RequestExecutor
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RequestExecutor));

        public static List<IFilterableObject> ExecuteQuery(Query query)
        {
            PluginService plugins = GlobalServices.Instance.PluginService;
            List<IFilterableObject> results = new List<IFilterableObject>();

            for (int i = 0; i < query.Requests.Count; i++)
            {
                Request request = query.Requests[i];
                // When the command word is an alias, only the arguments go to that plugin.
                // Otherwise the default command's plugin gets the whole request text, so "notepad
                // foo" with no "notepad" alias passes "notepad foo". If neither plugin is found,
                // the results stay empty.
                if (i == 0)
                {
                    IPlugin plugin = plugins.LookupPluginByAlias(request.Command);
                    if (plugin != null)
                    {
                        results = Run(plugin, new List<IFilterableObject>(), request.Arguments);
                    }
                    else
                    {
                        plugin = plugins.LookupPluginByAlias(GlobalServices.Instance.ProgramSettings.DefaultCommand);
                        if (plugin != null)
                            results = Run(plugin, new List<IFilterableObject>(), request.Text);
                    }
                }
                else
                {
                    // A filter name is tried before a plugin alias. An unknown command leaves the
                    // results unchanged for the next step.
                    ICommand command = plugins.LookupFilter(request.Command) ?? plugins.LookupPluginByAlias(request.Command);
                    if (command != null)
                        results = Run(command, results, request.Arguments);
                }

                // The remaining requests are skipped, and the WaitObject is returned alone.
                if (results.Count == 1 && results[0] is WaitObject)
                    return results;
            }
            return results;
        }

        /// <summary>
        /// The command is logged with the exception, and the pipe then continues with an empty
        /// list.
        /// </summary>
        private static List<IFilterableObject> Run(ICommand command, List<IFilterableObject> source, string args)
        {
            try
            {
                return command.Process(source, args) ?? new List<IFilterableObject>();
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error occured while processing a request by {0}: {1}", command, e);
                return new List<IFilterableObject>();
            }
        }
    }
}
