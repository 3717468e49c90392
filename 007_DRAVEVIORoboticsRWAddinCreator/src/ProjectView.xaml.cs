/*
 * Code-behind that keeps the outer tab control on its first tab until the shared ViewService
 * reports that validation is done.
 */
using DRAVEVIO.Robotics.RWAddinCreator.Properties;
using System.Windows;
using System.Windows.Controls;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    /// Interaction logic for ProjectView.xaml
    /// </summary>
    public partial class ProjectView : UserControl
    {
        public ProjectView()
        {
            InitializeComponent();
            
        }

        private void ParentTabControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // While validation is pending, focusing any tab other than index 0 shows the error
            // dialog and returns the selection to index 0. Handled stops further routing of the
            // event.
            if (!ViewService.Instance().DoneValidation && parentTabControl.SelectedIndex != 0)
            {
                ViewService.Instance().ErrorMessageDialog(Properties.Resources.validationMessage);
                parentTabControl.SelectedIndex = 0;
                e.Handled = true;
            }
        }

        private void ProductManifestTab_GotFocus(object sender, RoutedEventArgs e)
        {
            // Marking the event handled stops GotFocus raised within the product manifest tab from
            // bubbling further up the element tree.
            e.Handled = true;
        }
    }
}
