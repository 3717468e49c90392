/*
 * Gives each test its own scratch directory under the system temp path, with a helper that writes
 * text files into it. Disposing removes the whole directory.
 */
using System;
using System.IO;

namespace DRAVEVIO.Tests
{
    /// <summary>A fresh folder under the temp path, removed on dispose.</summary>
    public sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            // A random name inside a shared subfolder keeps concurrent test instances apart.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dravevio-tests", System.IO.Path.GetRandomFileName());
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string File(string relativePath, string content)
        {
            string full = System.IO.Path.Combine(Path, relativePath);
            // Creates any missing parent folders for a nested relative path before writing.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
            System.IO.File.WriteAllText(full, content);
            return full;
        }

        public void Dispose()
        {
            // A recursive delete also removes the files and subfolders that File created.
            Directory.Delete(Path, true);
        }
    }
}
