using System;
using System.IO;

namespace Obbevel.Tests
{
    /// <summary>A fresh folder under the system's temporary folder, removed on Dispose.</summary>
    public sealed class TempDir : IDisposable
    {
        public readonly string Path;

        public TempDir()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "obbevel-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        /// <summary>Creates a subfolder (and its parents) and returns its full path.</summary>
        public string Sub(params string[] parts)
        {
            string p = Path;
            foreach (string part in parts) p = System.IO.Path.Combine(p, part);
            Directory.CreateDirectory(p);
            return p;
        }

        public void Dispose()
        {
            try { Directory.Delete(Path, true); } catch (Exception) { }
        }
    }
}
