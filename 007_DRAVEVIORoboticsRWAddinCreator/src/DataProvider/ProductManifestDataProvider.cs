using DRAVEVIO.Robotics.RWAddinCreator.ViewModels;
using ms = DRAVEVIO.Robotics.Packaging;

namespace DRAVEVIO.Robotics.RWAddinCreator.DataProvider
{
    /// <summary>
    /// Implements IProductManifestDataProvider and holds no fields, so the parameterless
    /// constructor is the only setup and every instance behaves alike.
    /// </summary>
    public class ProductManifestDataProvider : IProductManifestDataProvider
    {
        #region constructor
        /// <summary>
        /// Initializes a new instance of the ProductManifestDataProvider class.
        /// </summary>
        public ProductManifestDataProvider()
        {

        }
        #endregion

        #region public methods
        /// <summary>
        /// Load the product manifest xml document.
        /// </summary>
        public void LoadProductManifest()
        {

        }
        /// <summary>
        /// Save the product manifest xml document.
        /// </summary>
        public void SaveProductManifest()
        {

        }
        #endregion
    }
}
