/*
 * Exposes a list of filtering commands that the implementing object provides.
 */
using System.Collections.Generic;

namespace PluginCore
{
    public interface IFilterSetProvider
    {
        List<IFilteringCommand> Filters { get; }
    }
}
