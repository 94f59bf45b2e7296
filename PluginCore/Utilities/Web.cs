using System;
using System.Net;

namespace PluginCore.Utilities
{
    public class Web
    {
        public static string GetFaviconUrl(string domain)
        {
            // The domain is appended as given, with no encoding.
            return @"http://g.etfv.co/" + domain;
        }

        /// <summary>
        /// Extract domain from url.
        /// </summary>
        /// <param name="url">Url is in format "http://domain/some_path_to_resource".</param>
        /// <returns>Domain.</returns>
        public static string Url2Domain(string url)
        {
            // Throws UriFormatException on relative or malformed input. Null input throws.
            Uri uri = new Uri(url);
            string domain = uri.Scheme + Uri.SchemeDelimiter + uri.Authority;
            return domain;
        }

        /// <summary>
        /// Extract host from url.
        /// </summary>
        /// <param name="url">Url is in format "http://domain/some_path_to_resource".</param>
        /// <returns>Host.</returns>
        public static string Url2Host(string url)
        {
            Uri uri = new Uri(url);
            string domain = uri.Host;
            return domain;
        }

        public static void DownloadFile(string url, string path)
        {
            WebClient webClient = new WebClient();
            webClient.DownloadFile(new Uri(url), path);
        }

        public static void DownloadFileAsync(string url, string path)
        {
            WebClient webClient = new WebClient();
            // Returns before the download finishes. Completion and errors are reported only
            // through WebClient events, which nothing here subscribes to.
            webClient.DownloadFileAsync(new Uri(url), path);
        }
    }
}
