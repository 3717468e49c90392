/*
 * Code-behind for the small dialogs: an about box, a progress window, a finish window offering to
 * show the created file, a two-field input window, and information and error windows. Most expose
 * their text as properties that read and write the named text elements directly, so values set
 * before ShowDialog appear at once and values read afterwards are what the user typed. The OK,
 * Cancel, Yes and No handlers set DialogResult where needed and close the window, so ShowDialog
 * reports the choice to the caller. Three of the dialogs remove the window icon once the native
 * window exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Interop;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();

            // Version text comes from the entry assembly's informational version attribute; the
            // first attribute found is used.
            var versionInfo = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false) as AssemblyInformationalVersionAttribute[];
            txtVersion.Text = "Version " + versionInfo[0].InformationalVersion;
            // The year is read from the clock when the dialog opens, not fixed at build time.
            copyrightText.Text = "Copyright " + DateTime.Now.Year + " Contoso.";
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // OnSourceInitialized runs once the native window handle exists, which the icon helper
            // works on.
            IconHelper.RemoveIcon(this);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

    /// <summary>
    /// Interaction logic for AddFilesProgressWindow.xaml
    /// </summary>
    public partial class AddFilesProgressWindow : Window
    {
        public AddFilesProgressWindow()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
    }

    /// <summary>
    /// Interaction logic for EndWindow.xaml
    /// Window that is shown after project has been ended (rpk created)
    /// </summary>
    public partial class EndWindow : Window
    {
        /// <summary>
        /// Chains to the full constructor with an empty message, folder and file name.
        /// </summary>
        public EndWindow()
            : this(string.Empty, string.Empty, string.Empty)
        {
        }


        /// <summary>
        /// Folder and file name of the created package; they are joined only when the user asks to
        /// see the file.
        /// </summary>
        private string folderName = string.Empty;
        private string rpkName = string.Empty;

        public EndWindow(string infoMsg, string folderName, string rpkName)
        {
            InitializeComponent();

            // Must follow InitializeComponent, because InfoTxt writes into a text element that
            // InitializeComponent creates.
            InfoTxt = infoMsg;
            this.folderName = folderName;
            this.rpkName = rpkName;
        }

        public string InfoTxt
        {
            get
            {
                return this.infoText.Text;
            }
            set
            {
                this.infoText.Text = value;
            }
        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            // explorer.exe with /select opens the folder with the file highlighted; quoting keeps
            // paths with spaces as one argument.
            Process.Start("explorer.exe", "/select, \"" + System.IO.Path.Combine(folderName, rpkName) + "\"");
            Close();
        }

    }

    /// <summary>
    /// Interaction logic for FeatureDataKeyValueInputWindow.xaml
    /// </summary>
    public partial class FeatureDataKeyValueInputWindow : Window
    {
        public FeatureDataKeyValueInputWindow()
            : this(string.Empty, string.Empty)
        {
        }

        public FeatureDataKeyValueInputWindow(string defaultIdData, string defaultKeyData)
        {
            InitializeComponent();

            // Prefills both text boxes; empty strings leave them blank.
            this.Id = defaultIdData;
            this.Key = defaultKeyData;


        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        /// <summary>
        /// Reads the text box directly, so after ShowDialog it returns what the user typed.
        /// </summary>
        public string Key
        {
            get
            {
                return this.KeyData.Text;
            }
            set
            {
                this.KeyData.Text = value;
            }
        }

        public string Id
        {
            get
            {
                return this.IdData.Text;
            }
            set
            {
                this.IdData.Text = value;
            }
        }


        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // True lets the caller of ShowDialog tell OK apart from Cancel or closing the window.
            DialogResult = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        private void KeyData_Loaded(object sender, RoutedEventArgs e)
        {
            // Moves focus to the key box as soon as it loads, so the user can type without
            // clicking first.
            TextBox t = sender as TextBox;
            if (t != null)
            {
                t.Focus();
            }            
        }
    }

    /// <summary>
    /// Interaction logic for InformationWindow.xaml
    /// </summary>
    public partial class InformationWindow : Window
    {
        public InformationWindow()
            : this(string.Empty)
        {
        }

        public InformationWindow(string infoMsg)
        {
            InitializeComponent();

            // Set after InitializeComponent, for the same reason as in the other dialogs: the text
            // element exists only then.
            InfoTxt = infoMsg;
        }

        public string InfoTxt
        {
            get
            {
                return this.infoText.Text;
            }
            set
            {
                this.infoText.Text = value;
            }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // True for OK and false for Cancel; closing the window any other way also makes
            // ShowDialog return false.
            DialogResult = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }

    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// Window that is shown when user does an illegal action
    /// </summary>
    public partial class MessageWindow : Window
    {
        public MessageWindow()
            : this(string.Empty)
        {
        }

        public MessageWindow(string errMsg)
        {
            InitializeComponent();
            // The error text goes into the element that InitializeComponent has just created.
            ErrorTxt = errMsg;
        }

        public string ErrorTxt
        {
            get
            {
                return this.errorText.Text;
            }
            set
            {
                this.errorText.Text = value;
            }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Same true and false convention as the other dialogs, so callers can handle every
            // dialog's result the same way.
            DialogResult = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }

}
