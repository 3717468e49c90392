/*
 * A yes/no dialog shows a message and reports the choice through DialogResult, true for Yes and
 * false for No, and both buttons close it. The parameterless constructor shows an empty message.
 */
using System.Windows;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    /// Interaction logic for SigningRequiredWindow.xaml
    /// </summary>
    public partial class SigningRequiredWindow : Window
    {
        public SigningRequiredWindow(): this(string.Empty)
        {
            
        }
        public SigningRequiredWindow(string infoMsg)
        {
            InitializeComponent();
            // InfoTxt writes to the XAML text block, so the message can also be changed after
            // construction.
            InfoTxt= infoMsg;
        }

        public string InfoTxt
        {
            get { return infoText.Text; }
            set { infoText.Text = value; }
        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
