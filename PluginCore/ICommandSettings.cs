namespace PluginCore
{
    /// <summary>
    /// Settings shared by every command. Each plugin exposes one of these through IPlugin.Settings.
    /// </summary>
    public interface ICommandSettings
    {
        /// <summary>
        /// The alias which is a value that user must type to call a command.
        /// </summary>
        string CommandAlias { get; set; }
    }
}
