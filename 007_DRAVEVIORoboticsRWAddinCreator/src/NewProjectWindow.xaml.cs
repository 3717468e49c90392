using System;
using System.Windows;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    /// Asks for the name and folder of a new project.
    /// </summary>
    public partial class NewProjectWindow : Window
    {
        public NewProjectWindow(string projectName, string projectLocation)
        {
            InitializeComponent();
            ProjectNameText.Text = projectName;
            ProjectLocationText.Text = projectLocation;
        }

        public string ProjectName
        {
            get { return ProjectNameText.Text; }
        }

        public string ProjectLocation
        {
            get { return ProjectLocationText.Text; }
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
