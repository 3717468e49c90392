using System;
using System.Windows;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    /// Asks for the name and folder of a new project, the folder of the existing add-in it is made
    /// from, and whether that add-in's files are copied.
    /// </summary>
    public partial class NewProjectFromExistingAddinWindow : Window
    {
        public NewProjectFromExistingAddinWindow(string projectName, string projectLocation, string sourceLocation, bool copyFiles)
        {
            InitializeComponent();
            ProjectNameText.Text = projectName;
            ProjectLocationText.Text = projectLocation;
            SourceLocationText.Text = sourceLocation;
            CopyFilesCheckBox.IsChecked = copyFiles;
        }

        public string ProjectName
        {
            get { return ProjectNameText.Text; }
        }

        public string ProjectLocation
        {
            get { return ProjectLocationText.Text; }
        }

        public string SourceLocation
        {
            get { return SourceLocationText.Text; }
        }

        public bool CopyFiles
        {
            get { return CopyFilesCheckBox.IsChecked == true; }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // An empty name would make the location itself the project folder.
            if (string.IsNullOrWhiteSpace(ProjectName))
            {
                ProjectNameText.Focus();
                return;
            }

            DialogResult = true;
            Close();
        }
    }
}
