/*
 * Holds a parsed relkey file: its header info and its groups in file order, which RelkeyReader
 * fills through AddGroup. ReadFrom(path) opens the file and passes the stream to the reader, which
 * returns the finished object.
 */
using System.Collections.Generic;
using System.IO;

namespace AddOptConverterLib
{
    public class Relkey
    {
        private readonly List<RelkeyGroup> groupList = new List<RelkeyGroup>();

        private RelkeyInfo info;

        public static Relkey ReadFrom(string path)
        {
            try
            {
                // The file stream is disposed whether the reader returns or throws.
                using (var stream = File.OpenRead(path))
                {
                    return ReadFrom(stream);
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                throw ex;
            }
            catch (FileNotFoundException ex)
            {
                throw ex;
            }
        }

        public static Relkey ReadFrom(Stream stream)
        {
            return RelkeyReader.ReadRelkey(stream);
        }

        /// <summary>
        /// Returns the live list in file order; subgroup lookups take the first match, so this
        /// order decides which group a reference finds.
        /// </summary>
        public IEnumerable<RelkeyGroup> Groups
        {
            get { return groupList; }
        }

        public void AddGroup(RelkeyGroup group)
        {
            groupList.Add(group);
        }

        public RelkeyInfo Info
        {
            // Info is created on first read, so it is never null when read. Assigning null makes
            // the next read create a fresh empty instance.
            get { return info ?? (info = new RelkeyInfo()); }
            set { info = value; }
        }
    }
}
