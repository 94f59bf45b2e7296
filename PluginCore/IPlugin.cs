namespace PluginCore
{
    /// <summary>
    /// IPlugin extends IFilteringCommand by adding an Initialize method which is
    /// used by a Main class of app to initialize a plugin.
    /// </summary>
    public interface IPlugin : IFilteringCommand, ICommand, ICustomSettingsStorageProvider
    {
        /// <summary>
        /// This method is used to initialize plugin. It must set up any resources that might
        /// be needed for a plugin to work with.
        /// </summary>
        /// <param name="dataDir">Directory where plugin have to put its own data</param>
        void Initialize(string dataDir);

        /// <summary>
        /// This method is used to uninitialize plugin. It must clean up any resources that
        /// an plugin may use. The purpose is to unload the plugin without restarting an application.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Identifier for the plugin, kept as a string.
        /// </summary>
        string Guid
        {
            get;
        }

        /// <summary>
        /// Help text for the plugin.
        /// </summary>
        string Help
        {
            get;
        }

        string Author
        {
            get;
        }

        /// <summary>
        /// This redeclares Description as read-only on the plugin itself. It is separate from
        /// IFilterableObject.Description.
        /// </summary>
        string Description
        {
            get;
        }

        /// <summary>
        /// Holds CommandAlias, the text a user types to call this plugin.
        /// </summary>
        ICommandSettings Settings
        {
            get;
        }
    }
}
