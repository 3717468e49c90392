/*
 * Forwards the certificate page's browse clicks and combo-box selection changes to the
 * CertificateViewModel held in DataContext. The password is passed on as a SecureString through
 * PasswordBoxHelper. When a certificate combo box becomes visible, its SelectedItem binding is
 * pushed to the source, so the view model gets the item the box shows at that moment. On load, the
 * licensing grid is enabled or disabled from the view model's LicensingCertificateSelection flag.
 */
using System.Windows;
using DRAVEVIO.Robotics.RWAddinCreator.ViewModels;
using System.Windows.Controls;
using System.Security;
using System.Windows.Interop;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    public partial class CertificateView 
    {
        public CertificateView ()
        {
            this.InitializeComponent();
        }

        private void OnPublisherCertificate_BrowseButtonClick(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as CertificateViewModel;
            vm.OnOpenPublisherCertificatePath();
        }

        private void OnLicCertificate_BrowseButtonClick(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as CertificateViewModel;
            vm.OnOpenLicenseCertificatePath();
        }

        private void PubCertificateComboBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ComboBox)
            {
                // NewValue holds the new visibility as a bool; only the change to visible pushes
                // the binding, and hiding the box leaves the source as it was.
                var combo = (bool)e.NewValue;

                if (combo)
                {
                    ((ComboBox)sender).GetBindingExpression(ComboBox.SelectedItemProperty).UpdateSource();
                }
            }
        }

        private void LicCertificateComboBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ComboBox)
            {
                // Same push as for the publisher box, applied to the license certificate box.
                var combo = (bool)e.NewValue;

                if (combo)
                {
                    ((ComboBox)sender).GetBindingExpression(ComboBox.SelectedItemProperty).UpdateSource();
                }
            }
        }

        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (sender is PasswordBox)
            {
                PasswordBox pb = sender as PasswordBox;

                // The Password of a PasswordBox cannot be bound, so on every change its
                // SecurePassword is copied into an attached property.
                PasswordBoxHelper.SetEncryptedPassword(pb, pb.SecurePassword);
            }
        }

        /// <summary>
        /// Each selection change is handed to the view model, which saves the chosen store.
        /// </summary>
        private void _publisherCertificateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = this.DataContext as CertificateViewModel;
            vm.SavePublisherStoreSelection();
        }

        private void _licCertificateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = this.DataContext as CertificateViewModel;
            vm.SaveLicenseStoreSelection();
        }

        private void CertificateView_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as CertificateViewModel;

            // Read once when the view loads; later changes of the flag do not reach the grid
            // through this line.
            LicensingGrid.IsEnabled = vm.LicensingCertificateSelection;
        }
    }
}
