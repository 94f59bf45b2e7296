/*
 * Holds one shortcut's names and paths, fixed at construction, with a usage count that only
 * IncrementUsage raises; CompareTo sorts higher counts before lower ones and breaks ties by name.
 */
using System;

namespace Launcher
{
    /// <summary>
    /// An indexed shortcut. Sorting puts the most used first, then orders by name.
    /// </summary>
    public class LaunchInfo : IComparable<LaunchInfo>
    {
        private readonly string name;
        private readonly string description;
        private readonly string path;
        private readonly string directoryPath;
        private int usage;

        public LaunchInfo(string name, string description, string path, string directoryPath, int usage)
        {
            this.name = name;
            this.description = description;
            this.path = path;
            this.directoryPath = directoryPath;
            this.usage = usage;
        }

        public string Name { get { return name; } }
        public string Description { get { return description; } }
        public string Path { get { return path; } }
        public string DirectoryPath { get { return directoryPath; } }
        public int Usage { get { return usage; } }

        public void IncrementUsage()
        {
            usage++;
        }

        public int CompareTo(LaunchInfo other)
        {
            // Comparing other's count to this one reverses the order: with usage 5 here and 2
            // there, 2.CompareTo(5) is negative, so this one sorts first; equal counts fall back
            // to a culture-aware, case-ignoring name comparison.
            int usageCompare = other.usage.CompareTo(usage);
            return usageCompare != 0 ? usageCompare : String.Compare(name, other.name, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
