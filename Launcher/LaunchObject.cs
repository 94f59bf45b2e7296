using PluginCore;

namespace Launcher
{
    /// <summary>
    /// A program the launcher offers. Path is the shortcut file, whose icon the results list draws.
    /// </summary>
    public class LaunchObject : IFilterableFileObject
    {
        public LaunchObject(string name, string description, string path)
        {
            Name = name;
            Description = description;
            Path = path;
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// The lowered request this result answered, recorded in the history when it is launched.
        /// </summary>
        public string Tag { get; set; }

        public string Type
        {
            get { return "203"; }
        }

        public string PluginName
        {
            get { return LauncherPlugin.PLUGIN_NAME; }
        }

        public bool PaintOverlay
        {
            get { return true; }
        }
    }
}
