/*
 * A yes/no dialog that shows a message and returns the user's choice through DialogResult: true
 * from the yes button, false from the no button.
 */
using System.Windows;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    ///   Interaction logic for MissingRpkWindow.xaml
    /// </summary>
    public partial class MissingRpkWindow : Window
    {
        public MissingRpkWindow()
            : this(string.Empty)
        {
        }

        public MissingRpkWindow( string infoMsg )
        {
            // This must run before InfoTxt is set, because the infoText element only exists once
            // the XAML is loaded.
            this.InitializeComponent();
            this.InfoTxt = infoMsg;
        }

        public string InfoTxt
        {
            get => this.infoText.Text;
            set => this.infoText.Text = value;
        }

        private void ButtonNo_Click( object sender, RoutedEventArgs e )
        {
            this.DialogResult = false;
            this.Close();
        }

        private void ButtonYes_Click( object sender, RoutedEventArgs e )
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
