/*
 * Turns a product manifest XML, read from a path or from a memory stream, into a product name and
 * version plus a flat list of package contexts, with one context for each context element under
 * each medium element. The two GetMediaInformation factories parse the robotware_product root and
 * then pass every medium node to UpdateMediaContext. That method fills in each context's feature
 * id, file name, checksum and platforms, using ExtractPackageContext to read the platforms.
 * GetPackages then filters the collected contexts by platform.
 */
namespace OptionManager
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Xml.XPath;

  public class MediaInformation
  {
    /// <summary>
    /// Built from the root node's name and version, and the same version is also written into every
    /// package file name.
    /// </summary>
    private ProductId productId;

    private List<MediaInformationContext> mediaContextInfo = new List<MediaInformationContext>();

    /// <summary>
    /// Private, so instances come only from the factories, which set productId and fill the context
    /// list.
    /// </summary>
    private MediaInformation()
    {
    }

    public IEnumerable<MediaInformationContext> MediaContextInfo
    {
      get
      {
        return this.mediaContextInfo;
      }
    }

    internal ProductId ProductInfo
    {
      get
      {
        return this.productId;
      }
    }

    /// <summary>
    /// Any exception from reading, parsing or platform checks, including an OptionManagerException
    /// thrown by ExtractPackageContext, is rewrapped with the manifest error prefix, so callers see
    /// one exception type.
    /// </summary>
    public static MediaInformation GetMediaInformation(string prodManifestFilePath)
    {
      try
      {
        IXPathNavigable productManifest = Utility.ReadXmlFile(prodManifestFilePath);
        MediaInformation mediaInformation = new MediaInformation();
        var productInformation = ProductInformation.ParseProductInformation(productManifest.CreateNavigator().SelectSingleNode("/robotware_product"));
        mediaInformation.productId = new ProductId(productInformation.Name, productInformation.Version);
        var mediaInfo = productManifest.CreateNavigator().Select("//medium");
        UpdateMediaContext(mediaInformation, mediaInfo, productInformation.Version);

        return mediaInformation;
      }
      catch (Exception ex)
      {
        throw new OptionManagerException(CommonResources.ErrorWhileReadingManifest + ex.Message);
      }
    }

    /// <summary>
    /// Follows the same steps as the path overload, but reads the manifest from an in-memory
    /// stream.
    /// </summary>
    public static MediaInformation GetMediaInformation(MemoryStream prodManifestFile)
    {
      try
      {
        IXPathNavigable productManifest = Utility.ReadXmlFile(prodManifestFile);
        MediaInformation mediaInformation = new MediaInformation();
        var productInformation = ProductInformation.ParseProductInformation(productManifest.CreateNavigator().SelectSingleNode("/robotware_product"));
        mediaInformation.productId = new ProductId(productInformation.Name, productInformation.Version);
        var mediaInfo = productManifest.CreateNavigator().Select("//medium");
        UpdateMediaContext(mediaInformation, mediaInfo, productInformation.Version);
        return mediaInformation;
      }
      catch (Exception ex)
      {
        throw new OptionManagerException(CommonResources.ErrorWhileReadingManifest + ex.Message);
      }
    }

    /// <summary>
    /// For PCSDK, every context's package name is returned. For any other platform, a context is
    /// kept if it lists that platform or lists PCSDK, so contexts with no type attribute go to
    /// every platform. For example, a context typed only as Runtime is returned for Runtime and for
    /// PCSDK, but not for Onsite. Duplicate names are removed.
    /// </summary>
    public IEnumerable<string> GetPackages(Platform platform)
    {
      var retVal = new List<string>();

      if (platform == Platform.PCSDK)
      {
        foreach (var mediaContext in this.mediaContextInfo)
        {
          retVal.Add(mediaContext.RobotPackageName);
        }
      }
      else
      {
        foreach (var mediaContext in this.mediaContextInfo)
        {
          if (!mediaContext.PlatformTypes.Contains(platform))
          {
            if (!mediaContext.PlatformTypes.Contains(Platform.PCSDK))
            {
              continue;
            }
          }

          retVal.Add(mediaContext.RobotPackageName);
        }
      }

      return retVal.Distinct().ToList();
    }

    private static void UpdateMediaContext(MediaInformation mediaInformation, XPathNodeIterator mediaInfo, string version)
    {
      foreach (XPathNavigator navMedia in mediaInfo)
      {
        // Read once per medium and copied into every context under it; GetAttribute gives an empty
        // string when the attribute is absent.
        string featureId = navMedia.GetAttribute("featureId", string.Empty);
        XPathNodeIterator xpathContexts = navMedia.Select("context");
        foreach (XPathNavigator navContext in xpathContexts)
        {
          MediaInformationContext context = new MediaInformationContext();
          context.FeatureId = featureId;

          string pkgContext = navContext.GetAttribute("type", string.Empty);
          // Every occurrence of the version placeholder in the file name is replaced with the
          // product version.
          context.RobotPackageName = navContext.GetAttribute("file", string.Empty).Replace(MediaInformationConstants.VersionStr, version);
          context.PackageDigest = navContext.GetAttribute("checksum", string.Empty);
          // A missing or empty type attribute marks the context as PCSDK only.
          if (!string.IsNullOrEmpty(pkgContext))
          {
            // When the separator is present, the text is split and each piece is parsed on its
            // own, so two valid pieces add two platform entries.
            if (pkgContext.Contains(MediaInformationConstants.ContextSeperator))
            {
              string[] pkgTypes = pkgContext.Split(new char[] { MediaInformationConstants.ContextSplitter });
              foreach (string pkgType in pkgTypes)
              {
                ExtractPackageContext(context, pkgType);
              }
            }
            else
            {
              ExtractPackageContext(context, pkgContext);
            }
          }
          else
          {
            context.PlatformTypes.Add(Platform.PCSDK);
          }

          mediaInformation.mediaContextInfo.Add(context);
        }
      }
    }

    /// <summary>
    /// The body runs once. The piece is lowercased and compared with the Runtime, Onsite and
    /// Onsitepreview constants, with no trimming. A match adds that platform and breaks out of the
    /// loop; anything else throws, and the message includes the original piece.
    /// </summary>
    private static void ExtractPackageContext(MediaInformationContext mediaContext, string context)
    {
      do
      {
        string contextLower = context.ToLower();
        bool addPackage = false;
        if ((contextLower.ToLower(CultureInfo.InvariantCulture) == MediaInformationConstants.Runtime))
        {
          mediaContext.PlatformTypes.Add(Platform.Runtime);
          addPackage = true;
        }
        else
        {
          if (contextLower.ToLower(CultureInfo.InvariantCulture) == MediaInformationConstants.Onsite)
          {
            mediaContext.PlatformTypes.Add(Platform.Onsite);
            addPackage = true;
          }
          else if (contextLower.ToLower(CultureInfo.InvariantCulture) == MediaInformationConstants.Onsitepreview)
          {
            mediaContext.PlatformTypes.Add(Platform.OnsitePreview);
            addPackage = true;
          }
        }

        if (addPackage)
        {
          break;
        }

        throw new OptionManagerException(CommonResources.ErrorInvalidPlatformInManifest + context);
      }
      while (false);
    }
  }
}
