using System.Windows;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    /// Shown while a project is built or saved in the background.
    /// </summary>
    public partial class InstallationProgressWindow : Window
    {
        public InstallationProgressWindow()
        {
            InitializeComponent();
        }
    }
}
