/*
 * Exposes an icon that an implementing object can supply as its own.
 */
using System.Drawing;

namespace PluginCore
{
    public interface ICustomIconProvider
    {
        Icon Icon { get; }
    }
}
