/*
 * Supplies a plugin host with two list filters through the filter-set provider interface, building
 * the set on first request. One keeps only elements whose name contains the argument text,
 * ignoring case. The other returns a reversed copy of its input. Both leave the per-element
 * default action empty.
 */
using System;
using System.Collections.Generic;
using PluginCore;

namespace BaseFilters
{
    public class BaseFilterSetProvider : IFilterSetProvider
    {
        private List<IFilteringCommand> filterSet;
        public List<IFilteringCommand> Filters
        {
            get
            {
                // The list is built on first access and then reused, so every call returns the
                // same list instance.
                if (filterSet == null)
                {
                    filterSet = new List<IFilteringCommand>();
                    filterSet.Add(new GrepFilter());
                    filterSet.Add(new ReverseFilter());
                }
                return filterSet;
            }
        }
    }

    class GrepFilter : IFilteringCommand
    {
        private const string NAME = "grep";
        public string Name { get { return NAME; } }
        public string Command { get { return NAME; } }

        public List<IFilterableObject> Process(List<IFilterableObject> source, string args)
        {
            // A null source or empty args returns the source list itself, unfiltered and uncopied.
            if (source != null && !String.IsNullOrEmpty(args))
            {
                List<IFilterableObject> results = new List<IFilterableObject>();
                foreach (IFilterableObject elem in source)
                {
                    // Elements with null or empty names are dropped. For example, args "Log"
                    // matches "catalog" and "LOGGER".
                    if (!String.IsNullOrEmpty(elem.Name) && elem.Name.ToLower().Contains(args.ToLower()))
                        results.Add(elem);
                }
                return results;
            }
            else return source;
        }

        public void PerformDefaultAction(IFilterableObject element, bool special) { }
    }

    class ReverseFilter : IFilteringCommand
    {
        private const string NAME = "reverse";
        public string Name { get { return NAME; } }
        public string Command { get { return NAME; } }

        public List<IFilterableObject> Process(List<IFilterableObject> source, string args)
        {
            // Always returns a new list, so the source order is never changed. A null source gives
            // an empty list.
            List<IFilterableObject> results = new List<IFilterableObject>();
            if (source != null)
            {
                results.AddRange(source);
                results.Reverse();
            }
            return results;
        }

        public void PerformDefaultAction(IFilterableObject element, bool special) { }
    }
}
