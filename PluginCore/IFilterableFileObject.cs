/*
 * A filterable item that also carries a file path and a read-only flag for painting an overlay.
 */
namespace PluginCore
{
    public interface IFilterableFileObject : IFilterableObject
    {
        string Path
        {
            get;
            set;
        }

        bool PaintOverlay
        {
            get;
        }
    }
}
