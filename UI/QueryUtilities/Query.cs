using System;
using System.Collections.Generic;

namespace UI.QueryUtilities
{
    /// <summary>
    /// One step of the pipe: its command word and the text after it.
    /// </summary>
    public class Request
    {
        public Request(string text, string command, string arguments, int commandOffset)
        {
            Text = text;
            Command = command;
            Arguments = arguments;
            CommandOffset = commandOffset;
        }

        /// <summary>
        /// The whole request, command word included.
        /// </summary>
        public string Text { get; private set; }

        public string Command { get; private set; }

        public string Arguments { get; private set; }

        /// <summary>
        /// Where the command word starts in the whole query text.
        /// </summary>
        public int CommandOffset { get; private set; }
    }

    /// <summary>
    /// The typed text split at '|' into requests.
    /// </summary>
    public class Query
    {
        private readonly List<Request> requests = new List<Request>();

        public List<Request> Requests
        {
            get { return requests; }
        }

        /// <summary>
        /// Each request's command word with its offset in the whole text; repeated words included.
        /// </summary>
        public List<KeyValuePair<string, int>> CommandKeywords
        {
            get
            {
                var keywords = new List<KeyValuePair<string, int>>();
                foreach (Request request in requests)
                {
                    if (request.Command.Length > 0)
                        keywords.Add(new KeyValuePair<string, int>(request.Command, request.CommandOffset));
                }
                return keywords;
            }
        }
    }

    public static class QueryParser
    {
        private static readonly char[] Blanks = { ' ', '\t' };

        public static Query ParseQueryString(string text)
        {
            Query query = new Query();
            int start = 0;
            foreach (string part in text.Split('|'))
            {
                int commandStart = 0;
                while (commandStart < part.Length && Array.IndexOf(Blanks, part[commandStart]) >= 0) commandStart++;
                int commandEnd = part.IndexOfAny(Blanks, commandStart);
                if (commandEnd < 0) commandEnd = part.Length;
                string arguments = part.Substring(commandEnd).Trim(Blanks);
                query.Requests.Add(new Request(part.Trim(Blanks), part.Substring(commandStart, commandEnd - commandStart),
                    arguments, start + commandStart));
                start += part.Length + 1;
            }
            return query;
        }
    }
}
