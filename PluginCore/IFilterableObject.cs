namespace PluginCore
{
    /// <summary>
    /// A single result item that commands filter and act upon.
    /// </summary>
    public interface IFilterableObject
    {
        string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Read-only type code of the result. WaitObject, for example, returns "275".
        /// </summary>
        string Type
        {
            get;
        }

        string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Every filter returned by Process method MAY have a name of a Plugin for some special purpose.
        /// This value is <c>String.Empty</c> for default filters.
        /// </summary>
        string PluginName
        {
            get;
        }
    }
}
