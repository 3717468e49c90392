/*
 * Defines the XML object model for two kinds of document and the code that reads and writes them.
 * The first is a product manifest rooted at ProductManifest, holding product details, a category
 * and group tree of feature references, features, dependency and conflict rules, and package
 * lists. The second is an RPK manifest rooted at rpk_manifest, or at rpk_spec when written as a
 * specification. Values that are not plain strings, such as enums, Version, DateTime and platform
 * flags, live in [XmlIgnore] properties and reach the XML through string twin properties that
 * convert both ways and fall back to defaults on unparsable input. Saving a product manifest with
 * certificates stamps package digests, checks every feature identity against the licensing
 * certificate's namespaces, writes the XML, and then signs it through a temporary file that
 * replaces the original.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ICSharpCode.SharpZipLib.GZip;
using SoldeVex;

namespace DRAVEVIO.Robotics.Packaging
{
	/// <summary>
	/// Raised when a certificate cannot be used to sign a product manifest; Save throws it when the
	/// licensing certificate carries no option namespace or does not cover a feature identity.
	/// </summary>
	public class InvalidSigningCertificateException : Exception
	{
		/// <summary>
		/// The certificate that was rejected; null when the parameterless or two-argument
		/// constructor is used.
		/// </summary>
		public X509Certificate2 Certificate { get; private set; }

		public InvalidSigningCertificateException()
		{

		}

		/// <summary>
		/// Chains to the three-argument constructor with no certificate.
		/// </summary>
		public InvalidSigningCertificateException(string message, Exception innerException)
			: this(message, innerException, null)
		{
		}

		public InvalidSigningCertificateException(string message, Exception innerException, X509Certificate2 certificate)
			: base(message, innerException)
		{
			Certificate = certificate;
		}
	}

	/// <summary>
	/// Product manifest
	/// </summary>
	[XmlRoot("ProductManifest", IsNullable = false)]
	public class ProductManifest
	{
		/// <summary>
		/// Version reported in the version attribute; it starts at 1.1 and is replaced only when a
		/// document declares exactly 2.0.
		/// </summary>
		private Version SupportedManifestVersion = new Version(1, 1);

		[XmlAttribute("version")]
		public string ProductManifestVersion
		{
			// ToString(2) writes major and minor only, so 1.1 is written as "1.1".
			get { return SupportedManifestVersion.ToString(2); }
			set
			{
				// new Version(string) needs two to four numeric parts, so a value such as "2" or
				// "abc" throws here and deserialization fails.
				Version incomingVersion = new Version(value);
				// Traced: "2.0" is stored and written back as "2.0". "1.0" is below 1.1, so
				// nothing changes and a re-save writes "1.1". "1.5" is above 1.1 and throws.
				// "2.0.0" differs from 2.0 in its build part, so it takes this branch and, being
				// above 1.1, throws.
				if (!incomingVersion.Equals(new Version(2, 0)))
				{
                    if (incomingVersion.CompareTo(SupportedManifestVersion) > 0)
                    {
                        throw new NotSupportedException("Version not supported.");
                    }
				}
				else
				{
					SupportedManifestVersion = incomingVersion;
				}
			}
		}

		private ProductManifestProduct _product;
		[XmlElement("Product")]
		public ProductManifestProduct Product
		{
			get { return _product; }
			set { _product = value; }
		}

		List<ProductManifestCategory> categories;
		[XmlArray("Categories")]
		[XmlArrayItem("Category")]
		public List<ProductManifestCategory> Categories
		{
			get
			{
				// Every list property of the product manifest classes is created on first read, so
				// callers and SetPackageDigests can iterate without a null check. If the setter
				// stores null, the next get replaces it with an empty list.
				if (categories == null)
				{
					categories = new List<ProductManifestCategory>();
				}

				return categories;
			}
			set
			{
				categories = value;
			}
		}

		List<ProductManifestFeature> features;
		[XmlArray("Features")]
		[XmlArrayItem("Feature")]
		public List<ProductManifestFeature> Features
		{
			get
			{
				if (features == null)
				{
					features = new List<ProductManifestFeature>();
				}
				return features;
			}
			set
			{
				features = value;
			}
		}

		/// <summary>
		/// Unlike the lists, Rules is not created on demand; it stays null until set or read from a
		/// Rules element.
		/// </summary>
		[XmlElement("Rules")]
		public ProductManifestRules Rules { get; set; }

		List<ProductManifestPackage> packages;
		/// <summary>
		/// Each package is written as a FeatureRef element inside Packages, with its package
		/// references as Package children.
		/// </summary>
		[XmlArray("Packages")]
		[XmlArrayItem("FeatureRef")]
		public List<ProductManifestPackage> Packages
		{
			get
			{
				if (packages == null)
				{
					packages = new List<ProductManifestPackage>();
				}

				return packages;
			}
			set
			{
				packages = value;
			}
		}

        /// <summary>
        /// Sets digest values for all packages, saves the package to the speecified path and signs it if required.
        /// </summary>
        /// <param name="path">The path to which to save.</param>
        /// <param name="rpkPaths">The collection of rpkpaths for which the digest is to be calculated</param>
        /// <param name="SecurityCertificates">Collection of certs X509Certificate2[] SecurityCertificates = new X509Certificate2[]{CodeSign, LicSign};</param>
        /// <param name="timestampServerUrl">The URL to get the timestamp from</param>
        public void Save(string path, IEnumerable<string> rpkPaths, List<X509Certificate2> SecurityCertificates, Uri timestampServerUrl)
        {
            string strLicCertNamespaces;
            string[] allowedNamespaces;

            // Digests go onto the package references first so the XML written below carries them.
            // They stay on this object even if a certificate check then throws.
            SetPackageDigests(rpkPaths);
            // Index 0 is taken as the code-signing certificate and index 1 as the licensing
            // certificate, so a non-null list needs at least two entries. When index 1 is null,
            // the namespace check is skipped but the signing step below still runs.
            if (SecurityCertificates != null && SecurityCertificates[1]!=null)
            {
                // The licensing certificate's option namespaces come back as one
                // semicolon-separated string, which the error message below also echoes with
                // commas.
                strLicCertNamespaces = DSVerifier.GetAllowedNamespacesFromCertificate(SecurityCertificates[1]);

                if (String.IsNullOrEmpty(strLicCertNamespaces))
                {
                    throw new InvalidSigningCertificateException("The supplied licensing certificate does not contain any option namespace and can't be used for signing", null, SecurityCertificates[1]);
                }
                allowedNamespaces = strLicCertNamespaces.Split(';');

                foreach (ProductManifestFeature feature in Features)
                {
                    // A feature passes when its identity starts with any allowed namespace. For
                    // allowed "a.b;c.d", identity "a.b.x" passes and "e.f" throws. The first
                    // failing feature stops the save before anything is written.
                    if (!allowedNamespaces.Any(ns => feature.Identity.StartsWith(ns)))
                    {
                        throw new InvalidSigningCertificateException(string.Format("The supplied licensing certificate does not allow the use of option with identity '{0}'.\r\n\r\nOption namespace(s) allowed by this certificate include: '{1}'",
                                                                    feature.Identity,
                                                                    strLicCertNamespaces.Replace(';', ','))
                                                                   , null, SecurityCertificates[1]);
                    }
                }
            }

            // save to the given path
            using (FileStream stream = File.Create(path))
            {
                // Serializes through Save(Stream), whose writer closes this file stream before the
                // signing step uses the path.
                Save(stream);
            }

            // should we sign the file?
            if (SecurityCertificates != null)
            {
                // SignXML is given the saved file and a separate output file in the temp
                // directory. The result is then copied over path and the temporary file is
                // removed, so path ends up holding the signed XML.
                string tmpPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

                DSCreator.SignXML(path, tmpPath,  SecurityCertificates[0], SecurityCertificates[1], timestampServerUrl, FileType.Plain);

                // Overwrite is true because path already exists from the unsigned write.
                File.Copy(tmpPath, path, true);
                File.Delete(tmpPath);
            }
        }

        /// <summary>
        /// Plain save without digests or signing. It resolves to the two-argument overload with a
        /// null path list, which SetPackageDigests treats as nothing to do.
        /// </summary>
        public void Save(string path)
        {
            Save(path, null);
        }

        /// <summary>
        /// Stamps each package reference with the digest of the package archive whose file name
        /// is the reference's id.
        /// </summary>
        private void SetPackageDigests(IEnumerable<string> rpkPaths)
        {
            // With no archives, existing digests stay as they are.
            if (rpkPaths == null)
                return;

            foreach (string rpkPath in rpkPaths)
            {
                // The digest is computed once per archive, before matching, even when no reference
                // matches its file name.
                string digest = DSUtility.GetRPKDigest(rpkPath);

                foreach (ProductManifestPackage package in Packages)
                {
                    foreach (ProductManifestPackageReference reference in package.PackageReferencies)
                    {
                        // Only the file name is compared, ignoring case: "C:\out\Base.rpk" matches
                        // a reference with id "base.rpk" in any package. If two paths share a file
                        // name, the later one's digest wins. References that match no path keep
                        // their old digest.
                        if (string.Equals(reference.Id, Path.GetFileName(rpkPath), StringComparison.OrdinalIgnoreCase))
                            reference.Digest = digest;
                    }
                }
            }
        }

        public void Save(string path, IEnumerable<string> rpkPaths)
        {
            // Works like the signing overload but skips the certificate checks and signing.
            SetPackageDigests(rpkPaths);
            // save to the given path
            using (FileStream stream = File.Create(path))
            {
                Save(stream);
            }
        }

		/// <summary>
		/// Saves the specified output stream.
		/// </summary>
		/// <param name="stream">The stream to which to save.</param>
		public void Save(Stream stream)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(ProductManifest));
			XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
			// Mapping an empty prefix to an empty namespace stops XmlSerializer from writing the
			// xsi and xsd namespace declarations on the root.
			namespaces.Add(string.Empty, string.Empty);
			// Disposing the StreamWriter also closes the stream passed in, so the caller cannot
			// write to it after this call.
			using (TextWriter output = new StreamWriter(stream))
			{
                serializer.Serialize(output, this, namespaces);
            }
		}

		/// <summary>
		/// Reads the product manifest file.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns>the product manifest</returns>
		public static ProductManifest ReadFrom(string path)
		{
			// The file stream is disposed after deserialization whether it succeeds or throws;
			// exceptions reach the caller.
			using (FileStream stream = File.OpenRead(path))
			{
                try
                {
                    return ReadFrom(stream);
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
		}

		/// <summary>
		/// Reads the product manifest file.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <returns>the product manifest</returns>
		public static ProductManifest ReadFrom(Stream stream)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(ProductManifest));
			// The reader is not disposed here, so the stream stays open and closing it is left to
			// the caller.
			TextReader input = new StreamReader(stream);
            try
            {
                // XmlSerializer throws InvalidOperationException when the XML is malformed or the
                // root is not ProductManifest. A version attribute the setter rejects surfaces the
                // same way, as the inner exception.
                return (ProductManifest)serializer.Deserialize(input);
            }
            catch (Exception e)
            {
                throw e;
            }
		}
	}

	/// <summary>
	/// Product manifest product category.
	/// </summary>
	public class ProductManifestCategory
	{
		public ProductManifestCategory()
		{
		}

		public ProductManifestCategory(string displayName, ProductManifestCategoryType type)
		{
			DisplayName = displayName;
			Type = type;
		}

		[XmlAttribute("displayName")]
		public string DisplayName { get; set; }

		[XmlAttribute("type")]
		public string TypeAsString
		{
			// Written as the lower-cased enum name. Reading is case-insensitive, so "System" and
			// "system" both parse.
			get { return Type.ToString().ToLower(); }
			set
			{
				try
				{
					// Enum.Parse also accepts numeric strings, even ones that match no named
					// value.
					Type = (ProductManifestCategoryType)Enum.Parse(typeof(ProductManifestCategoryType), value, true);
				}
				catch (Exception)
				{
					// An unknown, empty or null value falls back to System instead of failing the
					// whole read.
					Type = ProductManifestCategoryType.System;
				}
			}
		}
		[XmlIgnore]
		public ProductManifestCategoryType Type { get; set; }

		List<ProductManifestGroup> groups;
		[XmlArray("Groups")]
		[XmlArrayItem("Group")]
		public List<ProductManifestGroup> Groups
		{
			get
			{
				if (groups == null)
				{
					groups = new List<ProductManifestGroup>();
				}
				return groups;
			}
			set
			{
				groups = value;
			}
		}
	}

	/// <summary>
	/// Product manifest conflict.
	/// </summary>
	public class ProductManifestConflict
	{
		List<ProductManifestFeatureReference> featureReferencies;
		/// <summary>
		/// Each FeatureRef child sits directly under the Conflict element, with no wrapper.
		/// </summary>
		[XmlElement("FeatureRef")]
		public List<ProductManifestFeatureReference> FeaturesReferencies
		{
			get
			{
				if (featureReferencies == null)
				{
					featureReferencies = new List<ProductManifestFeatureReference>();
				}
				return featureReferencies;
			}
			set
			{
				featureReferencies = value;
			}
		}
	}

	/// <summary>
	/// Product manifest dependency.
	/// </summary>
	public class ProductManifestDependency
	{
		public ProductManifestDependency()
		{
		}

		public ProductManifestDependency(string id)
		{
			this.Id = id;
		}

		[XmlAttribute("id")]
		public string Id { get; set; }

		List<ProductManifestFeatureReference> anyFeatureReferencies;
		/// <summary>
		/// These feature references are written inside an Or wrapper element.
		/// </summary>
		[XmlArray("Or")]
		[XmlArrayItem("FeatureRef")]
		public List<ProductManifestFeatureReference> AnyFeaturesReferencies
		{
			get
			{
				if (anyFeatureReferencies == null)
				{
					anyFeatureReferencies = new List<ProductManifestFeatureReference>();
				}
				return anyFeatureReferencies;
			}
			set
			{
				anyFeatureReferencies = value;
			}
		}

		List<ProductManifestFeatureReference> allFeatureReferencies;
		/// <summary>
		/// These feature references are written directly under the dependency element, beside the
		/// Or wrapper.
		/// </summary>
		[XmlElement("FeatureRef")]
		public List<ProductManifestFeatureReference> AllFeaturesReferencies
		{
			get
			{
				if (allFeatureReferencies == null)
				{
					allFeatureReferencies = new List<ProductManifestFeatureReference>();
				}

				return allFeatureReferencies;
			}
			set
			{
				allFeatureReferencies = value;
			}
		}
	}

	/// <summary>
	/// Product manifest feature.
	/// </summary>
	public class ProductManifestFeature
	{
		/// <summary>
		/// XmlSerializer builds instances with this constructor, so a missing requiresLicense
		/// attribute reads as true and a missing type reads as System.
		/// </summary>
		public ProductManifestFeature()
		{
			RequiresLicense = true;
			Type = ProductManifestFeatureType.System;
		}

		[XmlAttribute("id")]
		public string Identity { get; set; }

		[XmlAttribute("displayName")]
		public string DisplayName { get; set; }

		/// <summary>
		/// There is no ShouldSerialize method for this property, so the attribute is always
		/// written.
		/// </summary>
		[XmlAttribute("requiresLicense")]
		public bool RequiresLicense { get; set; }

		[XmlAttribute("isInternal")]
		public bool IsInternal { get; set; }

		/// <summary>
		/// XmlSerializer calls ShouldSerialize&lt;Property&gt; methods by name. This method and the
		/// two below write their flag only when it is true, so an absent attribute reads back as
		/// false.
		/// </summary>
		public bool ShouldSerializeIsInternal()
		{
			return IsInternal;
		}

		[XmlAttribute("isDefaultSelected")]
		public bool IsDefaultSelected { get; set; }

		public bool ShouldSerializeIsDefaultSelected()
		{
			return IsDefaultSelected;
		}

		[XmlAttribute("isSelectionLocked")]
		public bool IsSelectionLocked { get; set; }

		public bool ShouldSerializeIsSelectionLocked()
		{
			return IsSelectionLocked;
		}

		[XmlAttribute("type")]
		public string TypeAsString
		{
			// Same conversion as category types: lower-cased name on write, case-insensitive parse
			// on read, System on failure.
			get { return Type.ToString().ToLower(); }
			set
			{
				try
				{
					Type = (ProductManifestFeatureType)Enum.Parse(typeof(ProductManifestFeatureType), value, true);
				}
				catch (Exception)
				{
					Type = ProductManifestFeatureType.System;
				}
			}
		}
		[XmlIgnore]
		public ProductManifestFeatureType Type { get; set; }

		List<ProductManifestFeatureKeyValue> featureData;
		[XmlArray("FeatureData")]
		[XmlArrayItem("KeyValue")]
		public List<ProductManifestFeatureKeyValue> FeatureData
		{
			get
			{
				if (featureData == null)
				{
					featureData = new List<ProductManifestFeatureKeyValue>();
				}
				return featureData;
			}
			set
			{
				featureData = value;
			}
		}
		/// <summary>
		/// Omits the FeatureData element when it is empty. Reading FeatureData here creates the
		/// list if it was null.
		/// </summary>
		public bool ShouldSerializeFeatureData()
		{
			if (FeatureData.Count == 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Min instance count
		/// </summary>
		[XmlAttribute("minInstances")]
		public string MinInstances { get; set; }

		/// <summary>
		/// Max instance count
		/// </summary>
		[XmlAttribute("maxInstances")]
		public string MaxInstances { get; set; }
	}

	/// <summary>
	/// Product manifest feature key value.
	/// </summary>
	public class ProductManifestFeatureKeyValue
	{
		public ProductManifestFeatureKeyValue()
		{
		}
		public ProductManifestFeatureKeyValue(string id, string key)
		{
			Id = id;
			Key = key;
		}

		[XmlAttribute("id")]
		public string Id { get; set; }

		[XmlAttribute("key")]
		public string Key { get; set; }
	}

	/// <summary>
	/// Product manifest feature reference.
	/// </summary>
	public class ProductManifestFeatureReference
	{
		public ProductManifestFeatureReference()
		{
		}

		public ProductManifestFeatureReference(string id)
		{
			this.Identity = id;
		}

		[XmlAttribute("id")]
		public string Identity { get; set; }
	}

	/// <summary>
	/// Product manifest feature reference with sub-groups.
	/// </summary>
	public class ProductManifestFeatureReferenceWithSubGroup : ProductManifestFeatureReference
	{
		/// <summary>
		/// A parameterless constructor is required for XmlSerializer to build nested FeatureRef
		/// elements.
		/// </summary>
		public ProductManifestFeatureReferenceWithSubGroup()
		{
		}

		public ProductManifestFeatureReferenceWithSubGroup(string id)
			: base(id)
		{
		}

		/// <summary>
		/// Groups and Features make this a recursive tree: a feature reference can hold groups and
		/// nested feature references of the same type.
		/// </summary>
		List<ProductManifestGroup> groups;
		[XmlArray("Groups")]
		[XmlArrayItem("Group")]
		public List<ProductManifestGroup> Groups
		{
			get
			{
				if (groups == null)
				{
					groups = new List<ProductManifestGroup>();
				}
				return groups;
			}
			set
			{
				groups = value;
			}
		}
		/// <summary>
		/// The Groups wrapper is written only when at least one group exists; the call also creates
		/// the group list if it was null.
		/// </summary>
		public bool ShouldSerializeGroups()
		{
			return Groups.Count > 0 && Features.Count >= 0;
		}

		List<ProductManifestFeatureReferenceWithSubGroup> features;
		/// <summary>
		/// Child feature references are bare FeatureRef elements with no wrapper.
		/// </summary>
		[XmlElement("FeatureRef")]
		public List<ProductManifestFeatureReferenceWithSubGroup> Features
		{
			get
			{
				if (features == null)
				{
					features = new List<ProductManifestFeatureReferenceWithSubGroup>();
				}
				return features;
			}
			set
			{
				features = value;
			}
		}
		/// <summary>
		/// FeatureRef children are written only when at least one exists.
		/// </summary>
		public bool ShouldSerializeFeatures()
		{
			return Features.Count > 0 && Groups.Count >= 0;
		}
	}

	/// <summary>
	/// Product manifest group.
	/// </summary>
	public class ProductManifestGroup
	{
		public ProductManifestGroup()
		{
		}

		public ProductManifestGroup(string displayName)
		{
			DisplayName = displayName;
		}

		[XmlAttribute("displayName")]
		public string DisplayName { get; set; }

		/// <summary>
		/// A group holds nested groups in a Groups wrapper and feature references as bare
		/// FeatureRef elements. Each reference can carry its own groups, so the category tree can
		/// nest to any depth.
		/// </summary>
		List<ProductManifestGroup> groups;
		[XmlArray("Groups")]
		[XmlArrayItem("Group")]
		public List<ProductManifestGroup> Groups
		{
			get
			{
				if (groups == null)
				{
					groups = new List<ProductManifestGroup>();
				}
				return groups;
			}
			set
			{
				groups = value;
			}
		}
		/// <summary>
		/// The Groups wrapper is written only when it is non-empty, the same rule used by feature
		/// references.
		/// </summary>
		public bool ShouldSerializeGroups()
		{
			return Groups.Count > 0 && Features.Count >= 0;
		}

		List<ProductManifestFeatureReferenceWithSubGroup> features;
		[XmlElement("FeatureRef")]
		public List<ProductManifestFeatureReferenceWithSubGroup> Features
		{
			get
			{
				if (features == null)
				{
					features = new List<ProductManifestFeatureReferenceWithSubGroup>();
				}
				return features;
			}
			set
			{
				features = value;
			}
		}

		/// <summary>
		/// FeatureRef elements are written only when the list is non-empty.
		/// </summary>
		public bool ShouldSerializeFeatures()
		{
			return Features.Count > 0 && Groups.Count >= 0;
		}
	}

	/// <summary>
	/// Product manifest package.
	/// </summary>
	public class ProductManifestPackage
	{
		public ProductManifestPackage()
		{
		}

		public ProductManifestPackage(string id)
		{
			Id = id;
		}

		[XmlAttribute("id")]
		public string Id { get; set; }

		List<ProductManifestPackageReference> packageReferencies;
		/// <summary>
		/// Package references are bare Package elements directly under the package's FeatureRef
		/// element.
		/// </summary>
		[XmlElement("Package")]
		public List<ProductManifestPackageReference> PackageReferencies
		{
			get
			{
				if (packageReferencies == null)
				{
					packageReferencies = new List<ProductManifestPackageReference>();
				}

				return packageReferencies;
			}
			set
			{
				packageReferencies = value;
			}
		}
	}

	/// <summary>
	/// Product manifest package reference.
	/// </summary>
	public class ProductManifestPackageReference
	{
		/// <summary>
		/// Platform starts as All, so a Package element with no platform attribute reads as all
		/// platforms.
		/// </summary>
		public ProductManifestPackageReference()
		{
			Platform = ProductManifestPlatforms.All;
		}

		/// <summary>
		/// Runs the parameterless constructor first, so Platform is All either way.
		/// </summary>
		public ProductManifestPackageReference(string id)
			: this()
		{
			this.Id = id;
			this.Platform = ProductManifestPlatforms.All;
		}

		[XmlAttribute("id")]
		public string Id { get; set; }

		/// <summary>
		/// Omits the id attribute when it is null or empty.
		/// </summary>
		public bool ShouldSerializeId()
		{
			return !string.IsNullOrEmpty(Id);
		}

		[XmlAttribute("platform")]
		public string PackagePlatformAsString
		{
			get
			{
				// All is written as the fixed list "vc;rc;rcsim" rather than through ToString.
				if (Platform == ProductManifestPlatforms.All)
				{
					return "vc;rc;rcsim";
				}
				else
				{
					// Other values go through the enum's text: a combined value whose ToString
					// gives "A, B" is written as "a;b".
					return Platform.ToString().Replace(',', ';').Replace(" ", "").ToLower();
				}
			}
			set
			{
				// A missing or empty attribute means all platforms.
				if (string.IsNullOrEmpty(value))
				{
					Platform = ProductManifestPlatforms.All;

					return;
				}

				// Starts from no platforms and ORs in each semicolon-separated token, parsed
				// case-insensitively; empty tokens are dropped and unknown ones skipped. For
				// "x;;y", with x a known name and y unknown, only x is set. A string of only
				// unknown tokens leaves Platform at 0.
				Platform = 0;

				foreach (string item in value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				{
					try
					{
						Platform |= (ProductManifestPlatforms)Enum.Parse(typeof(ProductManifestPlatforms), item, true);
					}
					catch
					{
					}
				}
			}
		}
		[XmlIgnore]
		public ProductManifestPlatforms Platform { get; set; }

		/// <summary>
		/// Filled by SetPackageDigests from the archive whose file name equals Id.
		/// </summary>
		[XmlAttribute("digest")]
		public string Digest { get; set; }
	}

	/// <summary>
	/// Product manifest product.
	/// </summary>
	public class ProductManifestProduct
	{
		public ProductManifestProduct()
		{
		}

		[XmlAttribute("id")]
		public string Identity { get; set; }

		[XmlAttribute("name")]
		public string Name { get; set; }

		/// <summary>
		/// Kept in step with VersionFormatted; only the formatted string is written to XML.
		/// </summary>
		private Version _version;
		[XmlIgnore]
		public Version Version
		{
			get { return _version; }
			set
			{
				// A null value is ignored, leaving both fields as they were.
				if (value != null)
				{
					_version = value;
					// Setting VersionFormatted runs its setter, which re-parses the text and may
					// replace _version with the parsed result.
					VersionFormatted = VersionExtensions.FormatVersionString(_version);
				}
			}
		}

		private string _versionFormatted;
		[XmlAttribute("version")]
		public string VersionFormatted
		{
			get
			{
				return _versionFormatted;
			}
			set
			{
				// Can we can parse the snipped as a version?
				// Then this is a legacy version format
                Version version;
				// The text is always kept verbatim for writing back. It is first tried as a
				// System.Version with two to four numeric parts, such as "1.2.3", which also fills
				// _version. Next it is tried as a semantic version, where only the text is kept.
				// Anything else sets _version to 0.0 and keeps the text. "1.2.3-beta" is not a
				// System.Version, so it goes to the semantic check.
				if (Version.TryParse(value, out version))
				{
                    _version = version;
					_versionFormatted = value;
				}
				else
				{
					// Is it a semantic version?
					if (DRAVEVIO.Robotics.RIM.SemanticVersion.TryParse(value, out var semanticVersion))
					{
						_versionFormatted = value;
						Version = null;
					}
					else
					{
						// None, set default
						_version = new Version();
						_versionFormatted = value;
					}
				}
			}
		}
		/// <summary>
		/// The version attribute is omitted when the text is null or empty.
		/// </summary>
		public bool ShouldSerializeVersionFormatted()
		{
			return !string.IsNullOrEmpty(VersionFormatted);
		}

		[XmlAttribute("versionName")]
		public string VersionName { get; set; }

		public bool ShouldSerializeVersionName()
		{
			return !string.IsNullOrEmpty(VersionName);
		}

		/// <summary>
		/// Only the date part is written; any time of day is dropped on save.
		/// </summary>
		[XmlIgnore]
		public DateTime CreationDate { get; set; }

		[XmlAttribute("creationDate")]
		public string CreationDateFormatted
		{
			get
			{
				return CreationDate.ToString("yyyy-MM-dd");
			}
			set
			{
                DateTime creationdate;
                // DateTime.TryParse follows the current culture.
                if (DateTime.TryParse(value, out creationdate))
				{
                    CreationDate = creationdate;
				}
				else
				{
					// An unparsable value becomes the current local time rather than failing the
					// read.
					CreationDate = System.DateTime.Now;
				}
			}
		}

		[XmlAttribute("publisher")]
		public string Publisher { get; set; }

		public bool ShouldSerializePublisher()
		{
			return !string.IsNullOrEmpty(Publisher);
		}

		[XmlAttribute("type")]
		public string TypeAsString
		{
			get
			{
				// Unlike the other type attributes, this one keeps the enum's own casing.
				return Type.ToString();
			}
			set
			{
				try
				{
					Type = (ProductManifestProductType)Enum.Parse(typeof(ProductManifestProductType), value, true);
				}
				catch (Exception)
				{
					// Unknown, empty or null values fall back to AddIn.
					Type = ProductManifestProductType.AddIn;
				}
			}
		}
		[XmlIgnore]
		public ProductManifestProductType Type { get; set; }

		[XmlAttribute("copyright")]
		public string Copyright { get; set; }

		public bool ShouldSerializeCopyright()
		{
			return !string.IsNullOrEmpty(Copyright);
		}

		[XmlAttribute("companyUrl")]
		public string CompanyUrl { get; set; }

		public bool ShouldSerializeCompanyUrl()
		{
			return !string.IsNullOrEmpty(CompanyUrl);
		}

        /// <summary>
        /// Starts empty, so the installPath attribute is omitted unless a value is set.
        /// </summary>
        private string installPath = string.Empty;
        [XmlAttribute("installPath")]
        public string InstallPath
        {
            get
            {
                return installPath;
            }
            set
            {
                this.installPath = value;
            }
        }
        public bool ShouldSerializeInstallPath()
        {
            return !string.IsNullOrEmpty(InstallPath);
        }

        [XmlElement("Description")]
		public string Description { get; set; }

		public bool ShouldSerializeDescription()
		{
			return !string.IsNullOrEmpty(Description);
		}

		List<ProductManifestProductDependency> productDependencies;
		/// <summary>
		/// Dependency elements sit directly under the Product element, one per entry.
		/// </summary>
		[XmlElement("Dependency")]
		public List<ProductManifestProductDependency> ProductDependecies
		{
			get
			{
				if (productDependencies == null)
				{
					productDependencies = new List<ProductManifestProductDependency>();
				}

				return productDependencies;
			}
			set
			{
				productDependencies = value;
			}
		}
	}

	public class ProductManifestProductDependency
	{
		public ProductManifestProductDependency()
		{
			// Used by deserialization: a missing platform attribute means all platforms.
			Platform = ProductManifestPlatforms.All;
		}

		public ProductManifestProductDependency(string pidentity, string pname, string pplatform, string ppublisher, string pminversion, string pmaxversion, string ptype)
		{
			this.Identity = pidentity;
			this.Name = pname;
			// Assigned through the string property, so pplatform is parsed with the same rules as
			// package references; null or empty gives All.
			this.PackagePlatformAsString = pplatform;
			this.Publisher = ppublisher;
			this.VersionMin = pminversion;
			this.VersionMax = pmaxversion;
			this.Type = ptype;
		}

		[XmlAttribute("id")]
		public string Identity { get; set; }

		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("publisher")]
		public string Publisher { get; set; }

		[XmlAttribute("versionMin")]
		public string VersionMin { get; set; }

		[XmlAttribute("versionMax")]
		public string VersionMax { get; set; }

		[XmlAttribute("platform")]
		public string PackagePlatformAsString
		{
			get
			{
				if (Platform == ProductManifestPlatforms.All)
				{
					return "vc;rc;rcsim";
				}
				else
				{
					return Platform.ToString().Replace(',', ';').Replace(" ", "").ToLower();
				}
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					Platform = ProductManifestPlatforms.All;

					return;
				}

				Platform = 0;

				foreach (string item in value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				{
					try
					{
						Platform |= (ProductManifestPlatforms)Enum.Parse(typeof(ProductManifestPlatforms), item, true);
					}
					catch
					{
					}
				}
			}
		}
		[XmlIgnore]
		public ProductManifestPlatforms Platform { get; set; }

        /// <summary>
        /// Kept as raw text, with no conversion or validation applied.
        /// </summary>
        [XmlAttribute("type")]
		public string Type { get; set; }
    }

	/// <summary>
	/// Product manifest rules.
	/// </summary>
	public class ProductManifestRules
	{
		public ProductManifestRules()
		{
		}

		List<ProductManifestDependency> dependencies;
		/// <summary>
		/// Each dependency is written as a FeatureRef element inside Dependencies, holding its own
		/// FeatureRef children and Or wrapper.
		/// </summary>
		[XmlArray("Dependencies")]
		[XmlArrayItem("FeatureRef")]
		public List<ProductManifestDependency> Dependencies
		{
			get
			{
				if (dependencies == null)
				{
					dependencies = new List<ProductManifestDependency>();
				}
				return dependencies;
			}
			set
			{
				dependencies = value;
			}
		}

		List<ProductManifestConflict> conflicts;
		[XmlArray("Conflicts")]
		[XmlArrayItem("Conflict")]
		public List<ProductManifestConflict> Conflicts
		{
			get
			{
				if (conflicts == null)
				{
					conflicts = new List<ProductManifestConflict>();
				}

				return conflicts;
			}
			set
			{
				conflicts = value;
			}
		}
	}

	/// <summary>
	/// An RPK manifest.
	/// </summary>
	[XmlRoot("rpk_manifest", IsNullable = false)]
	public class Manifest
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="Manifest"/> class.
		/// </summary>
		public Manifest()
			: this(new ManifestMetadata())
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Manifest"/> class.
		/// </summary>
		/// <param name="metadata">The metadata.</param>
		public Manifest(ManifestMetadata metadata)
		{
			// The parameterless constructor passes a fresh ManifestMetadata, so Metadata is set
			// unless a caller supplies null.
			Metadata = metadata;
		}

		/// <summary>
		/// The schema version this manifest conforms to.
		/// </summary>
		private Version SupportingManifestVersion = new Version(1, 0, 0);

		/// <summary>
		/// Gets the manifest version.
		/// </summary>
		/// <value>The manifest version.</value>
		[XmlAttribute("version")]
		public string ManifestVersion
		{
			// The stored version starts as 1.0.0, but ToString(2) writes "1.0".
			get { return SupportingManifestVersion.ToString(2); }
			set
			{
				// new Version(string) throws on text with fewer than two or more than four numeric
				// parts.
				Version incomingVersion = new Version(value);
				// Traced on a new instance: "1.0" equals 1.0 and replaces the stored value. "0.9"
				// and "1.0.0" are not above 1.0.0 and leave it unchanged. "1.1" is above it and
				// throws.
				if (!incomingVersion.Equals(new Version(1, 0)))
				{
					if (incomingVersion.CompareTo(SupportingManifestVersion) > 0)
					{
						throw new NotSupportedException("Version not supported.");
					}
				}
				else
				{
					SupportingManifestVersion = incomingVersion;
				}
			}
		}

        /// <summary>
        /// Gets or sets the metadata.
        /// </summary>
        /// <value>The metadata.</value>
        [XmlElement("metadata")]
		public ManifestMetadata Metadata
        {
			get { return metadata; }
			set { metadata = value; }
		}

		/// <summary>
		/// Gets or sets the payloads.
		/// </summary>
		/// <value>The payloads.</value>
		[XmlArray("res")]
		[XmlArrayItem("payload")]
		public List<ManifestPayload> Payloads
		{
			get { return payloads; }
			set { payloads = value; }
		}

		/// <summary>
		/// Adds the payload.
		/// </summary>
		/// <param name="payload">The payload.</param>
		public void AddPayload(ManifestPayload payload)
		{
			// Appends to the list created at construction, or to whichever list Payloads was last
			// set to.
			this.payloads.Add(payload);
		}

		#region Read/write from/to XML

		/// <summary>
		/// Saves as this instance to the specified path.
		/// </summary>
		/// <param name="path">The path.</param>
		public void Save(string path)
		{
			// The public overloads route to the private pair with isSpecification false;
			// SaveAsSpecification passes true.
			Save(path, false);
		}

		/// <summary>
		/// Saves as this instance to the specified stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		public void Save(Stream stream)
		{
			Save(stream, false);
		}

		/// <summary>
		/// Saves as specification to the specified path.
		/// </summary>
		/// <param name="path">The path.</param>
		public void SaveAsSpecification(string path)
		{
			Save(path, true);
		}

		/// <summary>
		/// Saves specification as.
		/// </summary>
		/// <param name="stream">The stream.</param>
		public void SaveAsSpecification(Stream stream)
		{
			Save(stream, true);
		}

		/// <summary>
		/// Saves the specified path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="isSpecification">if set to <c>true</c> [is specification].</param>
		private void Save(string path, bool isSpecification)
		{
			using (FileStream stream = File.Create(path))
			{
				Save(stream, isSpecification);
			}
		}

		/// <summary>
		/// Saves the specified stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="isSpecification">if set to <c>true</c> [is specification].</param>
		private void Save(Stream stream, bool isSpecification)
		{
			XmlSerializer serializer;

			// Specification mode keeps the same type but renames the root element from
			// rpk_manifest to rpk_spec through an attribute override.
			if (isSpecification)
			{
				XmlAttributes attributes = new XmlAttributes();
				XmlRootAttribute newRoot = new XmlRootAttribute("rpk_spec");
				attributes.XmlRoot = newRoot;

				XmlAttributeOverrides overrides = new XmlAttributeOverrides();
				overrides.Add(typeof(Manifest), attributes);

				serializer = new XmlSerializer(typeof(Manifest), overrides);
			}
			else
			{
				serializer = new XmlSerializer(typeof(Manifest));
			}

			foreach (ManifestPayload payload in Payloads)
			{
				// Every payload is marked with the mode before serializing, and the flag is not
				// reset after the write.
				payload.IsSpecification = isSpecification;
			}

			XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
			// The empty namespace mapping drops the xsi and xsd declarations, as in
			// ProductManifest.Save.
			namespaces.Add(string.Empty, string.Empty);

			// Disposing the writer also closes the caller's stream.
			using (TextWriter output = new StreamWriter(stream))
			{
                serializer.Serialize(output, this, namespaces);
            }
		}

		/// <summary>
		/// Reads from (deserializes) the specified path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns> the manifest </returns>
		public static Manifest ReadFrom(string path)
		{
			// Plain reads expect the rpk_manifest root; ReadSpecificationFrom expects rpk_spec.
			return ReadFrom(path, false);
		}

		/// <summary>
		/// Reads from (deserializes) the specified stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <returns>the manifest</returns>
		public static Manifest ReadFrom(Stream stream)
		{
			return ReadFrom(stream, false);
		}

		/// <summary>
		/// Reads the specification from the specified path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns>the manifest</returns>
		public static Manifest ReadSpecificationFrom(string path)
		{
			return ReadFrom(path, true);
		}

		/// <summary>
		/// Reads from (deserializes) the specified stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <returns>the manifest</returns>
		public static Manifest ReadSpecificationFrom(Stream stream)
		{
			return ReadFrom(stream, true);
		}

		/// <summary>
		/// Reads from the specified path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="isSpecification">if set to <c>true</c> [is specification].</param>
		/// <returns>The manifest.</returns>
		private static Manifest ReadFrom(string path, bool isSpecification)
		{
			using (FileStream stream = File.OpenRead(path))
			{
				return ReadFrom(stream, isSpecification);
			}
		}

		/// <summary>
		/// Reads the manifest.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="isSpecification">if set to <c>true</c> [is specification].</param>
		/// <returns>the manifest</returns>
		private static Manifest ReadFrom(Stream stream, bool isSpecification)
		{
			XmlSerializer serializer;

			// The root override must match the document. Reading an rpk_spec file in manifest
			// mode, or the reverse, makes Deserialize throw InvalidOperationException.
			if (isSpecification)
			{
				XmlAttributes attributes = new XmlAttributes();
				XmlRootAttribute newRoot = new XmlRootAttribute("rpk_spec");
				attributes.XmlRoot = newRoot;

				XmlAttributeOverrides overrides = new XmlAttributeOverrides();
				overrides.Add(typeof(Manifest), attributes);

				serializer = new XmlSerializer(typeof(Manifest), overrides);
			}
			else
			{
				serializer = new XmlSerializer(typeof(Manifest));
			}
			
			// The reader is not disposed, so the stream is closed only by the caller or by the
			// path overload's using block.
			TextReader input = new StreamReader(stream);
			return (Manifest)serializer.Deserialize(input);
		}
		#endregion
		#region Members

		/// <summary>
		/// The metadata.
		/// </summary>
		private ManifestMetadata metadata;

		/// <summary>
		/// The payloads.
		/// </summary>
		private List<ManifestPayload> payloads = new List<ManifestPayload>();

		#endregion
	}

	/// <summary>
	/// A payload file.
	/// </summary>
	public class ManifestPayloadFile
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ManifestPayloadFile"/> class.
		/// </summary>
		public ManifestPayloadFile()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ManifestPayloadFile"/> class.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="destination">The destination.</param>
		public ManifestPayloadFile(string source, string destination)
		{
			this.Source = source;
			this.Destination = destination;
		}

		/// <summary>
		/// Gets or sets the destination directory, relative to the installation directory.
		/// </summary>
		/// <value>The destination.</value>
		[XmlAttribute("dest")]
		public string Destination { get; set; }

		/// <summary>
		/// Gets or sets the relative source path.
		/// </summary>
		/// <value>The source.</value>
		[XmlAttribute("src")]
		public string Source { get; set; }
	}


}
