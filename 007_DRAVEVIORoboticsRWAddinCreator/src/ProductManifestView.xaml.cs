/*
 * Code-behind that keeps the product manifest tab control on its tab at index 1 until the shared
 * ViewService reports that validation is done.
 */
using DRAVEVIO.Robotics.RWAddinCreator.Properties;
using System.Windows;
using System.Windows.Controls;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    /// Interaction logic for ProductManifestView.xaml
    /// </summary>
    public partial class ProductManifestView : UserControl
    {
        public ProductManifestView()
        {
            InitializeComponent();
        }

        private void _productManifestTabControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // While validation is pending, focusing any other tab shows the validation error
            // dialog, forces the selection back to index 1, and marks the routed event handled.
            if (!ViewService.Instance().DoneValidation && _productManifestTabControl.SelectedIndex != 1)
            {
                ViewService.Instance().ErrorMessageDialog(Properties.Resources.validationMessage);
                _productManifestTabControl.SelectedIndex = 1;
                e.Handled = true;
            }
        }
    }
}
