/*
 * Builds, reads and unpacks robot package archives with SharpZipLib tar and gzip streams,
 * describing each package with XML-serializable manifest metadata and payload classes. A package
 * is an uncompressed tar that holds one gzipped tar per payload under "res/" and the manifest
 * under "META-INF/". On write, ResolveFiles substitutes tokens into each payload file spec and
 * expands wildcards through ExpandWildcards, so the summed sizes can be stored in the manifest. On
 * read, the outer archive is unpacked into a per-instance temp folder, which ExtractPayload later
 * reads and Dispose deletes. VersionExtensions, Utils and the internal Tar wrapper support these
 * steps.
 */
using DRAVEVIO.Robotics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using DRAVEVIO.Robotics.Packaging.TarWrapper;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.GZip;

namespace DRAVEVIO.Robotics.Packaging
{
    /// <summary>
    /// Package metadata written as XML elements. Dates and versions are kept as typed values and
    /// pass through string properties that use fixed formats and fall back to defaults when a
    /// stored value cannot be parsed.
    /// </summary>
    public class ManifestMetadata
    {
        /// <summary>
        /// Backing field shared by PackageSemanticVersion and SemanticVersion, so setting either
        /// one changes both.
        /// </summary>
        private string _semanticVersion;
        /// <summary>
        /// Defaults to identity "anonymous" and version 0.0. The chained constructor stamps the
        /// publish date with the current local time.
        /// </summary>
        public ManifestMetadata() : this("anonymous", new Version())
        {
        }

        /// <summary>
        /// Rejects a null or empty identity and a null version, so a constructed instance has both
        /// set.
        /// </summary>
        public ManifestMetadata(string identity, Version version)
        {
            if (string.IsNullOrEmpty(identity))
            {
                throw new ArgumentNullException("identity");
            }
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }
            this.Identity = identity;
            this.Version = version;
            this.PublishDate = DateTime.Now;
        }
        [XmlElement("id")]
        public string Identity { get; set; }

        [XmlElement("summary")]
        public string Summary { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("publisher")]
        public string Publisher { get; set; }

        [XmlElement("url")]
        public string CompanyUrl { get; set; }

        [XmlIgnore]
        public DateTime PublishDate { get; set; }

        /// <summary>
        /// Serialized form of PublishDate as "yyyy-MM-dd". The time of day is dropped, so a round
        /// trip keeps only the date.
        /// </summary>
        [XmlElement("publish_date")]
        public string PublishDateFormatted
        {
            get
            {
                return this.PublishDate.ToString("yyyy-MM-dd");
            }
            set
            {
                try
                {
                    // DateTime.Parse uses the current culture. Text it cannot parse does not fail
                    // deserialization but is replaced by the current time.
                    this.PublishDate = DateTime.Parse(value);
                }
                catch (Exception)
                {
                    this.PublishDate = DateTime.Now;
                }
            }
        }

        [XmlIgnore]
        public Version Version { get; set; }

        [XmlElement("version")]
        public string VersionFormatted
        {
            get
            {
                return this.Version.FormatVersionString();
            }
            set
            {
                try
                {
                    this.Version = new Version(value);
                }
                catch (Exception)
                {
                    // Text that cannot be parsed becomes version 0.0, which is written back as
                    // "0.00.0000.00".
                    this.Version = new Version();
                }
            }
        }

        /// <summary>
        /// Not serialized. It reads and writes the same field as SemanticVersion.
        /// </summary>
        [XmlIgnore]
        public string PackageSemanticVersion
        {
            get
            {
                return this._semanticVersion;
            }
            set
            {
                this._semanticVersion = value;
            }
        }

        [XmlElement("semantic_version")]
        public string SemanticVersion
        {
            get
            {
                return this._semanticVersion;
            }
            set
            {
                this._semanticVersion = value;
            }
        }

        /// <summary>
        /// XmlSerializer calls ShouldSerialize methods to decide whether to write a property.
        /// FormatVersionString returns null only for a null Version, so the element is left out
        /// only in that case.
        /// </summary>
        public bool ShouldSerializeVersionFormatted()
        {
            return !string.IsNullOrEmpty(VersionFormatted);
        }

        /// <summary>
        /// The element is written whenever a value is set, including an empty string.
        /// </summary>
        public bool ShouldSerializeSemanticVersion()
        {
            return this.SemanticVersion != null;
        }
    }

    /// <summary>
    /// One payload of a package. IsSpecification selects between two XML shapes: the file list for
    /// an authoring spec, or the original size for a built package.
    /// </summary>
    [XmlRoot("payload", IsNullable=false)]
    public class ManifestPayload
    {
        /// <summary>
        /// Selects which of Files or OriginalSize is serialized; the two are never written
        /// together.
        /// </summary>
        private bool shouldSerializeSpecification;
        private List<ManifestPayloadFile> files = new List<ManifestPayloadFile>(); 

        public ManifestPayload(string identity)
        {
            if (string.IsNullOrEmpty(identity))
            {
                throw new ArgumentNullException("identity");
            }

            this.Identity = identity;
            // rc | vc is 1 | 4 = 5, so a new payload targets every platform except rcsim.
            this.Platforms = Platforms.rc | Platforms.vc;
        }

        /// <summary>
        /// Leaves Identity null and Platforms zero. Deserialization fills them from the XML.
        /// </summary>
        private ManifestPayload ()
        {
        }
        
        /// <summary>
        /// Stores the spec unchanged. Tokens and wildcards in it are resolved only when the package
        /// is written.
        /// </summary>
        public void AddFile(string sourceFileName, string entryFileName)
        {
            if (string.IsNullOrEmpty(sourceFileName))
            {
                throw new ArgumentNullException("sourceFileName");
            }

            if (string.IsNullOrEmpty(entryFileName))
            {
                throw new ArgumentNullException("entryFileName");
            }

            this.files.Add(new ManifestPayloadFile(sourceFileName, entryFileName));
        }

        [XmlAttribute("id")]
        public string Identity { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        /// <summary>
        /// Always reads "basic". The empty setter lets XML input carry any value without changing
        /// it.
        /// </summary>
        [XmlElement("type")]
        public string Type
        {
            get { return "basic"; }
            set { }
        }
        
        /// <summary>
        /// Flags ToString gives "rc, vc" for value 5, which the split turns into ["rc", "vc"]. A
        /// zero value gives ["0"], which the setter parses back to zero.
        /// </summary>
        [XmlArray("platforms"), XmlArrayItem("platform")]
        public string[] PlatformsAsStrings
        {
            get
            {
                return Platforms.ToString().Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            }
            set
            {
                // Cleared first, so the parsed list replaces the constructor default instead of
                // being added to it.
                this.Platforms = (Platforms)0;
                foreach (string str in value)
                {
                    try
                    {
                        // Names are matched without regard to case. A name that is not a Platforms
                        // member throws, and the exception is swallowed, so that entry is skipped.
                        this.Platforms |= (Platforms)Enum.Parse(typeof(Platforms), str, true);
                    }
                    catch
                    {
                    }
                }
            }
        }

        [XmlArray("files"), XmlArrayItem("file")]
        public List<ManifestPayloadFile> Files 
        { 
            get { return this.files; } 
            set { this.files = value; } 
        }
        
        /// <summary>
        /// The file list is written only for a specification.
        /// </summary>
        public bool ShouldSerializeFiles()
        {
            return this.shouldSerializeSpecification;
        }

        [XmlIgnore, Browsable(false)]
        internal bool IsSpecification
        {
            get
            {
                return this.shouldSerializeSpecification;
            }
            set
            {
                this.shouldSerializeSpecification = value;
            }
        }

        [XmlElement("original_size")]
        public long OriginalSize { get; set; }
        
        /// <summary>
        /// A built package records its original size in place of the file list.
        /// </summary>
        public bool ShouldSerializeOriginalSize()
        {
            return !this.shouldSerializeSpecification;
        }

        [XmlIgnore]
        public Platforms Platforms { get; set; }
    }

    /// <summary>
    /// Owns a temp folder for its whole lifetime. It is filled by CreateFrom, used for staging by
    /// WriteToFile and read by ExtractPayload, then deleted by Dispose.
    /// </summary>
    public class RobotPackage : IDisposable
    {
        private const string PayloadFileNameExtension = ".tar.gz";
        private const string RpkFileExtension = ".rpk";
        private const string ManifestFileName = "MANIFEST.xml";
        private const string WorkingTempRootFolderName = "rpklib";
        private bool disposed;
        private Manifest manifest;

        /// <summary>
        /// A new random folder under the system temp path "rpklib" folder for each instance, so
        /// instances do not share staged files.
        /// </summary>
        private readonly string tempFolder;

        private RobotPackage() 
        {
            this.tempFolder = Utils.CreateTempDirectory(WorkingTempRootFolderName);
        }

        /// <summary>
        /// Expects an uncompressed outer tar. Its res/ and META-INF/ folders end up inside
        /// tempFolder, and ExtractPayload later reads the payloads from there.
        /// </summary>
        private RobotPackage(string fileName) : this()
        {
            // Extract contents to temporary folder
            using (Tar tarOut = Tar.Open(fileName))
            {
                tarOut.ExtractContents(this.tempFolder);
            }

            Manifest = Manifest.ReadFrom(Path.Combine(tempFolder, "META-INF", ManifestFileName));
        }

        /// <summary>
        /// Throws after Dispose, because the temp folder backing the package has been deleted.
        /// </summary>
        public Manifest Manifest
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("RobotPackage");
                }
                
                return this.manifest;
            }
            
            private set
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("RobotPackage");
                }
                
                // Null is rejected, so a live package always has a manifest.
                this.manifest = value ?? throw new ArgumentNullException("value");
            }
        }

        /// <summary>
        /// Fails if the file cannot be opened or has no META-INF manifest, leaving the instance and
        /// its temp folder undisposed.
        /// </summary>
        public static RobotPackage CreateFrom (string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            return new RobotPackage(fileName);
        }
        
        public static RobotPackage Create()
        {
            return Create(new Manifest());
        }

        public static RobotPackage Create(Manifest manifest)
        {
            if (manifest == null)
            {
                throw new ArgumentNullException("manifest");
            }

            // The object initializer sets Manifest through the private setter, so the null check
            // applies.
            return new RobotPackage {Manifest = manifest};
        }
        
        public void Close()
        {
            this.Dispose();
        }
        
        public void WriteToLocation(string location)
        {
            this.WriteToLocation(location, null);
        }
        
        /// <summary>
        /// The file name is built from identity and full version, for example
        /// "arm_6.08.0123.04.rpk" for identity "arm" and version 6.8.123.4.
        /// </summary>
        public void WriteToLocation(string location, IDictionary<string, string> replacementTokens)
        {
            this.WriteToFile(Path.Combine(location,
                                          manifest.Metadata.Identity + "_" +
                                          manifest.Metadata.Version.FormatVersionString() + RpkFileExtension), replacementTokens);
        }
        
        public void WriteToFile(string fileName)
        {
             this.WriteToFile(fileName, null);
        }
        
        /// <summary>
        /// Writes the package; an existing file is replaced only when overwrite is set.
        /// </summary>
        public void WriteToFile(string fileName, bool overwrite)
        {
            // Only checks for an existing file. The overload called below deletes and rewrites the
            // target, and it applies no tokens.
            if (!overwrite && File.Exists(fileName))
            {
                throw new IOException(string.Format("The file '{0}' already exists.", fileName));
            }

            this.WriteToFile(fileName, null);
        }

        /// <summary>
        /// Each payload is built as a gzipped tar in tempFolder, added to the outer tar and then
        /// deleted. The outer archive is written under a ".tmp" name and renamed once it is
        /// complete.
        /// </summary>
        public void WriteToFile(string fileName, IDictionary<string, string> replacementTokens)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            // Temporary file to create Tar archive
            if (File.Exists(fileName + ".tmp"))
            {
                File.Delete(fileName + ".tmp");
            }

            // Add RPK payload tar
            using (Tar tarOut = Tar.Create(fileName + ".tmp"))
            {
                foreach (ManifestPayload payload in Manifest.Payloads)
                {
                    // Reset before summing, so writing the same package twice does not double the
                    // recorded size.
                    payload.OriginalSize = 0;
                    // The using block must close the gzip tar before the next step adds it to the
                    // outer archive; closing it completes the compressed data.
                    using (Tar payloadTarOut = Tar.Create(Path.Combine(tempFolder, payload.Identity + PayloadFileNameExtension), Compression.Gzip))
                    {
                        foreach (ManifestPayloadFile fileSpec in payload.Files)
                        {
                            // One spec can expand to many files through wildcards. Each entry's
                            // uncompressed size, as returned by WriteFile, adds to OriginalSize.
                            foreach (ManifestPayloadFile file in this.ResolveFiles(fileSpec, replacementTokens))
                            {
                                payload.OriginalSize += payloadTarOut.WriteFile(file.Source, file.Destination);
                            }
                        }
                    }

                    // Stored under "res/", which is where the constructor that opens a package and
                    // ExtractPayload expect it.
                    tarOut.WriteFile(Path.Combine(tempFolder, payload.Identity + PayloadFileNameExtension), "res/" + payload.Identity + PayloadFileNameExtension);
                    File.Delete(Path.Combine(tempFolder, payload.Identity + PayloadFileNameExtension));
                }

                // The manifest goes in after the payloads, once their original sizes are summed.
                manifest.Save(Path.Combine(tempFolder, ManifestFileName));
                tarOut.WriteFile(Path.Combine(tempFolder, ManifestFileName), "META-INF/" + ManifestFileName);
            
                File.Delete(Path.Combine(tempFolder, ManifestFileName));
            }

            // Runs after the outer Tar is disposed, so the moved file is complete.
            File.Move(fileName + ".tmp", fileName);
        }

        /// <summary>
        /// Turns one file spec into concrete source and destination pairs. Tokens are substituted
        /// first, then wildcard paths are expanded against the file system, and a plain path yields
        /// exactly one pair.
        /// </summary>
        public List<ManifestPayloadFile> ResolveFiles(ManifestPayloadFile fileSpec, IDictionary<string, string> tokens)
        {
            var payloadFiles = new List<ManifestPayloadFile>();
            
            // Matches "$(Name)" or "$Name$" and captures Name. For example, "$(ROOT)/bin" with
            // ROOT = "C:\pkg" becomes "C:\pkg/bin".
            var match = new Regex(@"\$\((?<Name>[^\)]+)\)|\$(?<Name>[^\$]+)\$");
            var source = fileSpec.Source;
            var destination = fileSpec.Destination;

            if (tokens != null)
            {
                source = match.Replace(source, delegate(Match m)
                {
                    if (tokens.ContainsKey(m.Groups["Name"].Value))
                    {
                        return tokens[m.Groups["Name"].Value];
                    }
                    // A name with no entry in the tokens is replaced by an empty string rather
                    // than being left in the path.
                    return "";                                                        
                });

                destination = match.Replace(destination, delegate(Match m)
                {
                    if (tokens.ContainsKey(m.Groups["Name"].Value))
                    {
                        return tokens[m.Groups["Name"].Value];
                    }
                    return "";                                                        
                });
            }

            // Check if we have wildcards to expand
            if (source.Contains("*") || source.Contains("?"))
            {
                if (source.EndsWith("**"))
                {
                    source += "/*"; // add final '*' to force recursion after '**' is expanded
                }

                ExpandWildcards(0, source, destination, "", payloadFiles);
            }
            else
            {
                // Add file name from destination if it is not the same name as the source
                if (string.Compare(Path.GetFileName(source), Path.GetFileName(destination), true) != 0)
                {
                    destination = Path.Combine(destination, Path.GetFileName(source));
                }

                payloadFiles.Add(new ManifestPayloadFile(source, destination));
            }

            return payloadFiles;
        }

        /// <summary>
        /// Recursive expansion. firstWildCardIndex counts the leading path parts already known to
        /// be literal, so each call rebuilds that prefix and resumes scanning there.
        /// recursiveDestination collects the folder names passed through by "**", so the relative
        /// tree is rebuilt under destination.
        /// </summary>
        private void ExpandWildcards(int firstWildCardIndex, string source, string destination, string recursiveDestination, List<ManifestPayloadFile> payloadFiles)
        {
            // Check if we already have an expanded file
            if (!source.Contains("*") && !source.Contains("?"))
            {
                // A wildcard-free path is added only if it names an existing file. Missing files
                // and folders are dropped without error.
                if (File.Exists(source))
                {
                    // An empty recursiveDestination leaves destination unchanged. For example,
                    // "C:\src\x\a.dll" reached through "**" into "x" with destination "lib" gives
                    // "lib\x\a.dll".
                    string filename = Path.Combine(destination, recursiveDestination);
                    if (string.Compare(Path.GetFileName(source), Path.GetFileName(filename), true) != 0)
                    {
                            filename = Path.Combine(filename, Path.GetFileName(source));
                    }
                    payloadFiles.Add(new ManifestPayloadFile(source, filename));
                } 
                return;
            }
 
            // Both separator kinds are split and empty parts removed. "C:\src\**\*.dll" gives
            // ["C:", "src", "**", "*.dll"].
            var sourceParts = source.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

            // Generate first part of the path that is not wild 
            string sourceDirectoryName = string.Join(Path.DirectorySeparatorChar.ToString(), sourceParts, 0, firstWildCardIndex);
            // Splitting drops the root of an absolute path that starts with a separator.
            if (source[0] == Path.DirectorySeparatorChar || source[0] == Path.AltDirectorySeparatorChar)
            {
                sourceDirectoryName = Path.DirectorySeparatorChar + sourceDirectoryName;
            }

            // Literal parts are appended to sourceDirectoryName until the first wildcard part.
            // That part either returns after matching or breaks after recursing.
            for (var i = firstWildCardIndex; i < sourceParts.Length; i++)
            {
                // Handle a '**' directory wildcard, which denotes recursion based on the remaining path
                if (sourceParts[i] == "**")
                {
                    if (!Directory.Exists(sourceDirectoryName))
                    {
                        break;
                    }

                    // First try no-recursion - i.e. eat away at the '**' until there is no '**' wildcard remaining.
                    var noRecursionPath = string.Join(Path.DirectorySeparatorChar.ToString(), sourceParts, i + 1, sourceParts.Length - (i + 1));
                    // This first call matches "**" against zero folders, for example
                    // "C:\src\**\*.dll" is first tried as "C:\src\*.dll".
                    this.ExpandWildcards(i, Path.Combine(sourceDirectoryName, noRecursionPath), destination, recursiveDestination, payloadFiles);

                    // Now iterate through all directories and subdirectories, using the remaining path as the recursion wildcard path.
                    var recursionWildcardPath = string.Join(Path.DirectorySeparatorChar.ToString(), sourceParts, i, sourceParts.Length - i);
                    foreach (var subdir in Directory.GetDirectories(sourceDirectoryName))
                    {
                        // "**" is kept in front of the remaining path, so each subfolder is
                        // searched again at every depth. The subfolder name is appended to
                        // recursiveDestination to mirror the tree.
                        this.ExpandWildcards(i, Path.Combine(subdir, recursionWildcardPath), destination, Path.Combine(recursiveDestination, Path.GetFileName(subdir)), payloadFiles);
                    }

                    break;
                }

                // First handle a last element that contains a wildcard
                if (sourceParts[i].Contains("*") || sourceParts[i].Contains("?"))
                {
                    // If the folder is missing, the loop goes on without a match and nothing is
                    // added for this path.
                    if (Directory.Exists(sourceDirectoryName))
                    {
                        // Handle a last element in the source that is a wildcard expression, which should be
                        // matched by files. We can stop the wildcard expansion at this point such that
                        // we don't need a final recursive call.
                        if (i == sourceParts.Length - 1)
                        {
                            // The wildcard part is used as a Directory.GetFiles search pattern.
                            // Each match recurses once more only to reach the base case that adds
                            // it.
                            var files = Directory.GetFiles(sourceDirectoryName, sourceParts[i]);
                            foreach (var matchingSourceFileName in files)
                            {
                                this.ExpandWildcards(i, matchingSourceFileName, destination, recursiveDestination, payloadFiles);
                            }

                            return;
                        }
                        
                        // Now handle a part of the path that contains a wildcard expression, which should be matched by
                        // directories. We must continue wildcard expansion here, since we have more elements in the path.
                        var directories = Directory.GetDirectories(sourceDirectoryName, sourceParts[i]);
                        // A wildcard in a middle part matches folders. Unlike "**", the matched
                        // folder name is not added to recursiveDestination, so files from all
                        // matching folders go to the same destination folder.
                        var remainingPath = string.Join(Path.DirectorySeparatorChar.ToString(), sourceParts, i + 1, sourceParts.Length - (i + 1));
                        foreach (var matchingDirectoryName in directories)
                        {
                            this.ExpandWildcards(i, Path.Combine(matchingDirectoryName, remainingPath), destination, recursiveDestination, payloadFiles);
                        }

                        return;
                    }
                }
                else
                {
                    // Add root drive name
                    if (Path.VolumeSeparatorChar != Path.DirectorySeparatorChar && sourceDirectoryName.EndsWith(Path.VolumeSeparatorChar.ToString()))
                    {
                        sourceDirectoryName += Path.DirectorySeparatorChar;
                    }

                    sourceDirectoryName = Path.Combine(sourceDirectoryName, sourceParts[i]);
                }
            }
        }

        public void ExtractPayloads(string destinationDirectory)
        {
            if (string.IsNullOrEmpty(destinationDirectory))
            {
                throw new ArgumentNullException("destinationDirectory");
            }

            // Reading Manifest below would also throw after Dispose. This check fails before any
            // payload is touched.
            if (disposed)
            {
                throw new ObjectDisposedException("RobotPackage");
            }

            foreach (ManifestPayload payload in this.Manifest.Payloads)
            {
                this.ExtractPayload(payload.Identity, destinationDirectory);
            }
        }

        public void ExtractPayload(string payloadIdentity, string destinationDirectory)
        {
            // Payloads exist in tempFolder only for a package loaded by CreateFrom, under the
            // "res" folder that WriteToFile writes them to.
            var payloadFolder = Path.GetFullPath(Path.Combine(tempFolder, "res"));
            var payloadPath = Path.GetFullPath(Path.Combine(payloadFolder, payloadIdentity + PayloadFileNameExtension));
            // Both paths are made full first, so an identity such as "..\x" that resolves outside
            // the res folder is rejected before any file is opened.
            if (!payloadPath.StartsWith(payloadFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Payload identity does not denote a payload of this package.", "payloadIdentity");
            }

            // Each payload is a gzipped tar. Its entries keep the destination paths set when the
            // package was written.
            using (Tar tarOut = Tar.Open(payloadPath, Compression.Gzip))
            {
                tarOut.ExtractContents(destinationDirectory);
            }
        }

        /// <summary>
        /// Releases all managed and unmanaged resources used by this <see cref="RobotPackage"/> object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // This object will be cleaned up by the Dispose method. 
            // Therefore, you should call GC.SupressFinalize to 
            // take this object off the finalization queue 
            // and prevent finalization code for this object 
            // from running a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by this <see cref="RobotPackage"/> and
        /// optionally releases the managed resources. 
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources;
        /// false to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose does nothing, because disposed is already set.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Cleanup managed resources:
                    if (!string.IsNullOrEmpty(this.tempFolder))
                    {
                        // Deletes the staging folder with all extracted and temporary files.
                        // Manifest and ExtractPayloads throw from then on.
                        Directory.Delete(this.tempFolder, true);
                    }
                }
                
                disposed = true;
            }
        }
    }

    /// <summary>
    /// Bit flags, so a payload can target several platforms at once. For example, rc | vc = 5.
    /// </summary>
    [Flags]
    public enum Platforms
    {
        rc = 1,
        rcsim = 2,
        vc = 4,
    }

    [Flags]
    public enum ProductManifestPlatforms
    {
        Rc = 1,
        RcSim = 2,
        Vc = 4,
        /// <summary>
        /// All is 1 | 2 | 4 = 7, every platform combined.
        /// </summary>
        All = 7,
    }

    public enum ProductManifestProductType
    {
        RobotWare,
        AddIn,
        BootServer,
    }

    public enum ProductManifestCategoryType
    {
        System,
        Robot,
    }

    public enum ProductManifestFeatureType
    {
        System,
        Robot
    }


    /// <summary>
    /// Formats System.Version with fixed zero-padding widths. Components that System.Version leaves
    /// unset (-1) are written as 0.
    /// </summary>
    public static class VersionExtensions
    {
        public enum VersionFormat
        {
            Major,
            MajorAndMinor,
            MajorAndMinorAndBuild,
            MajorAndMinorAndBuildAndRevision
        }

        /// <summary>
        /// Formats a version string with major, minor, build and revision components.
        /// </summary>
        /// <param name="version">System.Version to format</param>
        /// <returns>String representing version</returns>
        public static string FormatVersionString(this Version version)
        {
            return version.FormatVersionString(VersionFormat.MajorAndMinorAndBuildAndRevision);
        }

        /// <summary>
        /// Returns null for a null version instead of throwing, which lets VersionFormatted read
        /// null when Version is null. An undefined enum value throws.
        /// </summary>
        public static string FormatVersionString(this Version version, VersionFormat formats)
        {
            if (version == null)
            {
                return null;
            }
            if (formats < VersionFormat.Major || formats > VersionFormat.MajorAndMinorAndBuildAndRevision)
            {
                throw new ArgumentOutOfRangeException("formats");
            }
            if (formats == VersionFormat.Major)
            {
                return String.Format(CultureInfo.InvariantCulture, "{0:0}",
                                     version.Major == -1 ? 0 : version.Major);
            }
            if (formats == VersionFormat.MajorAndMinor)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:0}.{1:00}",
                                     version.Major == -1 ? 0 : version.Major,
                                     version.Minor == -1 ? 0 : version.Minor);
            }
            if (formats == VersionFormat.MajorAndMinorAndBuild)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:0}.{1:00}.{2:0000}",
                                     version.Major == -1 ? 0 : version.Major,
                                     version.Minor == -1 ? 0 : version.Minor,
                                     version.Build == -1 ? 0 : version.Build);
            }
            return string.Format(CultureInfo.InvariantCulture, "{0:0}.{1:00}.{2:0000}.{3:00}",
                                 version.Major == -1 ? 0 : version.Major,
                                 version.Minor == -1 ? 0 : version.Minor,
                                 version.Build == -1 ? 0 : version.Build,
                                 version.Revision == -1 ? 0 : version.Revision);
        }
    }

    public static class Utils
    {
        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders and does nothing if the
        /// folder exists.
        /// </summary>
        public static void EnsureFolderStructure(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Resolves a path against a base folder; a rooted path is returned as it is.
        /// </summary>
        public static string MakeAbsolute(string basePath, string path)
        {
            if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path))
            {
                return path;
            }

            // Path.GetFullPath also resolves "." and ".." parts. For example, base "C:\pkg" and
            // "..\bin" give "C:\bin".
            return Path.GetFullPath(Path.Combine(basePath, path));
        }

        /// <summary>
        /// Makes a rooted path relative to a base folder; a path that is not rooted is returned as it is.
        /// </summary>
        public static string MakeRelative(string basePath, string path)
        {
            if (string.IsNullOrEmpty(path) || !Path.IsPathRooted(path))
            {
                return path;
            }

            // The trailing separator makes Uri treat the base as a folder. Without it, base
            // "C:\pkg" and path "C:\pkg\bin\a.dll" would give "pkg/bin/a.dll" rather than
            // "bin/a.dll".
            string baseFolder = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            Uri relative = new Uri(baseFolder).MakeRelativeUri(new Uri(Path.GetFullPath(path)));
            // Uri relative paths are escaped and use "/", so spaces written as "%20" are restored
            // and separators converted back.
            return Uri.UnescapeDataString(relative.ToString()).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Finds a valid certificate with a private key in the current user's personal store.
        /// </summary>
        public static System.Security.Cryptography.X509Certificates.X509Certificate2 GetCertificateFromThumbprint(string thumbprint)
        {
            return SoldeVex.DSUtility.GetCertificateFromStore("My", thumbprint);
        }

        // Private/internal API

        internal static string CreateTempDirectory(string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
            {
                throw new ArgumentNullException("folderName");
            }

            // Gives a path such as temp\rpklib\<random name>. CreateDirectory makes the shared
            // parent folder as well when it is missing.
            var result = Path.Combine(Path.GetTempPath(), Path.Combine(folderName, Path.GetRandomFileName()));
            Directory.CreateDirectory(result);

            return result;
        }
    }
}

namespace DRAVEVIO.Robotics.Packaging.TarWrapper
{
    internal enum Compression
    {
        None,
        Gzip,
    }
    
    /// <summary>
    /// Thin wrapper over a SharpZipLib TarArchive that is open either for writing or for reading,
    /// never both. It owns the file stream opened by Create or Open, and that stream is closed only
    /// through Dispose.
    /// </summary>
    internal class Tar : IDisposable
    {
        private bool disposed;
        private TarArchive tarArchive;

        /// <summary>
        /// Write mode. CanRead is set as the opposite of CanWrite, so the two flags never agree.
        /// </summary>
        private Tar(TarOutputStream tarOutputStream)
        {
            tarArchive = TarArchive.CreateOutputTarArchive(tarOutputStream);

            this.CanWrite = true;
            this.CanRead = !this.CanWrite;
        }

        private Tar(TarInputStream tarInputStream)
        {
            tarArchive = TarArchive.CreateInputTarArchive(tarInputStream);

            this.CanWrite = false;
            this.CanRead = !this.CanWrite;
        }

        public bool CanRead { get; private set; }

        public bool CanWrite { get; private set; }

        public void Dispose()
        {
            this.Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from running a second time.

            GC.SuppressFinalize(this);
        }

        internal static Tar Create(string fileName, Compression compression)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            // File.Create truncates an existing file. With Gzip, the tar data passes through a
            // gzip stream before it reaches the file.
            Stream fileStream = File.Create(fileName);

            TarOutputStream tarOutputStream;
            if (compression == Compression.Gzip)
            {
                tarOutputStream = new TarOutputStream(new GZipOutputStream(fileStream));
            }
            else
            {
                tarOutputStream = new TarOutputStream(fileStream);
            }

            return new Tar(tarOutputStream);
        }

        internal static Tar Create(string fileName)
        {
            return Create(fileName, Compression.None);
        }

        internal static Tar Open(string fileName, Compression compression)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            // FileMode.Open throws when the file does not exist. The compression passed here must
            // match how the file was written, because gzip data is not detected on its own.
            Stream fileStream = File.Open(fileName, FileMode.Open);

            TarInputStream tarInputStream;
            if (compression == Compression.Gzip)
            {
                tarInputStream = new TarInputStream(new GZipInputStream(fileStream));
            }
            else
            {
                tarInputStream = new TarInputStream(fileStream);
            }

            return new Tar(tarInputStream);
        }

        /// <summary>
        /// Repeats the null check, which Open(fileName, compression) also performs.
        /// </summary>
        internal static Tar Open(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            return Open(fileName, Compression.None);
        }

        internal long WriteFile(string sourcePath, string destinationPath)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("Tar");
            }

            // Tar entry names use "/", so Windows-style destination paths are converted. For
            // example, "lib\x\a.dll" becomes "lib/x/a.dll".
            var tarFileName = destinationPath.Replace('\\', '/');
            var tarEntry = TarEntry.CreateEntryFromFile(sourcePath);
            tarEntry.Name = tarFileName;
            tarArchive.WriteEntry(tarEntry, true);
            // The entry size is the uncompressed size of the source file taken when the entry was
            // created. WriteToFile sums it into OriginalSize.
            return tarEntry.Size;
        }

        internal void ExtractContents(string destinationDirectory)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("Tar");
            }

            tarArchive.ExtractContents(destinationDirectory);
        }

        /// <summary>
        /// Closing the archive ends the tar or gzip output. WriteToFile disposes each Tar before
        /// the file it wrote is added elsewhere or moved.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    tarArchive.Close();
                }
            }
            
            // Set even when already set, so later WriteFile and ExtractContents calls throw
            // ObjectDisposedException.
            this.disposed = true;
        }
    }
}
