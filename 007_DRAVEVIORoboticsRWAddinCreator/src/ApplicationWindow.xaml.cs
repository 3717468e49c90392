/*
 * Runs the main window: it builds the view model, makes it the DataContext, and opens two help
 * files that sit beside the executable, each in its own viewer process. The viewer processes are
 * kept in static fields, so a menu click starts a viewer only when none is running. On closing,
 * the view model's CanClose decides first. If closing goes ahead, any viewer still running is
 * killed and the user settings are saved and reloaded.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using DRAVEVIO.Robotics.RWAddinCreator.Properties;
using DRAVEVIO.Robotics.RWAddinCreator.ViewModels;
using System.Windows.Interop;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    public partial class ApplicationWindow : Window
    {
        private ApplicationViewModel applicationViewModel;
        /// <summary>
        /// Static, so one viewer per help file is tracked for the whole process; null until the
        /// first start.
        /// </summary>
        private static Process docRW6Process;
        private static Process docRW7Process;

        public ApplicationWindow()
        {
            this.InitializeComponent();
            ViewService.CreateViewService(this);

            this.Closing += Window_Closing;

            // Created after the view service call and before DataContext is set, so bindings
            // resolve against this instance.
            this.applicationViewModel = new ApplicationViewModel();
            this.DataContext = this.applicationViewModel;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.applicationViewModel != null)
            {
                // If CanClose returns false the close is cancelled, and the help viewers and
                // settings are left as they are.
                e.Cancel = !this.applicationViewModel.CanClose();
                if (e.Cancel)
                {
                    return;
                }
            }

            // HasExited skips viewers the user has already closed.
            if (ApplicationWindow.docRW6Process != null && !ApplicationWindow.docRW6Process.HasExited)
            {
                ApplicationWindow.docRW6Process.Kill();
            }

            if (ApplicationWindow.docRW7Process != null && !ApplicationWindow.docRW7Process.HasExited)
            {
                ApplicationWindow.docRW7Process.Kill();
            }

            // Save writes the user settings; Reload then reads them back from storage.
            Settings.Default.Save();
            Settings.Default.Reload();
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            About w = new About();
            w.Owner = this;
            w.ShowDialog();
        }

        private void ViewRW6Documentation_Click(object sender, RoutedEventArgs e)
        {
            // The help file is looked up next to the entry assembly, not in the current working
            // directory.
            string exePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string docpath = Path.Combine(exePath, "3HAC051193-en.chm");
            // A missing file is ignored without any message.
            if (File.Exists(docpath))
            {
                // A viewer starts only when none was started or the last one has exited; a click
                // while it is open does nothing. Process.Start may return null when no new process
                // is started, and then the next click tries again.
                if (ApplicationWindow.docRW6Process == null)
                {
                    ApplicationWindow.docRW6Process = Process.Start(docpath);
                }
                else if (ApplicationWindow.docRW6Process.HasExited)
                {
                    ApplicationWindow.docRW6Process = Process.Start(docpath);
                }
            }
        }

        private void ViewRW7Documentation_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the other help command, with its own file and its own tracked
            // process.
            string exePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string docpath = Path.Combine(exePath, "3HAC070207-en.chm");
            if (File.Exists(docpath))
            {
                if (ApplicationWindow.docRW7Process == null)
                {
                    ApplicationWindow.docRW7Process = Process.Start(docpath);
                }
                else if (ApplicationWindow.docRW7Process.HasExited)
                {
                    ApplicationWindow.docRW7Process = Process.Start(docpath);
                }
            }
         }

    }
}
