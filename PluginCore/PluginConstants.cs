namespace PluginCore
{
    public class PluginConstants
    {
        public const string COMPANY_NAME = @"Contoso Software";
        public const string COPYRIGHT = @"© 2012 Contoso Software";
        /// <summary>
        /// The trailing asterisk is a wildcard in the version pattern and is not a literal version
        /// number.
        /// </summary>
        public const string CURRENT_VERSION = @"1.1.0.*";
        public const string COMPANY_WEBSITE =  @"http://www.launcher.example/";
        public const string DOWNLOAD_WEBSITE = @"http://www.launcher.example/download/";
    }
}
