/*
 * Declares the feature type enum and two contracts. IView gathers the dialogs, shell actions and
 * mode flags that view-model code calls instead of touching windows. IProductManifestDataProvider
 * manages the features of a product manifest. Dialog methods pass results back through out
 * parameters, or through ref parameters that carry the caller's defaults in and the edited values
 * out.
 */
using System.Collections.ObjectModel;
using DRAVEVIO.Robotics.Packaging;
using System;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    /// <summary>
    /// Defines whether feature type is a robot model or a system.
    /// </summary>
    public enum FeatureType
    {
        /// <summary>
        /// Indicates a system type.
        /// </summary>
        System = 0x0,
        /// <summary>
        /// Indicates a robot model type.
        /// </summary>
        Robot = 0x1,
    }
}

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    public interface IView
    {
        /// <summary>
        /// Every implementation must assign an out parameter before returning normally, so callers
        /// always receive a value.
        /// </summary>
        bool RenameFileDialog(string existingFileName, out string newFileName);
        bool RenameFolderDialog(string existingFolderName, out string newFolderName);
        bool NewFolderDialog(string defaultFolderName, out string folderName);
        /// <summary>
        /// Both ref strings must be initialised by the caller; the implementation may overwrite
        /// them with the user's entries.
        /// </summary>
        bool NewProjectDialog(ref string projectName, ref string projectLocation);
        bool NewProjectFromExistingAddinDialog(ref string projectName, ref string projectLocation, ref string sourceLocation, ref bool copyFiles);
        bool SaveAsProjectDialog(ref string projectName, ref string projectLocation);
        bool NewCategoryDialog(string defaultCategoryName, out string categoryName);
        bool NewGroupDialog(string defaultGroupName, out string groupName);
        bool NewFeatureDialog(string defaultFeatureName, out string featureName);
        bool RenameCategoryDialog(string existingCategoryName, out string newCategoryName);
        bool RenameGroupDialog(string existingGroupName, out string newGroupName);
        bool RenameFeatureDialog(string existingFeatureName, out string newFeatureName);
        bool FeatureDataKeyValueInputDialog(string defaultKeyData, string defaultValueData, out string keyData, out string valueData);
        /// <summary>
        /// The pmvm argument comes in with seven defaults, and seven out values return the entered
        /// product dependency fields in the same order.
        /// </summary>
        bool ProductDependencyInputDialog(ViewModels.ProductManifestViewModel pmvm, string defaultProdId, string defaultProdName, string defaultProdPlatform, string defaultProdPublisher, string defaultProdMinVersion, string defaultProdMaxVersion, string defaultProdType, out string prodId, out string prodName, out string prodPlatform, out string prodPublisher, out string prodMinVer, out string prodMaxver, out string prodType);
        bool OpenMultiSelectFileDialog(out string[] fileNames, string projectLocation);
        bool OpenProjectFileDialog(string defaultProjectLocation, out string fileName);
        bool ConfirmDialog(string text, string caption);
        void AddFilesProgress(ViewModels.AddFilesProgressViewModel progressViewModel);
        bool ProjectExistErrorDialog(string filePath);
        bool ConfirmFileReplace(string filePath);
        /// <summary>
        /// The nullable bool allows three results: true, false and null.
        /// </summary>
        Nullable<bool> ConfirmWithCancelDialog(string text, string caption);
        bool OpenMultiSelectFolderDialog(out string[] folderNames, string projectLocation);
        void StartFileExplorer(string path, bool directory);
        void StartProcess(string fileName);
        void TextToClipboard(string text);
        void RenameFileErrorDialog(string fileName);
        void RenameFolderErrorDialog(string folderName);
        void RenameCategoryErrorDialog(string categoryName);
        void RenameGroupErrorDialog(string groupName);
        void RenameFeatureErrorDialog(string featureName);
        void ErrorMessageDialog(string errorMsg);
        void InformationMessageDialog(string infoMsg);
        /// <summary>
        /// After a successful build, the build helper passes the output folder path and the package
        /// file name here.
        /// </summary>
        void EndMessageDialog(string infoMsg, string folder, string rpkName);
        bool MissingRpkMessageDialog(string infoMsg);
        bool IsSigningRequiredDialog(string infoMsg);
        void StartupErrorMessageDialog(string errTxt);
        bool RootFolderDeletionWarning();
        bool DoneValidation { get; set; }
        bool IsEditCommandExecuted { get; set; }
        bool FromConsole { get; set; }
        /// <summary>
        /// The build helper reads this flag to decide whether the version in the output folder name
        /// drops its build metadata.
        /// </summary>
        bool IsRobotWare7Addin { get; set; }
    }

    public interface IProductManifestDataProvider
    {
        void AddFeature(ProductManifestFeature feature);
        /// <summary>
        /// Features are removed by id, while adding and updating take the whole feature object.
        /// </summary>
        void RemoveFeature(string featureId);
        void UpdateFeature(ProductManifestFeature feature);
        /// <summary>
        /// Returns a read-only wrapper, so callers cannot add or remove features through it and
        /// must use the methods above.
        /// </summary>
        ReadOnlyCollection<ProductManifestFeature> Features();
    }
}
