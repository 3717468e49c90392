namespace OptionManager
{

    using System;

    using System.Collections;

    using System.Collections.Generic;

    using System.Globalization;

    using System.IO;

    using System.Xml;

    using System.Xml.XPath;



    /// <summary>

    /// Features container class reflecting the <features/> element and its child elements.

    /// </summary>

    public class FeatureInformation

    {

        private string _id;

        private string _name;

        private bool _isRequiresLicensed;

        private bool _isInternal = false;

        private bool _isSelectionLocked = false;

        private ICollection<FeatureData> _idKeyData = new List<FeatureData>();

        private bool _isDefaultSelected = false;

        private int? _minimumUsage;

        private int? _maximumUsage;

        private FeatureType _classification;

        /// <summary>
        /// Private so instances come only from the manifest parsers below; limits start null so the
        /// classification step can tell "not given" from a given value.
        /// </summary>
        private FeatureInformation()

        {

            _minimumUsage = null;

            _maximumUsage = null;



        }



        /// <summary>

        /// Returns all features declared as part of productManifest.xml file

        /// </summary>

        public static IEnumerable<FeatureInformation> GetFeatureInformation(string productManifestFilePath)

        {

            var xmlNodeDoc = Utility.ReadXmlFile(productManifestFilePath);



            // Only feature elements directly under the root features element are read; the same
            // selection is repeated in the stream overload below.
            var xmlNodeList = xmlNodeDoc.CreateNavigator().Select("/productManifest/features/feature");



            List<FeatureInformation> features = new List<FeatureInformation>();

            foreach (XPathNavigator node in xmlNodeList)

                features.Add(CreateFeatureInformation(node));



            return features;

        }



        /// <summary>

        /// Returns all features declared as part of productManifest.xml file as provided in the input

        /// </summary>

        public static IEnumerable<FeatureInformation> GetFeatureInformation(MemoryStream productManifest)

        {

            // The stream is read from its start, and its position is left as it was.
            var xmlNodeDoc = Utility.ReadXmlFile(productManifest);



            var xmlNodeList = xmlNodeDoc.CreateNavigator().Select("/productManifest/features/feature");



            List<FeatureInformation> features = new List<FeatureInformation>();

            foreach (XPathNavigator node in xmlNodeList)

                features.Add(CreateFeatureInformation(node));



            return features;

        }





        /// <summary>

        /// Returns all features information based on the Xpath node iterator of the feature.

        /// </summary>

        internal static IEnumerable<FeatureInformation> GetFeatureInformation(XPathNodeIterator featureXmlNodeList)

        {

            // Features come back in document order; an empty iterator gives an empty list, not
            // null.
            List<FeatureInformation> features = new List<FeatureInformation>();

            foreach (XPathNavigator node in featureXmlNodeList)

                features.Add(CreateFeatureInformation(node));



            return features;

        }







        /// <summary>

        /// Creates a FeatureInformation instance based on Xml Node element passed in.

        /// </summary>

        /// <returns>FeatureInformation instance.</returns>

        private static FeatureInformation CreateFeatureInformation(XPathNavigator node)

        {

            string tempVariable;

            FeatureInformation feature = new FeatureInformation();




            feature.Id = node.GetAttribute("id", "");

            feature.Name = node.GetAttribute("name", "");

            // A missing attribute reads as an empty string and so gives false; matching is
            // case-insensitive, so "True" counts too.
            feature.IsRequiresLicense = node.GetAttribute("requireLicensing", "").ToLower(new CultureInfo("en-US", true)) == "true";

            tempVariable = node.GetAttribute("isInternal", "");

            // Assigned only when present, keeping the field's false default when the attribute
            // is left out.
            if (string.IsNullOrEmpty(tempVariable) == false)

            {

                feature.IsInternal = node.GetAttribute("isInternal", "").ToLower(new CultureInfo("en-US", true)) == "true";

            }

            tempVariable = node.GetAttribute("isSelectionLocked", "");

            if (string.IsNullOrEmpty(tempVariable) == false)

            {

                feature.IsSelectionLocked = node.GetAttribute("isSelectionLocked", "").ToLower(new CultureInfo("en-US", true)) == "true";

            }

            tempVariable = node.GetAttribute("isDefaultSelected", "");

            if (string.IsNullOrEmpty(tempVariable) == false)

            {

                feature.isDefaultSelected = node.GetAttribute("isDefaultSelected", "").ToLower(new CultureInfo("en-US", true)) == "true";

            }



            tempVariable = node.GetAttribute("minimumUsage", "");

            if (string.IsNullOrEmpty(tempVariable) == false)

            {

                // Convert.ToInt16 throws FormatException on non-numeric text and
                // OverflowException outside -32768..32767, which ends parsing of the whole
                // manifest, not just this feature.
                feature.MinimumUsage = Convert.ToInt16(node.GetAttribute("minimumUsage", "").ToLower(new CultureInfo("en-US", true)));

            }



            tempVariable = node.GetAttribute("maximumUsage", "");

            if (string.IsNullOrEmpty(tempVariable) == false)

            {

                feature.MaximumUsage = Convert.ToInt16(node.GetAttribute("maximumUsage", "").ToLower(new CultureInfo("en-US", true)));

            }



            // Substring match, so any classification text that contains robotwareOption is
            // taken; it is tested before productManifestSnippet, so a value holding both ends
            // up as robotwareOption.
            if (node.GetAttribute("classification", "").Contains("robotwareOption"))

            {

                feature.Classification = FeatureType.robotwareOption;

                // Only limits absent from the XML are defaulted, so a feature with neither
                // attribute gets 1 and 2, while an explicit minimumUsage="0" stays 0.
                if (feature.MinimumUsage == null)

                {

                    feature.MinimumUsage = 1;

                }



                if (feature.MaximumUsage == null)

                {

                    feature.MaximumUsage = 2;

                }

            }

            else if (node.GetAttribute("classification", "").Contains("productManifestSnippet"))

            {

                // Any other or missing classification leaves Classification at the enum's
                // default value and the usage limits null.
                feature.Classification = FeatureType.productManifestSnippet;

                if (feature.MinimumUsage == null)

                {

                    feature.MinimumUsage = 1;

                }



                if (feature.MaximumUsage == null)

                {

                    feature.MaximumUsage = 2;

                }

            }



            // Picks up only data elements that are direct children of this feature.
            feature._idKeyData = CreateFeatureIdKeyDataInformation(node.Select("data"));




            return feature;



        }





        /// <summary>

        /// Creates IdKeyData instances based on Xml Node element passed in.

        /// </summary>

        /// <returns>Collection of FeatureData instances.</returns>

        private static ICollection<FeatureData> CreateFeatureIdKeyDataInformation(XPathNodeIterator dataXmlNodeList)

        {

            // Each data element yields one entry; a missing key or id attribute gives an empty
            // string, not null.
            string key = null, id = null;

            FeatureData idKeyData = null;

            List<FeatureData> idKeyDataCollection = new List<FeatureData>();

            foreach (XPathNavigator node in dataXmlNodeList)

            {


                idKeyData = new FeatureData();

                key = node.GetAttribute("key", "");

                id = node.GetAttribute("id", "");

                idKeyData.Key = key;

                idKeyData.Id = id;



                idKeyDataCollection.Add(idKeyData);


            }



            return idKeyDataCollection;

        }



        /// <summary>

        /// Returns the ids of all features in the given Xpath node iterator.

        /// </summary>

        internal static IEnumerable<string> GetFeatures(XPathNodeIterator featureXmlNodeList)

        {

            // Fails here on null rather than with a NullReferenceException inside the loop.
            if (featureXmlNodeList == null)

                throw new ArgumentException("Feature node list must not be null.");



            List<string> featureIds = new List<string>();

            // Keeps duplicates and empty ids as they appear in the XML.
            foreach (XPathNavigator node in featureXmlNodeList)

                featureIds.Add(node.GetAttribute("id", ""));



            return featureIds;

        }





        /// <summary>

        /// Name of the feature.

        /// </summary>

        public string Name

        {

            get { return this._name; }

            set { this._name = value; }

        }





        /// <summary>

        /// Unique identifier of the feature.

        /// </summary>

        public string Id

        {

            get { return this._id; }

            set { this._id = value; }

        }



        /// <summary>

        /// Identifies if the feature is capable of creating own license.

        /// </summary>

        public bool IsRequiresLicense

        {

            get { return this._isRequiresLicensed; }

            set { this._isRequiresLicensed = value; }

        }



        /// <summary>

        /// Identifies if the options should be hidden from the user. If the value not specified, defaults is false

        /// </summary>

        public bool IsInternal

        {

            get { return this._isInternal; }

            set { this._isInternal = value; }

        }



        /// <summary>

        /// Identifies if the option selection or task selection should be locked from user. If the value not specified, defaults is false

        /// </summary>

        public bool IsSelectionLocked

        {

            get { return this._isSelectionLocked; }

            set { this._isSelectionLocked = value; }

        }



        /// <summary>

        /// Identifies if this option should be default selected. If no value is specified default value is false.

        /// </summary>

        public bool isDefaultSelected

        {

            get { return this._isDefaultSelected; }

            set { this._isDefaultSelected = value; }

        }



        /// <summary>

        /// Identifies the minimum Usage specification for a given option.

        /// </summary>

        public int? MinimumUsage

        {

            get { return this._minimumUsage; }

            set { this._minimumUsage = value; }

        }



        /// <summary>

        /// Identifies the maximim usage specification for a given option.

        /// </summary>

        public int? MaximumUsage

        {

            get { return this._maximumUsage; }

            set { this._maximumUsage = value; }

        }





        /// <summary>

        /// Classification type of the option with in the category.

        /// </summary>

        public FeatureType Classification

        {

            get { return this._classification; }

            set { this._classification = value; }

        }





        /// <summary>

        /// Features key/value data collection.

        /// </summary>

        public IEnumerable<FeatureData> FeatureIdKeyData

        {

            // Exposed as IEnumerable so callers cannot add to or remove from the parsed list.
            get { return this._idKeyData; }

        }



    }







}
