namespace PluginCore
{
    /// <summary>
    /// Filtering command is a special command that interacts with a user implicitly.
    /// It also has some special properties. Here they are:
    /// <c>Name</c> - represents a human-readable name of a command;
    /// <c>Command</c> - is a cache showing last pressed key as a method parameter.
    /// </summary>
    public interface IFilteringCommand : ICommand
    {
        /// <summary>
        /// Human-readable command name, separate from the alias the user types.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Read-only, so a command sets it internally.
        /// </summary>
        string Command { get; }
    }
}
