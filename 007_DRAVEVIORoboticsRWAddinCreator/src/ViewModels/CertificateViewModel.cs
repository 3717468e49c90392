/*
 * Lets a user choose a publisher certificate and a licensing certificate, each either loaded from
 * a .pfx file with a password or picked from the current user's personal certificate store, and
 * reports problems through INotifyDataErrorInfo. The source, path, password and stored-list
 * setters all call UpdateModel, which reloads or rechecks both certificates, tests their validity
 * window against the local time and records messages in a per-property error dictionary. Chosen
 * file paths and store thumbprints are written to the application settings, and the constructor
 * reads them back, trying the saved file first and falling back to the saved thumbprint. The
 * constructor must set both sources to File before the saved paths so that assigning a path
 * triggers loading. SavePublisherStoreSelection and SaveLicenseStoreSelection recheck the current
 * selection and persist store thumbprints.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    using System.Windows.Controls.Primitives;

    using Microsoft.Win32;

    /// <summary>
    /// View model for certificate tab
    /// </summary>
    public class CertificateViewModel : ObservableObject, INotifyDataErrorInfo
    {
        /// <summary>
        /// path to certificate
        /// </summary>
        private string publisherCertificateFile;

        /// <summary>
        /// password to certificate
        /// </summary>
        private SecureString publisherCertificatePassword;

        /// <summary>
        /// path to certificate
        /// </summary>
        private string licensingCertificateFile;

        /// <summary>
        /// password to certificate
        /// </summary>
        private SecureString licensingCertificatePassword;

        /// <summary>
        /// time server url
        /// </summary>
        private string timestampserver;

        /// <summary>
        /// product detailes view model
        /// </summary>
        private ProductDetailsViewModel productDetails;

        /// <summary>
        /// selected certificate option
        /// </summary>
        private CertificateSource licCertificateSource;

        /// <summary>
        /// selected certificate option
        /// </summary>
        private CertificateSource pubCertificateSource;

        /// <summary>
        /// gets stored certifcates
        /// </summary>
        private X509Certificate2 pubCert;

        /// <summary>
        /// gets stored certifcates
        /// </summary>
        private X509Certificate2 licCert;

        /// <summary>
        /// gets stored certifcates
        /// </summary>
        private IEnumerable<X509Certificate2> storedPublisherCerts;

        /// <summary>
        /// gets stored certifcates
        /// </summary>
        private IEnumerable<X509Certificate2> storedLicensingCerts;

        /// <summary>
        /// flag: true if certificate is invalid for publishing certificate
        /// </summary>
        public bool invalidPublishingCertObject = false;

        /// <summary>
        /// flag: true if certificate is invalid for licensing certificate
        /// </summary>
        public bool invalidLicensingCertObject = false;

        /// <summary>
        /// Checks for data errors
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Validation dictionary for binding validation
        /// </summary>
        private Dictionary<string, string> validationErrors = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the CertificateViewModel class.
        /// </summary>
        public CertificateViewModel(ProductDetailsViewModel productDetails)
        {
            // Both certificate sources still hold their default None here, so the UpdateModel call
            // inside each stored-list setter takes neither branch and only raises change
            // notifications.
            this.StoredPublisherCertificates = new List<X509Certificate2>();
            this.StoredPublisherCertificates = new List<X509Certificate2>();
            // The lists from Utils last only until the two Add methods below assign new ones, so
            // after construction both stored lists hold the current user's personal-store
            // certificates that have a private key.
            this.StoredPublisherCertificates = Utils.GetPublisherSigningCertificates();
            this.StoredLicensingCertificates = Utils.GetLicensingSigningCertificates();
            this.AddCertificatesToPublisherStore();
            this.AddCertificatesToLicensingStore();
            // LicensingCertificateSelection reads this field, so it can be queried only after this
            // assignment.
            this.productDetails = productDetails;
            // Both sources change from None to File here, so each setter runs UpdateModel; with no
            // paths yet, the File branch nulls both certificate objects and clears their file and
            // password errors. Setting the sources before the paths is what makes the path setters
            // below load the files.
            LicCertificateSource = CertificateSource.File;
            PubCertificateSource = CertificateSource.File;
            // Assigning a saved path runs UpdateModel while the password is still null, so a saved
            // .pfx that needs a password fails to load, records the loader's message under the
            // file and password keys and leaves the object null, which lets the thumbprint
            // fallback below run.
            if(Properties.Settings.Default.LicensingCertFilePath != null)
            {
                this.LicensingCertificateFile = Properties.Settings.Default.LicensingCertFilePath;
            }
            if(Properties.Settings.Default.PublisherCertFilePath != null)
            {
                this.PublisherCertificateFile = Properties.Settings.Default.PublisherCertFilePath;
            }
            // A saved thumbprint is looked up only when present and the saved file gave no
            // certificate; a null result means no matching certificate that has a private key and
            // is inside its validity window right now.
            if (this.PublisherCertificateObject == null && !string.IsNullOrEmpty(Properties.Settings.Default.PublisherStoreCertThumbprint))
            {
                // The looked-up certificate goes straight into the property, whose setter does not
                // call UpdateModel, so the source stays File and no file check reruns here.
                this.PublisherCertificateObject = GetCertificateFromStore2(Properties.Settings.Default.PublisherStoreCertThumbprint);
                if (this.PublisherCertificateObject == null)
                {
                    // The message is stored under the file key because the source is File at this
                    // point.
                    this.RaiseErrorsChanged("PublisherCertificateFile", "Certficate is either invalid or expired");
                }
            }
            // Same fallback for the licensing certificate, with its error recorded under
            // LicensingCertificateFile.
            if (this.LicensingCertificateObject == null && !string.IsNullOrEmpty(Properties.Settings.Default.LicensingStoreCertThumbprint))
            {
                this.LicensingCertificateObject = GetCertificateFromStore2(Properties.Settings.Default.LicensingStoreCertThumbprint);
                if (this.LicensingCertificateObject == null)
                {
                    this.RaiseErrorsChanged("LicensingCertificateFile", "Certficate is either invalid or expired");
                }
            }
        }

        /// <summary>
        /// Add Certificates to Publishing Store
        /// </summary>
        private void AddCertificatesToPublisherStore()
        {
            // The current user's personal store is opened without being created if missing, and
            // only certificates with a private key are kept because only those can sign. ToList
            // materializes the query before Close, so the list stays usable after the store is
            // closed.
            X509Store x509 = new X509Store("MY", StoreLocation.CurrentUser);
            x509.Open(OpenFlags.OpenExistingOnly);
            this.StoredPublisherCertificates = x509.Certificates.OfType<X509Certificate2>().Where(x => x.HasPrivateKey).ToList();
            x509.Close();
        }

        /// <summary>
        /// Add Certificates to licensing Store
        /// </summary>
        private void AddCertificatesToLicensingStore()
        {
            // Same query as the publisher list, so both stored lists start with the same
            // certificates; ToList again runs before Close.
            X509Store x509 = new X509Store("MY", StoreLocation.CurrentUser);
            x509.Open(OpenFlags.OpenExistingOnly);
            this.StoredLicensingCertificates =
                x509.Certificates.OfType<X509Certificate2>().Where(x => x.HasPrivateKey).ToList();
                x509.Close();
        }

        /// <summary>
        /// Get certificate from store
        /// </summary>
        /// <param name="thumbPrint">thumbprint to look for</param>
        /// <returns>certificate object if one is found</returns>
        internal static X509Certificate2 GetCertificateFromStore2(string thumbPrint)
        {
            // The single-argument constructor uses the current user location, the same one the two
            // Add methods list from, so a thumbprint saved from either list can be found again.
            var store = new X509Store("MY");
            try
            {
                store.Open(OpenFlags.ReadOnly);
                // A match needs a private key, an exact ordinal match on the thumbprint string and
                // the local time inside the validity window, inclusive at both ends. A certificate
                // whose NotAfter passed an hour ago fails, so an expired certificate whose
                // thumbprint was saved is never restored.
                X509Certificate2[] col = store.Certificates.OfType<X509Certificate2>().Where(x => x.HasPrivateKey && x.Thumbprint == thumbPrint && DateTime.Now.CompareTo(x.NotBefore) >= 0 && DateTime.Now.CompareTo(x.NotAfter) <= 0).ToArray();
                if (col.Length > 0)
                {
                    // With several matches only the first in store order is returned.
                    return col[0];
                }
            }
            finally
            {
                // Close runs in finally, so the store is released whether the query returns a
                // match, finds none or throws; an exception still reaches the caller.
                store.Close();
            }

            // Null means no certificate passed every condition.
            return null;
        }

        /// <summary>
        /// Gets or sets certificate information
        /// </summary>
        public CertificateSource LicCertificateSource
        {
            get
            {
                return this.licCertificateSource;
            }

            set
            {
                // Assigning the current value does nothing; a change reruns UpdateModel, which
                // rechecks both the licensing and the publisher selection in one pass, not only
                // the one whose source changed.
                if (value != this.licCertificateSource)
                {
                    this.licCertificateSource = value;
                    this.RaisePropertyChanged("LicCertificateSource");
                    this.UpdateModel();
                }
            }
        }

        /// <summary>
        /// Gets or sets certificate information
        /// </summary>
        public CertificateSource PubCertificateSource
        {
            get
            {
                return this.pubCertificateSource;
            }

            set
            {
                if (value != this.pubCertificateSource)
                {
                    this.pubCertificateSource = value;
                    this.RaisePropertyChanged("PubCertificateSource");
                    this.UpdateModel();
                }
            }
        }

        /// <summary>
        /// Gets or sets certificate information
        /// </summary>
        public string PublisherCertificateFile
        {
            get
            {
                return this.publisherCertificateFile;
            }

            set
            {
                // A new path reloads the file at once with whatever password is set then; if the
                // password arrives later, its setter triggers the reload again.
                if (value != this.publisherCertificateFile)
                {
                    this.publisherCertificateFile = value;
                    this.RaisePropertyChanged("PublisherCertificateFile");
                    this.UpdateModel();
                }
            }
        }

        /// <summary>
        /// Gets or sets certificate information
        /// </summary>
        public SecureString PublisherCertificatePassword
        {
            get
            {
                return this.publisherCertificatePassword;
            }

            set
            {
                // SecureString is compared by reference, so every new instance counts as a change
                // and reloads the file, even when it holds the same characters.
                if (value != this.publisherCertificatePassword)
                {
                    this.publisherCertificatePassword = value;
                    this.RaisePropertyChanged("PublisherCertificatePassword");
                    this.UpdateModel();
                }
            }
        }

        /// <summary>
        /// Gets or sets certificate information
        /// </summary>
        public string LicensingCertificateFile
        {
            get
            {
                return this.licensingCertificateFile;
            }

            set
            {
                if (value != this.licensingCertificateFile)
                {
                    this.licensingCertificateFile = value;
                    this.RaisePropertyChanged("LicensingCertificateFile");
                    this.UpdateModel();
                }
            }
        }

        /// <summary>
        /// Gets or sets certificate information
        /// </summary>
        public SecureString LicensingCertificatePassword
        {
            get
            {
                return this.licensingCertificatePassword;
            }

            set
            {
                if (value != this.licensingCertificatePassword)
                {
                    this.licensingCertificatePassword = value;
                    this.RaisePropertyChanged("LicensingCertificatePassword");
                    this.UpdateModel();
                }
            }
        }

        /// <summary>
        /// Gets or sets certificate information
        /// </summary>
        public IEnumerable<X509Certificate2> StoredPublisherCertificates
        {
            get
            {
                return this.storedPublisherCerts;
            }

            set
            {
                // Unlike the other setters there is no equality check, so every assignment raises
                // a change notification and reruns UpdateModel.
                this.storedPublisherCerts = value;
                this.RaisePropertyChanged("StoredPublisherCertificates");
                this.UpdateModel();
            }
        }

        /// <summary>
        /// Gets or sets certificate information
        /// </summary>
        public IEnumerable<X509Certificate2> StoredLicensingCertificates
        {
            get
            {
                return this.storedLicensingCerts;
            }

            // The setter is private, so only this class replaces the licensing list, while the
            // publisher list can be set from outside.
            private set
            {
                this.storedLicensingCerts = value;
                this.RaisePropertyChanged("StoredLicensingCertificates");
                this.UpdateModel();
            }
        }

        /// <summary>
        /// Gets or sets certificate information
        /// </summary>
        public X509Certificate2 PublisherCertificateObject
        {
            get
            {
                return this.pubCert;
            }

            set
            {
                // Setting the object does not run UpdateModel, so a certificate picked from a
                // store list is neither checked nor saved until UpdateModel or
                // SavePublisherStoreSelection runs. Equality here is by reference.
                if (value != this.pubCert)
                {
                    this.pubCert = value;
                    this.RaisePropertyChanged("PublisherCertificateObject");
                }
            }
        }

        /// <summary>
        /// Gets or sets certificate information
        /// </summary>
        public X509Certificate2 LicensingCertificateObject
        {
            get
            {
                return this.licCert;
            }

            set
            {
                // As with the publisher object, assignment only notifies; checks and thumbprint
                // saving happen in UpdateModel and SaveLicenseStoreSelection.
                if (value != this.licCert)
                {
                    this.licCert = value;
                    this.RaisePropertyChanged("LicensingCertificateObject");
                }
            }
        }

        /// <summary>
        /// Gets or sets time stamp server information
        /// </summary>
        public string TimestampServerUrl
        {
            get
            {
                return this.timestampserver;
            }

            set
            {
                if (value != this.timestampserver)
                {
                    this.timestampserver = value;
                    this.RaisePropertyChanged("TimestampServerUrl");

                    // A null or empty URL counts as valid and clears any earlier error; anything
                    // else must parse as an absolute URI, so text such as server/stamp gets an
                    // error while still being stored.
                    if (!string.IsNullOrEmpty(timestampserver) && !Uri.IsWellFormedUriString(this.timestampserver, UriKind.Absolute))
                    {
                        this.RaiseErrorsChanged("TimestampServerUrl", "Invalid URL format");
                    }
                    else
                    {
                        this.ClearErrors("TimestampServerUrl");
                    }
                }
            }
        }

        /// <summary>
        /// method to open the file path for publisher certificates
        /// </summary>
        public void OnOpenPublisherCertificatePath()
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            // Only .pfx files are offered, matching the file-plus-password loading in UpdateModel.
            openFileDialog.Filter = "Certificate files (.pfx)|*.pfx";
            if (!string.IsNullOrEmpty(Properties.Settings.Default.PublisherCertFilePath))
            {
                // The start folder is the saved path up to and including its last backslash:
                // C:\certs\pub.pfx gives index 8 and folder C:\certs\. A path with no backslash
                // gives index -1, so Substring(0, 0) yields an empty folder.
                var lastCharacterIndex = Properties.Settings.Default.PublisherCertFilePath.LastIndexOf("\\");
                var selectedDir = Properties.Settings.Default.PublisherCertFilePath.Substring(0, lastCharacterIndex + 1);

                openFileDialog.InitialDirectory = selectedDir;
            }
            
            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancel, which leaves the current path untouched.
            if (openFileDialog.ShowDialog() == true)
            {
                this.PublisherCertificateFile = openFileDialog.FileName;
            }
            // The current path is saved even after a cancel, so the setting mirrors the property;
            // Reload then re-reads the values just saved.
            Properties.Settings.Default.PublisherCertFilePath = this.PublisherCertificateFile;
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Reload();
        }

        /// <summary>
        /// method to open the file path for licensing certificates
        /// </summary>
        public void OnOpenLicenseCertificatePath()
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Certificate files (.pfx)|*.pfx";

            if (!string.IsNullOrEmpty(Properties.Settings.Default.LicensingCertFilePath))
            {
                // Same start-folder rule as the publisher dialog: everything up to the last
                // backslash, or an empty folder when there is none.
                var lastCharacterIndex = Properties.Settings.Default.LicensingCertFilePath.LastIndexOf("\\");
                var selectedDir = Properties.Settings.Default.LicensingCertFilePath.Substring(0, lastCharacterIndex + 1);

                openFileDialog.InitialDirectory = selectedDir;

            }

            if (openFileDialog.ShowDialog() == true)
            {
                this.LicensingCertificateFile = openFileDialog.FileName;
            }
            Properties.Settings.Default.LicensingCertFilePath = this.LicensingCertificateFile;
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Reload();
        }

        /// <summary>
        /// Updates the settings stored in the model
        /// </summary>
        public void UpdateModel()
        {
            // check the for errors
            if (this.PubCertificateSource == CertificateSource.File)
            {
                // With the File source a path that is null, empty or whitespace means nothing is
                // chosen, so the else branch nulls the object and clears both errors. When the
                // source is None neither publisher branch runs and its object and errors are left
                // as they are.
                if (!string.IsNullOrWhiteSpace(this.PublisherCertificateFile))
                {
                    X509Certificate2 certificate;
                    try
                    {
                        // Old errors are cleared before the load so that a successful load leaves
                        // none, while a failure below writes fresh ones.
                        this.ClearErrors("PublisherCertificateFile");
                        this.ClearErrors("PublisherCertificatePassword");
                        // Loading throws for a wrong password or an unreadable file; the catch
                        // stores the same message under both keys because the exception does not
                        // tell which field caused it, and nulls the local so the window check is
                        // skipped.
                        this.PublisherCertificateObject = certificate = new X509Certificate2(this.PublisherCertificateFile, this.PublisherCertificatePassword);
                    }
                    catch (Exception ex)
                    {
                        this.RaiseErrorsChanged("PublisherCertificateFile", ex.Message);
                        this.RaiseErrorsChanged("PublisherCertificatePassword", ex.Message);
                        this.PublisherCertificateObject = certificate = null;
                    }

                    if (certificate != null)
                    {
                        // The window is checked against local time: a certificate whose NotAfter
                        // was yesterday, or whose NotBefore is tomorrow, is rejected and the
                        // property set back to null, so an expired file never stays selected.
                        if (certificate.NotAfter < DateTime.Now || certificate.NotBefore > DateTime.Now)
                        {
                            this.RaiseErrorsChanged("PublisherCertificateFile", "Certficate is either invalid or expired");
                            this.PublisherCertificateObject = null;
                        }
                    }
                }
                else
                {
                    this.PublisherCertificateObject = null;
                    this.ClearErrors("PublisherCertificateFile");
                    this.ClearErrors("PublisherCertificatePassword");
                }
            }
            else if (this.PubCertificateSource == CertificateSource.Store)
            {
                this.ClearErrors("PublisherCertificateObject");
                if (this.PublisherCertificateObject != null)
                {
                    if (this.PublisherCertificateObject != null)
                    {
                        // In the Store branch a certificate outside its window gets an error under
                        // PublisherCertificateObject but stays selected.
                        if (this.PublisherCertificateObject.NotAfter < DateTime.Now || this.PublisherCertificateObject.NotBefore > DateTime.Now)
                        {
                            this.RaiseErrorsChanged("PublisherCertificateObject", "Certficate is either invalid or expired");
                        }
                    }
                    // Each UpdateModel run with a store selection writes its thumbprint, even for
                    // an expired certificate, which GetCertificateFromStore2 will then refuse at
                    // the next start because it also checks the window.
                    Properties.Settings.Default.PublisherStoreCertThumbprint = this.PublisherCertificateObject.Thumbprint;
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Reload();
                }
                else
                {
                    // The object is already null here; the file and password errors are cleared so
                    // messages left from a File selection do not linger after switching to the
                    // store.
                    this.PublisherCertificateObject = null;
                    this.ClearErrors("PublisherCertificateFile");
                    this.ClearErrors("PublisherCertificatePassword");
                }
            }

            // The licensing certificate goes through the same steps, independent of the publisher
            // result, with its own file, password and error keys.
            if (this.LicCertificateSource == CertificateSource.File)
            {
                if (!string.IsNullOrWhiteSpace(this.LicensingCertificateFile))
                {
                    X509Certificate2 certificate;

                    try
                    {
                        this.ClearErrors("LicensingCertificateFile");
                        this.ClearErrors("LicensingCertificatePassword");
                        this.LicensingCertificateObject = certificate = new X509Certificate2(this.LicensingCertificateFile, this.LicensingCertificatePassword);

                    }
                    catch (Exception ex)
                    {
                        this.RaiseErrorsChanged("LicensingCertificateFile", ex.Message);
                        this.RaiseErrorsChanged("LicensingCertificatePassword", ex.Message);
                        this.LicensingCertificateObject = certificate = null;
                    }

                    if (certificate != null)
                    {
                        if (certificate.NotAfter < DateTime.Now || certificate.NotBefore > DateTime.Now)
                        {
                            this.RaiseErrorsChanged("LicensingCertificateFile", "Certficate is either invalid or expired");
                            this.LicensingCertificateObject = null;
                        }
                    }
                }
                else
                {
                    this.LicensingCertificateObject = null;
                    this.ClearErrors("LicensingCertificateFile");
                    this.ClearErrors("LicensingCertificatePassword");
                }
            }
            else if (this.LicCertificateSource == CertificateSource.Store)
            {
                this.ClearErrors("LicensingCertificateObject");
                if (this.LicensingCertificateObject != null)
                {
                    if (this.LicensingCertificateObject != null)
                    {
                        if (this.LicensingCertificateObject.NotAfter < DateTime.Now || this.LicensingCertificateObject.NotBefore > DateTime.Now)
                        {
                            this.RaiseErrorsChanged("LicensingCertificateObject", "Certficate is either invalid or expired");
                        }
                    }
                    Properties.Settings.Default.LicensingStoreCertThumbprint = this.LicensingCertificateObject.Thumbprint;
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Reload();
                }
                else
                {
                    // As in the publisher case, switching to an empty store selection drops
                    // leftover file and password errors.
                    this.LicensingCertificateObject = null;
                    this.ClearErrors("LicensingCertificateFile");
                    this.ClearErrors("LicensingCertificatePassword");
                }
            }
        }

        /// <summary>
        /// clear errors from validation dictionary
        /// </summary>
        /// <param name="propertyName">associated property name</param>
        private void ClearErrors(string propertyName)
        {
            // Raising only when an entry exists keeps ErrorsChanged quiet for properties that had
            // no error.
            if (this.validationErrors.ContainsKey(propertyName))
            {
                this.RaiseErrorsChanged(propertyName, null);
            }
        }

        /// <summary>
        /// Add to Validation dictionary
        /// </summary>
        /// <param name="propertyName">Associated Property Name</param>
        /// <param name="message">Error message to add</param>
        private void RaiseErrorsChanged(string propertyName, string message)
        {
            // Each property keeps at most one message: a non-empty message overwrites the previous
            // one, so when two failures hit the same key only the last stays. A null or empty
            // message removes the entry instead.
            if (!string.IsNullOrEmpty(message))
            {
                this.validationErrors[propertyName] = message;
            }
            else if (this.validationErrors.ContainsKey(propertyName))
            {
                this.validationErrors.Remove(propertyName);
            }

            // The event fires on every call, including one that stores a message identical to the
            // current one, so bound views query GetErrors again each time.
            if (this.ErrorsChanged != null)
            {
                this.ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// gets the associated error string for a property name
        /// </summary>
        /// <param name="propertyName">associated property name</param>
        /// <returns>error message</returns>
        public IEnumerable GetErrors(string propertyName)
        {
            // Returns a one-element array with the stored message, or an empty array when the name
            // has no entry.
            return this.validationErrors.ContainsKey(propertyName) ? new[] { this.validationErrors[propertyName] } : Array.Empty<string>();
        }

        /// <summary>
        /// Gets value and returns if there are errors present in validation dictionary
        /// </summary>
        public bool HasErrors
        {
            get
            {
                // True while any property has a stored message, bound to a view or not.
                return this.validationErrors.Count > 0;
            }
        }

        /// <summary>
        /// Certificate source
        /// </summary>
        public enum CertificateSource
        {
            /// <summary>
            /// No certificate source
            /// </summary>
            None = 0,

            /// <summary>
            /// Certificate file
            /// </summary>
            File = 1,

            /// <summary>
            /// Certificate store
            /// </summary>
            Store = 2
        }

        /// <summary>
        /// dialog closing event
        /// </summary>
        internal void SavePublisherStoreSelection()
        {
            // check the for errors
            if (this.PubCertificateSource == CertificateSource.File)
            {
                // For the File source this only rechecks the already loaded certificate against
                // the current time, so one that expired after loading is dropped with an error
                // under the file key; nothing is reloaded from disk.
                if (!string.IsNullOrWhiteSpace(this.PublisherCertificateFile))
                {
                    if (this.PublisherCertificateObject != null)
                    {
                        // The key cleared here is PublisherCertificateObject, while a new error
                        // goes to PublisherCertificateFile, so an existing message on the file key
                        // stays.
                        this.ClearErrors("PublisherCertificateObject");
                        if (this.PublisherCertificateObject != null)
                        {
                            if (this.PublisherCertificateObject.NotAfter < DateTime.Now || this.PublisherCertificateObject.NotBefore > DateTime.Now)
                            {
                                this.RaiseErrorsChanged("PublisherCertificateFile", "Certficate is either invalid or expired");
                                this.PublisherCertificateObject = null;
                            }
                        }
                    }
                }
            }
            else if (this.PubCertificateSource == CertificateSource.Store)
            {
                // For the Store source an out-of-window certificate stays selected and the result
                // is reported through the public invalidPublishingCertObject flag, which keeps its
                // previous value when no certificate is selected or the source is File.
                this.ClearErrors("PublisherCertificateObject");
                if (this.PublisherCertificateObject != null)
                {
                    if (this.PublisherCertificateObject != null)
                    {
                        if (this.PublisherCertificateObject.NotAfter < DateTime.Now || this.PublisherCertificateObject.NotBefore > DateTime.Now)
                        {
                            this.RaiseErrorsChanged("PublisherCertificateObject", "Certficate is either invalid or expired");
                            this.invalidPublishingCertObject = true;
                        }
                        else
                        {
                            this.invalidPublishingCertObject = false;
                        }
                    }
                }
            }
            // Only a certificate chosen from the store is saved as the store thumbprint.
            if (this.PubCertificateSource == CertificateSource.Store && this.PublisherCertificateObject != null)
            {
                // The thumbprint is saved even when the flag was just set to true.
                Properties.Settings.Default.PublisherStoreCertThumbprint = this.PublisherCertificateObject.Thumbprint;
                Properties.Settings.Default.Save();
                Properties.Settings.Default.Reload();
            }
        }

        /// <summary>
        /// dialog closing event
        /// </summary>
        internal void SaveLicenseStoreSelection()
        {
            // check the for errors
            if (this.LicCertificateSource == CertificateSource.File)
            {
                // The licensing checks mirror the publisher ones: File rechecks the loaded object,
                // Store sets invalidLicensingCertObject, and a store selection persists its
                // thumbprint.
                if (!string.IsNullOrWhiteSpace(this.LicensingCertificateFile))
                {
                    if (this.LicensingCertificateObject != null)
                    {
                        this.ClearErrors("LicensingCertificateObject");
                        if (this.LicensingCertificateObject != null)
                        {
                            if (this.LicensingCertificateObject.NotAfter < DateTime.Now || this.LicensingCertificateObject.NotBefore > DateTime.Now)
                            {
                                this.RaiseErrorsChanged("LicensingCertificateFile", "Certficate is either invalid or expired");
                                this.LicensingCertificateObject = null;
                            }
                        }
                    }
                }
            }
            else if (this.LicCertificateSource == CertificateSource.Store)
            {
                this.ClearErrors("LicensingCertificateObject");
                if (this.LicensingCertificateObject != null)
                {
                    if (this.LicensingCertificateObject != null)
                    {
                        if (this.LicensingCertificateObject.NotAfter < DateTime.Now || this.LicensingCertificateObject.NotBefore > DateTime.Now)
                        {
                            this.RaiseErrorsChanged("LicensingCertificateObject", "Certficate is either invalid or expired");
                            this.invalidLicensingCertObject = true;
                        }
                        else
                        {
                            this.invalidLicensingCertObject = false;
                        }
                    }
                }
            }
            // As in the publisher case, only a store selection is saved as the thumbprint.
            if (this.LicCertificateSource == CertificateSource.Store && this.LicensingCertificateObject != null)
            {
                Properties.Settings.Default.LicensingStoreCertThumbprint = this.LicensingCertificateObject.Thumbprint;
                Properties.Settings.Default.Save();
                Properties.Settings.Default.Reload();
            }
        }

        /// <summary>
        /// Gets a value indicating whether a licensing certificate is needed
        /// </summary>
        public bool LicensingCertificateSelection
        {
            get
            {
                // Only product ids beginning with open. make this false: open.tool needs no
                // licensing certificate, abc.tool does. The value is computed on each read and
                // raises no change notification, so bindings see a new product id only when they
                // read again.
                return !this.productDetails.ProductId.StartsWith("open.");
            }
        }

        /// <summary>
        /// Gets or sets certificate information
        /// </summary>
        public ProductDetailsViewModel ProductDetails
        {
            get
            {
                return this.productDetails;
            }

            set
            {
                // Replacing the product details does not notify LicensingCertificateSelection,
                // which reads from this field.
                if (value != this.productDetails)
                {
                    this.productDetails = value;
                    this.RaisePropertyChanged("ProductDetails");
                }
            }
        }
    }
}
