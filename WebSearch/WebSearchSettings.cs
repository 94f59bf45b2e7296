/*
 * Holds the plugin's editable settings: a command alias and an ordered list of search engines,
 * each a name plus a query URL prefix, with a built-in default list.
 */
using System.Collections.Generic;
using PluginCore.Utilities;
using System.ComponentModel;

namespace WebSearch
{
    public class WebSearchSettings : PluginCore.ICommandSettings
    {
        public const string GOOGLE = "Google";
        public const string GOOGLE_URL = "http://www.google.com/search?q="; 

        List<Engine> searchEngines;

        /// <summary>
        /// DefaultSearchEngines builds a new list on every read, so each instance gets its own list
        /// and clearing it affects no other instance.
        /// </summary>
        public WebSearchSettings()
        {
            searchEngines = DefaultSearchEngines;
        }

        /// <summary>
        /// This initial value bypasses the CommandAlias setter; values assigned later go through
        /// StringUtil.GetOrDefault with "w" as the default.
        /// </summary>
        string commandAlias = "websearch";
        
        public static List<Engine> DefaultSearchEngines
        {
            get {

                return new List<Engine>(5)
                {
                    new Engine(GOOGLE, GOOGLE_URL),
                    new Engine("Wikipedia", "http://en.wikipedia.org/w/index.php?search="),
                    new Engine("YouTube", "http://www.youtube.com/results?search_query="),
                    new Engine("IMDb", "http://www.imdb.com/find?q="),
                    new Engine("Amazon", "http://www.amazon.com/s/ref=nb_sb_noss_2?url=search-alias%3Daps&field-keywords=")
                };
            }
        }

        [ Description("Query to send when searching the Web using this plugin")
        , DisplayName("List of Search engines")
        ]
        public List<Engine> SearchEngines
        {
            get
            {
                return searchEngines;
            }
            set
            {
                searchEngines = value;
            }
        }

        [DisplayName("Command Alias")
        ,Description("Alias for plugin command")
        ]
        public string CommandAlias {
            get
            {
                return commandAlias;
            }
            set
            {
                commandAlias = StringUtil.GetOrDefault(value, "w");
            }
        }


        /// <summary>
        /// URL is the prefix the escaped query is appended to. Domain and IconPath both return
        /// Web.Url2Domain of it, and the favicon download uses Domain.
        /// </summary>
        public class Engine
        {
            public string Name;
            public string URL;
            
            public Engine(string name, string url)
            {
                this.Name = name;
                this.URL = url;
            }

            public string Domain
            {
                get
                {
                    return Web.Url2Domain(URL);
                }
            }
            public string IconPath
            {
                get
                {
                    return Web.Url2Domain(URL);
                }
            }
        }
    }
}
