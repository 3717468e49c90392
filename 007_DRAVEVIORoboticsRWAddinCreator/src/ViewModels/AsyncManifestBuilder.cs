/*
 * Runs the signed add-in build on a background thread while a centered progress window, owned by
 * the main window, is shown, then reports the outcome. On success it closes the window, builds the
 * output folder and .rpk file name from the product manifest, and passes a success message and
 * that path to ViewService's end dialog. On any exception it closes the window and shows the
 * exception message in an error dialog.
 */
using DRAVEVIO.Robotics.Packaging;
using DRAVEVIO.Robotics.RWAddinCreator.Models;
using DRAVEVIO.Robotics.RWAddinCreator.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    internal static class AsyncManifestBuilder
    {        
        /// <summary>
        /// The progress window is created here, so this must be called on the UI thread; the await
        /// then resumes on that thread, which lets Close and the dialogs run after the build.
        /// </summary>
        internal static async Task ManifestGen(ProjectViewModel projectViewModel)
        {            
            var w = new InstallationProgressWindow();

            try
            {
                w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                w.Owner = Application.Current.MainWindow;
                w.Show();

                // Run in background thread.
                await Task.Run(() => projectViewModel.BuildManifestAsync());

                w.Close();

                //Retrieving the file name and folder name.
                string folderName = projectViewModel.projectModel.ProductManifest.Product.Name + "_" + projectViewModel.projectModel.ProductManifest.Product.VersionFormatted;
                string fileName = projectViewModel.projectModel.ProductManifest.Product.Identity + "_" + projectViewModel.projectModel.ProductManifest.Product.VersionFormatted + ".rpk";


                var message = "Addin created successfully. Please find the manifest and package in the below location.\n" +
                    projectViewModel.GetProjectFolder() + "\\" + folderName +
                    "\n\nDo you wish to browse the published addin ?";

             
                ///End the function by passing the folder name.
                ViewService.Instance().EndMessageDialog(message, projectViewModel.GetProjectFolder() + "\\" + folderName, fileName);
            }
            catch (InvalidSigningCertificateException ex)
            {
                if (w.IsEnabled)
                {
                    w.Close();
                }

                // Builds the same text as the general catch below.
                var message = $"Error during add-in creation.\n{ex.Message}";
                ViewService.Instance().ErrorMessageDialog(message);
            }
            catch (Exception ex)
            {
                if (w.IsEnabled)
                {
                    w.Close();
                }

                var message = "Error during add-in creation.\n" + ex.Message;                
                ViewService.Instance().ErrorMessageDialog(message);
            }
            finally
            {
                // Closes only a window that is still open, so one already closed in the try or
                // catch is not closed twice.
                if (w.IsVisible == true)
                {
                    w.Close();
                }
            }
        }
    }
} //DRAVEVIO.Robotics.RWAddinCreator.ViewModels
