/*
 * Runs the unsigned add-in build on a background thread behind a centered progress window owned by
 * the main window. It reads the product name, identity and version from the manifest to form the
 * output folder and .rpk name, then shows the success dialog with that path. Any exception closes
 * the window and shows its message in an error dialog.
 */
using DRAVEVIO.Robotics.RWAddinCreator.Models;
using DRAVEVIO.Robotics.RWAddinCreator.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    internal static class AsyncManifestBuilderWithoutSigning
    {
        internal static async Task ManifestGenWithoutSigning(ProjectViewModel projectViewModel)
        {
            var w = new InstallationProgressWindow();

            try
            {
                w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                w.Owner = Application.Current.MainWindow;
                w.Show();

                // Run in background thread.
                await Task.Run(() => projectViewModel.BuildManifestAsyncWithoutSigning());

                w.Close();

                //Retrieving the file name and folder name.
                string folderName = projectViewModel.projectModel.ProductManifest.Product.Name + "_" + projectViewModel.projectModel.ProductManifest.Product.VersionFormatted;
                string fileName = projectViewModel.projectModel.ProductManifest.Product.Identity + "_" + projectViewModel.projectModel.ProductManifest.Product.VersionFormatted + ".rpk";


                var message = "Addin created successfully. Please find the manifest and package in the below location.\n" +
                    projectViewModel.GetProjectFolder() + "\\" + folderName +
                    "\n\nDo you wish to browse the published Addin ?";

                
                ///End the function by passing the folder name.
                ViewService.Instance().EndMessageDialog(message, projectViewModel.GetProjectFolder() + "\\" + folderName, fileName);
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
                // Only a window still visible here is closed, so one closed earlier is left alone.
                if (w.IsVisible == true)
                {
                    w.Close();
                }
            }
        }

    }
} //DRAVEVIO.Robotics.RWAddinCreator.ViewModels
