using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using SoldeVex;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    /// Helpers of the desktop program's views and view models.
    /// </summary>
    public static class Utils
    {
        public static bool IsControlKeyPressed(DragEventArgs e)
        {
            return (e.KeyStates & DragDropKeyStates.ControlKey) != 0;
        }

        /// <summary>
        /// A drop with Ctrl held copies, as the drag-over feedback shows.
        /// </summary>
        public static bool IsCopyDrop(DragEventArgs e)
        {
            return IsControlKeyPressed(e) && (e.AllowedEffects & DragDropEffects.Copy) != 0;
        }

        /// <summary>
        /// A drop without Ctrl moves.
        /// </summary>
        public static bool IsMoveDrop(DragEventArgs e)
        {
            return !IsControlKeyPressed(e) && (e.AllowedEffects & DragDropEffects.Move) != 0;
        }

        public static bool IsValidFileName(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        public static bool IsValidFolderName(string name)
        {
            return IsValidFileName(name);
        }

        /// <summary>
        /// Every file under a folder, its subfolders included.
        /// </summary>
        public static IEnumerable<string> GetFileEntries(string directory)
        {
            return Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories);
        }

        /// <summary>
        /// The valid certificates with a private key in the current user's personal store.
        /// </summary>
        public static List<X509Certificate2> GetPublisherSigningCertificates()
        {
            return DSUtility.GetSigningCertificatesFromStore().ToList();
        }

        public static List<X509Certificate2> GetLicensingSigningCertificates()
        {
            return GetPublisherSigningCertificates();
        }
    }
}
