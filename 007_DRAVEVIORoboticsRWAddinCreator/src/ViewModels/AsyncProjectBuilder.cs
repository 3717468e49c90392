/*
 * Runs a package build off the UI thread while a progress window is shown, then tells the user
 * where the manifest and package were written, or shows the error. The build call runs inside
 * Task.Run, and the await resumes on the calling thread, so the window and dialogs are touched
 * only from that thread. The output folder name is the product name, an underscore and the
 * version. For RobotWare 7 addins the version is first rebuilt without its build metadata.
 * Whatever the outcome, the finally block closes the window if it is still visible.
 */
using System;
using System.Threading.Tasks;
using DRAVEVIO.Robotics.Packaging;
using DRAVEVIO.Robotics.RIM;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    static class AsyncProjectBuilder
    {
        /// <summary>
        /// Asynchronously builds a project
        /// </summary>
        /// <param name="projectViewModel">the project</param>
        /// <param name="useSigning">Whether to use signing</param>
        /// <returns>nothing</returns>
        internal static async Task BuildProjectAsync(ProjectViewModel projectViewModel, bool useSigning)
        {
            // Created outside the try so that both catch blocks and the finally block can close
            // it.
            var installProgressBarWindow = new InstallationProgressWindow();
            try
            {
                installProgressBarWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                installProgressBarWindow.Owner = System.Windows.Application.Current.MainWindow;
                installProgressBarWindow.Show();
                // Task.Run keeps the UI thread free to draw the progress window while the build
                // runs.
                await Task.Run(() =>
                {
                    // BuildPackageAsync builds synchronously inside the task, so the await ends
                    // once the package is written, and its exceptions reach the catch blocks.
                    projectViewModel.BuildPackageAsync(projectViewModel.ProjectFolder, useSigning);                    
                });

                installProgressBarWindow.Close();
                string installationFolder;


                if (ViewService.Instance().IsRobotWare7Addin)
                {
                    //sets the version number in the folder name without the build metadata
                    var semVer = SemanticVersion.Parse(projectViewModel.ProjectModel.ProductManifest.Product.VersionFormatted);

                    // Major, minor, patch and pre-release are kept, and the build metadata is
                    // replaced by an empty string; for 1.2.3-beta+7 the parts passed are 1, 2, 3
                    // and beta.
                    SemanticVersion shortenedVersion = new SemanticVersion(semVer.Major, semVer.Minor, semVer.Patch, semVer.PreRelease, "");

                    installationFolder = projectViewModel.ProjectModel.ProductManifest.Product.Name + "_" + shortenedVersion.ToString();
                }
                else
                {
                    installationFolder = projectViewModel.ProjectModel.ProductManifest.Product.Name + "_" + projectViewModel.ProjectModel.ProductManifest.Product.VersionFormatted;
                }

                string infoText = "Addin created successfully. Please find the manifest and package in the below location.\n"
                    + projectViewModel.ProjectFolder + "\\" + installationFolder + "\n\nDo you wish to browse the published addin ?";
                // Besides the text, the dialog gets the full output folder path and the package
                // file name.
                ViewService.Instance().EndMessageDialog(infoText, projectViewModel.ProjectFolder + "\\" + installationFolder, projectViewModel.ProjectModel.RPKFileName);
            }
            catch(InvalidSigningCertificateException ex)
            {
                if (installProgressBarWindow.IsEnabled)
                {
                    installProgressBarWindow.Close();
                }
                string errorMsg = "Error during add-in creation.\n" + ex.Message;
                ViewService.Instance().ErrorMessageDialog(errorMsg);
            }
            catch (Exception ex)
            {
                if (installProgressBarWindow.IsEnabled)
                {
                    installProgressBarWindow.Close();
                }
                string errorMsg = "Error during add-in creation.\n" + ex.Message;
                ViewService.Instance().ErrorMessageDialog(errorMsg);
            }
            finally
            {
                if (installProgressBarWindow.IsVisible)
                {
                    installProgressBarWindow.Close();
                }
            }
        }
    }
}
