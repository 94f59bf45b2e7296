/*
 * Splits a search query into terms and reports whether a name contains all of them. Text inside
 * double quotes stays one term, spaces included; text outside quotes is split on spaces and
 * punctuation.
 */
using System;
using System.Collections.Generic;
using log4net;

namespace LocalSearch
{
	internal class NameMatcher
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(NameMatcher));
		
		private List<string> alternatives = new List<string>();

		public NameMatcher(string query)
		{
			Compile(query);
		}

		private static char[] SpaceSeparators = new char[] { ' ', '\t', '.', ',', ':', '-', '\"' };
		
		/// <summary>
		/// Example: foo "a b" bar adds "a b" at the closing quote, the text before the first quote
		/// becomes a token, and the rest another, yielding "a b", foo, bar; an empty pair of quotes
		/// adds nothing.
		/// </summary>
		private void Compile(string query)
		{
			List<string> tokens = new List<string>();

			int start = -1;
			int lastQuery = 0;
			bool begin = true;

			for (int i = 0; i < query.Length; i++)
			{
				if (query[i] == '\"')
				{
					if (start != -1)
					{
						if (start != i) alternatives.Add(query.Substring(start, i - start));
						if (begin) { tokens.Add(query.Substring(0, start - 1)); begin = false; }
						start = -1;
						lastQuery = (i + 1);
					}
					else
					{
						if (!begin) tokens.Add(query.Substring(lastQuery, i - lastQuery));
						start = i + 1;
					}
				}
			}
			tokens.Add(query.Substring(lastQuery, query.Length - lastQuery));

			foreach (string token in tokens)
			{
				string[] words = token.Split(SpaceSeparators, StringSplitOptions.RemoveEmptyEntries);

				for (int i = 0; i < words.Length; i++)
				{
					alternatives.Add(words[i]);
				}
			}
		}
			
		public bool Match(string input)
		{
			for (int i = 0; i < alternatives.Count; i++)
			{
				// All terms must occur, in any order and ignoring case; a matcher with no terms
				// matches no name.
				if (input.IndexOf(alternatives[i], StringComparison.CurrentCultureIgnoreCase) < 0) return false;
			}
			
			return alternatives.Count > 0;
		}
	}
}
