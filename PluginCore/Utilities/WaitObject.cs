/*
 * A fixed filterable item whose name is "Wait a moment" and whose description is empty. Values
 * given to its setters are ignored.
 */
using System;

namespace PluginCore.Utilities
{
    public class WaitObject : IFilterableObject
    {
        public string Name
        {
            get { return @"Wait a moment"; }
            set { }
        }

        public string Type
        {
            get { return @"275"; }
        }

        public string Description
        {
            get { return @""; }
            set { }
        }

        public string PluginName
        {
            get { return null; }
        }
    }
}
