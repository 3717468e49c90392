/*
 * Lists every file below a directory, in all subfolders, as paths relative to that directory, and
 * records the scanned path and its last name. Files and both path properties hold the results of
 * the latest Scan and are empty or null until Scan first runs.
 */
using System.Collections.Generic;
using System.IO;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    internal class FileScanner
    {
        #region PRIVATE VAR

        #endregion
        #region PUBLIC PROPERTIES
        List<string> _files;
        /// <summary>
        /// Returns the live list, so a later Scan also changes what earlier callers enumerate.
        /// </summary>
        internal IEnumerable<string> Files { get { return _files; } }

        #endregion

        #region CONSTRUCTOR
        internal FileScanner()
        {
            _files = new List<string>();
        }

        #endregion

        #region PRIVATE METHODS

 

        #endregion
        #region PUBLIC METHODS

        internal void Scan(string path)
        {
            // Clearing first stops repeated scans from piling up entries. If GetFiles then throws,
            // Files stays empty while the path properties keep their previous values.
            _files.Clear();

            string[] files = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);

            FullDirectoryPath = path;
            BaseDirectoryName = Path.GetFileNameWithoutExtension(path);
            int truncateIdx = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length;

            foreach (string file in files)
            {
                // Strips the scanned root and its separator: path "C:\a" or "C:\a\" and file
                // "C:\a\b\c.txt" give "b\c.txt".
                _files.Add(file.Substring(truncateIdx+1));
            }
        }

        public string FullDirectoryPath { get; private set; } = null;
        public string BaseDirectoryName { get; private set; } = null;
        #endregion
    }
} 
