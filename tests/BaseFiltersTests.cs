/*
 * Tests the two base filters, each fetched from the base filter set provider by name and run on
 * lists of small named items built here.
 */
using System.Collections.Generic;
using System.Linq;
using BaseFilters;
using PluginCore;
using PluginCore.Utilities;
using Xunit;

namespace Obbevel.Tests
{
    public class BaseFiltersTests
    {
        static IFilteringCommand Filter(string name)
        {
            // Single throws when no filter has the name or when several do, so a renamed or
            // duplicated filter makes the test fail here.
            return new BaseFilterSetProvider().Filters.Single(f => f.Name == name);
        }

        static List<IFilterableObject> Named(params string[] names)
        {
            return names.Select(n => (IFilterableObject)new Item(n)).ToList();
        }

        [Fact]
        public void GrepKeepsNamesHoldingTheTextIgnoringCase()
        {
            var source = Named("Notepad", "Paint", "WordPad", null);
            var result = Filter("grep").Process(source, "PAD");
            // Matching ignores case, and the item with a null name is passed over without error.
            Assert.Equal(new[] { "Notepad", "WordPad" }, result.Select(r => r.Name));
            // Empty text returns the very list it was given, not a copy.
            Assert.Same(source, Filter("grep").Process(source, ""));
        }

        [Fact]
        public void ReverseGivesANewReversedList()
        {
            var source = Named("a", "b", "c");
            var result = Filter("reverse").Process(source, null);
            // Reverse returns the items in opposite order, and the next line shows the source list
            // itself is left unchanged.
            Assert.Equal(new[] { "c", "b", "a" }, result.Select(r => r.Name));
            Assert.Equal("a", source[0].Name);
            // A null source gives an empty list rather than an exception.
            Assert.Empty(Filter("reverse").Process(null, null));
        }

        class Item : IFilterableObject
        {
            public Item(string name) { Name = name; }
            public string Name { get; set; }
            public string Type { get { return "6"; } }
            public string Description { get; set; }
            public string PluginName { get { return ""; } }
        }
    }
}
