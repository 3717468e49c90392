/*
 * Builds an in-memory tree from XPath node sets of feature and group elements. Each feature node
 * becomes a GroupFeatureInformation holding its id and the groups under "groups/group". Each group
 * node becomes a GroupInformation holding its name, its nested groups and the features under
 * "features/feature". The two classes call each other recursively, so the tree is as deep as the
 * XML nesting. One categoryFeatures collection is passed through the whole walk, and the id of
 * every feature visited is appended to it in visiting order.
 */
using System.Collections;

using System.Collections.Generic;


using System.Xml.XPath;



namespace OptionManager

{
    /// <summary>

    /// Contains information about feature group.

    /// </summary>

    public class GroupFeatureInformation

    {

        private string _id = null;

        /// <summary>
        /// Unlike GroupInformation, no constructor sets this, so Groups stays null on an instance
        /// that CreateGroupFeatures has not filled.
        /// </summary>
        private ICollection<GroupInformation> _groups;



        /// <summary>

        /// Specifies the ID for current feature group.

        /// </summary>

        public string Id

        {

            get { return this._id; }

            internal set { this._id = value; }

        }





        /// <summary>

        /// Specifies the sub groups collection.

        /// </summary>

        public ICollection<GroupInformation> Groups

        {

            get { return this._groups; }

            internal set { this._groups = value; }

        }





        /// <summary>
        /// Returns one entry per node, in iterator order, so an empty iterator gives an empty list;
        /// categoryFeatures must be a writable, non-null collection because every feature id found
        /// below is added to it.
        /// </summary>
        internal static ICollection<GroupFeatureInformation> CreateGroupFeatures(XPathNodeIterator featureXmlNodeList, ICollection<string> categoryFeatures)

        {

            GroupFeatureInformation groupFeatures = null;

            var featureCollection = new List<GroupFeatureInformation>();

            foreach (XPathNavigator node in featureXmlNodeList)

            {

                groupFeatures = new GroupFeatureInformation();

                CreateGroupFeatures(groupFeatures, node, categoryFeatures);

                featureCollection.Add(groupFeatures);

            }



            return featureCollection;

        }







        private static void CreateGroupFeatures(GroupFeatureInformation categoryFeatureInformation, XPathNavigator xmlNode, ICollection<string> categoryFeatures)

        {


            categoryFeatureInformation.Id = xmlNode.GetAttribute("id", "");

            // The id is added before descending, so a feature comes before the features nested in
            // its groups; feature A with a group holding feature B yields A, then B. A missing id
            // attribute gives an empty string, and that is still added.
            categoryFeatures.Add(categoryFeatureInformation.Id);

            categoryFeatureInformation.Groups = GroupInformation.GetCategoryGroups(xmlNode.Select("groups/group"), categoryFeatures);


        }

    }



    /// <summary>

    /// Contains information about a group with its sub groups and features.

    /// </summary>

    public class GroupInformation

    {

        private string _name;

        private ICollection<GroupInformation> _groups;

        private ICollection<GroupFeatureInformation> _features;



        /// <summary>

        /// Specifies the group name.

        /// </summary>

        public string Name

        {

            get { return this._name; }

            internal set { this._name = value; }

        }



        /// <summary>

        /// Specifies the sub groups collection.

        /// </summary>

        public ICollection<GroupInformation> Groups

        {

            get { return this._groups; }

            internal set { this._groups = value; }

        }



        /// <summary>

        /// Specifies the features of the group.

        /// </summary>

        public ICollection<GroupFeatureInformation> Features

        {

            get { return this._features; }

            internal set { this._features = value; }

        }



        /// <summary>
        /// Both collections start empty so a directly created instance has no null lists;
        /// CreateGroupInformation replaces both.
        /// </summary>
        public GroupInformation()

        {

            this.Groups = new List<GroupInformation>();

            this.Features = new List<GroupFeatureInformation>();

        }



        internal static ICollection<GroupInformation> GetCategoryGroups(XPathNodeIterator categoryGroupsGroupXmlNodeList, ICollection<string> categoryFeatures)

        {

            var groupCollection = new List<GroupInformation>();

            foreach (XPathNavigator node in categoryGroupsGroupXmlNodeList)

            {

                groupCollection.Add(CreateGroupInformation(node, categoryFeatures));

            }



            return groupCollection;

        }



        private static GroupInformation CreateGroupInformation(XPathNavigator xmlNode, ICollection<string> categoryFeatures)

        {

            GroupInformation group = new GroupInformation();

            group.Name = xmlNode.GetAttribute("name", "");

            // Sub-groups are read before this group's own features, so a sub-group feature X is
            // recorded ahead of a direct feature Y, giving X, then Y.
            group.Groups = GetCategoryGroups(xmlNode.Select("groups/group"), categoryFeatures);

            group.Features = GroupFeatureInformation.CreateGroupFeatures(xmlNode.Select("features/feature"), categoryFeatures);

            return group;

        }

    }

}
