/*
 * Holds a feature ID, a group ID and two lists of feature references, one for AND and one for OR
 * dependencies.
 */
using System.Collections.Generic;
using System.Windows;
using Microsoft.WindowsAPICodePack.Dialogs;
using DRAVEVIO.Robotics.Packaging;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    #region Helper classes for hierarchical XML structure
    /// <summary>
    /// Copying this struct copies the list references, so copies share the same lists.
    /// </summary>
    public struct dependencyData
    {
        public string featureID;
        public string groupID;
        public List<FeatureReferenceViewModel> andDependency;
        public List<FeatureReferenceViewModel> orDependency;
    }

    #endregion
} //DRAVEVIO.Robotics.RWAddinCreator.ViewModels
