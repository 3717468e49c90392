/*
 * Saves the project on a thread-pool thread while a progress window is shown, and reports the
 * outcome as a bool. False comes back when the save call returns false or throws; only the
 * throwing case shows an error dialog. The finally block closes the window on every path,
 * including the early return.
 */
using System;
using System.Threading.Tasks;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    static class AsyncProjectSave
    {
        /// <summary>
        /// Asynchronously save the project
        /// </summary>
        /// <param name="projectViewModel">The project</param>
        /// <returns>true if the project was saved, false otherwise</returns>
        internal static async Task<bool> ProjectSave(ProjectViewModel projectViewModel)
        {
            var installProgressBarWindow = new InstallationProgressWindow();
            try
            {
                installProgressBarWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                installProgressBarWindow.Owner = System.Windows.Application.Current.MainWindow;
                installProgressBarWindow.Show();
                // Written inside the lambda and read only after the await, so by then it holds the
                // save result.
                var saved = false;
                await Task.Run(() =>
                {
                    saved = projectViewModel.SaveProjectAsync();
                });
                if (!saved)
                {
                    // No dialog is shown on this path; the finally block still closes the window.
                    return false;
                }
                installProgressBarWindow.Close();
            }
            catch (Exception ex)
            {
                if (installProgressBarWindow.IsEnabled)
                {
                    installProgressBarWindow.Close();
                }
                string errorMsg = "Internal error while saving project data.\n" + ex.Message;
                ViewService.Instance().ErrorMessageDialog(errorMsg);
                return false;
            }
            finally
            {
                if (installProgressBarWindow.IsVisible)
                {
                    installProgressBarWindow.Close();
                }
            }
            // Reached only after a successful save.
            return true;
        }
    }
}
