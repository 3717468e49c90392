// Command line Utility to Generate Robot Studio Add-in and RobotWare Add-in

using System;
using System.IO;
using System.Collections.Generic;
using DRAVEVIO.Robotics.RWAddinCreator;
using DRAVEVIO.Robotics.RWAddinCreator.ViewModels;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Reflection;
using DRAVEVIO.Robotics.RIM;


namespace DRAVEVIO.Robotics.Packaging.CommandLine
{
    /// <summary>
    /// Main splits "-key:value" arguments into the shared static dictionary, loads the project file
    /// into a view model, and applies certificate, version and output options to that model before
    /// building the package; the helpers share the static fields below and write into
    /// applicationViewModel, so they can only run after Main has created it.
    /// </summary>
    public class APTCommandLine
    {
        /// <summary>
        /// The licensing certificate, set by one of the two licensing setters; the signed build is
        /// taken only when both this and pubCert are non-null.
        /// </summary>
        static X509Certificate2 licCert = null;
        /// <summary>
        /// The publisher certificate, set from the certificate store by thumbprint or from a file;
        /// it is paired with licCert for the signed build.
        /// </summary>
        static X509Certificate2 pubCert = null;
        /// <summary>
        /// Maps lower-cased switch names to their values; Main creates it before parsing because
        /// ParseCommandLineArguments only calls Add on it.
        /// </summary>
        static Dictionary<string, string> parameters = null;
        /// <summary>
        /// Chosen by Main from -outputfolder or the project folder, passed to the build, and
        /// combined with the returned file name in the success message.
        /// </summary>
        static string outputFolder = string.Empty;
        /// <summary>
        /// Created from the project file; both certificate setters write into its
        /// CertificateViewModel, so it must exist before they are called.
        /// </summary>
        static ApplicationViewModel applicationViewModel = null;

        /// <summary>
        /// Main Function which starts execution of this application
        /// </summary>
        /// <param name="args">Argument provided in command-line</param>
        [STAThread]
        private static void Main(string[] args)
        {
            // Any exception from loading, parsing, signing or building ends up in the catch below,
            // which prints it, so the method returns normally after a failure.
            try
            {
                parameters = new Dictionary<string, string>();
                // With no arguments the help text is the only output.
                if (args.Length < 1)
                {
                    DisplayHelpText();
                    return;
                }

                // A switch repeated on the command line, such as "-version:1.0 -version:2.0",
                // makes the dictionary Add throw, and the error is reported by the catch below.
                ParseCommandLineArguments(args);

                // "-h" is stored by the parser's default branch with an empty value; its presence
                // alone shows help, even when other switches are given.
                if (parameters.Keys.Contains("-h"))
                {
                    DisplayHelpText();
                    return;
                }

                // Only the two build calls assign this; every other path returns before the
                // success message reads it.
                string rwaFile;
                if (parameters.Keys.Contains("-projectfilename"))
                {
                    // Step 1: Open .rpkproj file
                    string projectFileName = parameters["-projectfilename"];
                    // A relative project path is checked against the current working directory.
                    if (!File.Exists(projectFileName))
                    {
                        Console.WriteLine("Given project file {0} doesn't exist, Cannot continue to generate add-in", projectFileName);
                        return;
                    }
                    // The project is loaded before the certificate setters run, because they
                    // assign into this view model.
                    applicationViewModel = new ApplicationViewModel(parameters["-projectfilename"]);

                    // Step 2:  Create Code signing objects
                    if (parameters.Keys.Contains("-pubcertthumbprint") ||
                        parameters.Keys.Contains("-pubcertfile") ||
                        parameters.Keys.Contains("-pubcertfilepassword"))
                    {
                        // A thumbprint takes precedence: when both a thumbprint and a file are
                        // given, the file is not read.
                        if (parameters.Keys.Contains("-pubcertthumbprint"))
                        {
                            SetPublisherCertificateFromThumbPrint(parameters);
                        }
                        else
                        {
                            if (!parameters.Keys.Contains("-pubcertfile") &&
                                parameters.Keys.Contains("-pubcertfilepassword"))
                            {
                                //Unexpected state
                                Console.WriteLine("Publisher certificate and password is not provided.");
                                SetPublisherCertificateFromFileAndPassword(parameters);
                            }
                            else
                            {
                                // With -pubcertfile alone, the setter opens the file without a
                                // password.
                                SetPublisherCertificateFromFileAndPassword(parameters);
                            }
                        }
                    }

                    // The licensing certificate is resolved only when at least one publisher
                    // switch is present; otherwise licCert stays null and the signed path below is
                    // not taken.
                    if (parameters.Keys.Contains("-pubcertthumbprint") ||
                        parameters.Keys.Contains("-pubcertfile") ||
                        parameters.Keys.Contains("-pubcertfilepassword"))
                    {
                        // As for the publisher, a licensing thumbprint is preferred over a
                        // licensing file.
                        if (parameters.Keys.Contains("-liccertthumbprint"))
                        {
                            SetLicensingCertificateThumbPrint(parameters);
                        }
                        else
                        {
                            if (!parameters.Keys.Contains("-liccertfile") &&
                                parameters.Keys.Contains("-liccertfilepassword"))
                            {
                                //Unexpected switch
                                Console.WriteLine("Licensing certificate and password is not provided.");
                                SetLicensingCertificateFileAndPassword(parameters);
                            }
                            else
                            {
                                SetLicensingCertificateFileAndPassword(parameters);
                            }
                        }
                    }

                    //Step 3: Implement actions from commandline arguments
                    if (parameters.Keys.Contains("-autoincrement"))
                    {
                        // Manifest version "2.0" keeps a semantic version string; any other
                        // manifest uses System.Version, which the project view model's constructor
                        // has already incremented before naming the payload root folder.
                        if (applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.ProductManifestVersion == "2.0")
                        {
                            // Example: a current version with Major 1, Minor 4 and Patch 2 gives a
                            // new version with Patch 3, keeping its pre-release and build parts.
                            var currentversion = new SemanticVersion(applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.VersionFormatted);
                            var newversion = new SemanticVersion(currentversion.Major, currentversion.Minor, currentversion.Patch + 1, currentversion.PreRelease, currentversion.Build);
                            applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.VersionFormatted = newversion.ToString();
                            // VersionName is the same version with the build metadata left out,
                            // while VersionFormatted keeps it.
                            applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.VersionName = new SemanticVersion(newversion.Major, newversion.Minor, newversion.Patch, newversion.PreRelease, "").ToString();
                        }
                    }

                    // This runs after auto-increment, so on a "2.0" manifest a valid -version
                    // replaces the incremented value.
                    if (parameters.Keys.Contains("-version"))
                    {
                        if (applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.ProductManifestVersion == "2.0")
                        {
                            SemanticVersion semanticVersion = default(SemanticVersion);
                            // When parsing fails, VersionFormatted and VersionName keep their
                            // current values, including any auto-increment already applied.
                            if (SemanticVersion.TryParse(parameters["-version"],out semanticVersion))
                            {
                                applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.VersionFormatted = parameters["-version"];
                                // Remove the build metadata from the semantic version
                                applicationViewModel.ProjectViewModel.ProjectModel.ProductManifest.Product.VersionName = new SemanticVersion(semanticVersion.Major, semanticVersion.Minor,semanticVersion.Patch, semanticVersion.PreRelease, "").ToString();
                            }
                            else 
                            {
                                Console.WriteLine("Provided version is not in correct semantic version format, original version restored. ");
                            }
                        }
                        else
                        {
                            // The project view model's constructor has already set a valid
                            // System.Version.
                            System.Version parsedVersion = null;
                            if (!System.Version.TryParse(parameters["-version"], out parsedVersion))
                            {
                                Console.WriteLine("Provided version is not in correct string format, original version restored. ");
                            }
                        }
                    }

                    if (parameters.Keys.Contains("-outputfolder"))
                    {
                        // An empty value, as in "-outputfolder:", falls back to the project
                        // folder, the same as omitting the switch.
                        outputFolder = !string.IsNullOrEmpty(parameters["-outputfolder"])
                                            ? parameters["-outputfolder"]
                                            : applicationViewModel.ProjectViewModel.ProjectFolder;
                    }
                    else
                    {
                        outputFolder = applicationViewModel.ProjectViewModel.ProjectFolder;
                    }

                    // Step 4: Generate add-in from the model as the desktop build updates it, so the
                    // package references name the package that is written.
                    if (!applicationViewModel.ProjectViewModel.ProductManifestViewModel.UpdateModel())
                    {
                        // When UpdateModel returns false, nothing is built and this method prints
                        // no message.
                        return;
                    }

                    // The value must equal "True" ignoring case; any other value, for example
                    // "-isopenaddin:false", goes to the signed-build check instead.
                    if (parameters.Keys.Contains("-isopenaddin") &&
                             string.Compare(parameters["-isopenaddin"], "True", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // StartsWith here is case-sensitive, so "open.tool" passes and "Open.tool"
                        // does not.
                        if (applicationViewModel.ProjectViewModel.ProductManifestViewModel.ProductDetailsViewModel.ProductId.StartsWith("open."))
                        {
                            // The open add-in is built with no certificates, no timestamp URL and
                            // false as the last argument; the result is a file name that is later
                            // joined with outputFolder.
                            rwaFile = applicationViewModel.ProjectViewModel.ProjectModel.BuildAndPublishPackage(outputFolder, null, null, null, false);
                        }
                        else
                        {
                            Console.WriteLine("Cannot create add-in, an open add-in should start the product Id with 'open' prefix.");
                            return;
                        }
                    }
                    else if (pubCert != null && licCert != null)
                    {
                        // Without -timestampurl the package is signed without a timestamp.
                        rwaFile = applicationViewModel.ProjectViewModel.ProjectModel.BuildAndPublishPackage(outputFolder, pubCert, licCert, parameters.ContainsKey("-timestampurl") ? parameters["-timestampurl"] : null, true);
                    }
                    else
                    {
                        // This is reached when the open add-in is not requested and one or both
                        // certificates are missing.
                        Console.WriteLine("Signing information/certificate are not correct, provide correct information to proceed" + Environment.NewLine +
                                "If an open add-in generation is intended, please use commandline argument '-isopenaddin:True' ");
                        return;
                    }

                }
                else
                {
                    // Without -projectfilename there is nothing to load, so the run ends before
                    // any certificate is read.
                    Console.WriteLine("No project file is provided, please provide project file to generate add-in. " + Environment.NewLine);
                    return;
                }

                // Path.Combine returns rwaFile unchanged if it is already a rooted path.
                Console.WriteLine("Add-in generated successfully at \"{0}\". " + Environment.NewLine, Path.Combine(outputFolder, rwaFile));
            }
            catch (Exception ex)
            {
                // The stack trace is printed together with the message, and no exit code is set.
                Console.WriteLine("Add-in couldn't be generated due to error." + Environment.NewLine +
                                    ex.Message + Environment.NewLine +
                                    ex.StackTrace);
            }
        }

        /// <summary>
        /// Display help text for Application
        /// </summary>
        private static void DisplayHelpText()
        {
            // The entry assembly must carry an informational version attribute; without one, the
            // [0] index below throws, and Main's catch reports it.
            var informationalVersion = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)
                                    as AssemblyInformationalVersionAttribute[];
            string splashMessage = "RobotWare Add-in Packaging Tool CLI (" + informationalVersion[0].InformationalVersion + ")" + Environment.NewLine + Environment.NewLine;
            // The parser splits each argument at its colons, so a switch and its value must be
            // joined by a colon rather than a space.
            string options = "Options (argument and its value shall be separated by a colon):" + Environment.NewLine +
                             "  -h                     Displays help text for APT commandline switches." + Environment.NewLine +
                             "  -projectfilename       Project file name." + Environment.NewLine +
                             "  -pubcertfile           Publisher signing certificate file." + Environment.NewLine +
                             "  -pubcertfilepassword   Password for publisher certificate." + Environment.NewLine +
                             "  -liccertfile           Licensing signing certificate file." + Environment.NewLine +
                             "  -liccertfilepassword   Password for licensing certificate." + Environment.NewLine +
                             "  -liccertthumbprint     Thumbprint of licensing certificate in certificate store." + Environment.NewLine +
                             "  -pubcertthumbprint     Thumbprint of publisher certificate in certificate store." + Environment.NewLine +
                             "  -timestampurl          Timestamp server URL for code signing." + Environment.NewLine +
                             "  -outputfolder          Location to place the generated output." + Environment.NewLine +
                             "  -isopenaddin           Generates an open add-in when set to true." + Environment.NewLine +
                             "  -version               Changes the version of the generated product." + Environment.NewLine +
                             "  -autoincrement         Increments the version of the generated product." + Environment.NewLine;
            string example = "Examples:" + Environment.NewLine +
                             "    APTCommandLine -projectfilename:ProjectFile.rpkproj -outputfolder:\"c:\\projectoutput\\" + Environment.NewLine +
                             "    APTCommandLine -projectfilename:ProjectFile.rpkproj –pubcertfile:publishercertificate.pfx  –liccertfile:licensecertificate.pfx –timestampurl:http://timestamp.verisign.com/scripts/timestamp.dll -outputfolder:\"c:\\projectoutput\\\"";

            // Both strings end with new lines, so the options and examples print as separate
            // blocks.
            System.Console.WriteLine(splashMessage + options);
            System.Console.WriteLine(example);
        }

        /// <summary>
        /// Rejoins every piece after the first with colons, restoring colons that belonged to the
        /// value: "-outputfolder:c:\out" splits into "-outputfolder", "c" and "\out" and yields
        /// "c:\out", while a bare "-h" yields an empty string.
        /// </summary>
        private static string GetConsolidatedString(string[] stringArray)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 1; i < stringArray.Length; i++)
            {
                sb.Append(stringArray[i]);
                if (i < stringArray.Length - 1)
                {
                    sb.Append(":");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Parse all arguments to get meaningful parameters
        /// </summary>
        /// <param name="arguments"></param>
        private static void ParseCommandLineArguments(string[] arguments)
        {
            // Each argument is handled alone, so a value containing spaces must arrive as a single
            // argument through shell quoting.
            for (int i = 0; i < arguments.Length; i++)
            {
                // Only the key is lower-cased, so "-ProjectFileName:X" matches while the value
                // keeps its case.
                string key = arguments[i].Split(':')[0].ToLowerInvariant();
                // The value is everything after the first colon, with any further colons kept.
                string value = GetConsolidatedString(arguments[i].Split(':'));
                switch (key)
                {
                    case "-projectfilename":
                        // Add rather than the indexer is used, so a second occurrence of the same
                        // switch throws instead of overwriting the first.
                        parameters.Add(key, !string.IsNullOrEmpty(value) ? value : string.Empty);
                        break;
                    case "-pubcertfile":
                        parameters.Add(key, !string.IsNullOrEmpty(value) ? value : string.Empty);
                        break;
                    case "-pubcertname":
                        parameters.Add(key, !string.IsNullOrEmpty(value) ? value : string.Empty);
                        break;
                    case "-liccertfile":
                        parameters.Add(key, !string.IsNullOrEmpty(value) ? value : string.Empty);
                        break;
                    case "-liccertname":
                        parameters.Add(key, !string.IsNullOrEmpty(value) ? value : string.Empty);
                        break;
                    case "-timestampurl":
                        // An empty "-timestampurl:" is given a built-in default server instead of
                        // empty text, so Main passes a non-empty URL whenever the switch appears.
                        parameters.Add(key, !string.IsNullOrEmpty(value) ? value : "http://timestamp.verisign.com/scripts/timstamp.dll");
                        break;
                    case "-outputfolder":
                        parameters.Add(key, !string.IsNullOrEmpty(value) ? value : string.Empty);
                        break;
                    case "-pubcertfilepassword":
                        parameters.Add(key, !string.IsNullOrEmpty(value) ? value : string.Empty);
                        break;
                    case "-liccertfilepassword":
                        parameters.Add(key, !string.IsNullOrEmpty(value) ? value : string.Empty);
                        break;
                    case "-pubcertthumbprint":
                        parameters.Add(key, !string.IsNullOrEmpty(value) ? value : string.Empty);
                        break;
                    case "-liccertthumbprint":
                        parameters.Add(key, !string.IsNullOrEmpty(value) ? value : string.Empty);
                        break;
                    case "-isopenaddin":
                        parameters.Add(key, !string.IsNullOrEmpty(value) ? value : string.Empty);
                        break;
                    case "-version":
                        parameters.Add(key, !string.IsNullOrEmpty(value) ? value : string.Empty);
                        break;
                    case "-autoincrement":
                        parameters.Add(key, !string.IsNullOrEmpty(value) ? value : string.Empty);
                        break;
                    // Unknown keys, including "-h", are stored as well; continue behaves the same
                    // as break here because nothing follows the switch.
                    default:
                        parameters.Add(key, !string.IsNullOrEmpty(value) ? value : string.Empty);
                        continue;
                }
            }
        }
        /// <summary>
        /// Sets the licensing certificate thumbprint.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        private static void SetLicensingCertificateThumbPrint(Dictionary<string, string> parameters)
        {
            if (parameters.Keys.Contains("-liccertthumbprint"))
            {
                // The lookup in the certificate store is left to Utils; whatever it returns is
                // stored as licCert.
                licCert = Utils.GetCertificateFromThumbprint(parameters["-liccertthumbprint"]);
            }

            // The static field and the view model hold the same object, so the later build check
            // and the model agree.
            applicationViewModel.ProjectViewModel.CertificateViewModel.LicensingCertificateObject = licCert;
        }

        /// <summary>
        /// Sets the publisher certificate thumb print.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        private static void SetPublisherCertificateFromThumbPrint(Dictionary<string, string> parameters)
        {
            if (parameters.Keys.Contains("-pubcertthumbprint"))
            {
                // The lookup in the certificate store is left to Utils; whatever it returns
                // becomes pubCert.
                pubCert = Utils.GetCertificateFromThumbprint(parameters["-pubcertthumbprint"]);
            }

            // Both pubCert and the view model's publisher certificate receive the same object.
            applicationViewModel.ProjectViewModel.CertificateViewModel.PublisherCertificateObject = pubCert;
        }

        /// <summary>
        /// Sets the publisher certificate from file and password.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        private static void SetPublisherCertificateFromFileAndPassword(Dictionary<string, string> parameters)
        {
            // Any failure prints one message and is rethrown, so Main's catch still reports the
            // detail and stops the run.
            try
            {
                if (parameters.Keys.Contains("-pubcertfile") &&
                    parameters.Keys.Contains("-pubcertfilepassword"))
                {
                    // The file and password pair is used when both switches are given; an empty
                    // password value is passed on as empty text.
                    pubCert = new X509Certificate2(parameters["-pubcertfile"],
                                                                   parameters["-pubcertfilepassword"]);
                    pubCert.Verify();
                }
                else if (parameters.Keys.Contains("-pubcertfile"))
                {
                    // Without a password switch the file is opened as is, which suits files that
                    // are not password-protected.
                    pubCert = new X509Certificate2(parameters["-pubcertfile"]);
                    pubCert.Verify();
                }
                else
                {
                    // Neither a file nor a password means no publisher certificate, and the signed
                    // build is then not possible.
                    pubCert = null;
                }

                // The assignment happens only after a successful load, so the view model is not
                // updated on a failure.
                applicationViewModel.ProjectViewModel.CertificateViewModel.PublisherCertificateObject = pubCert;
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // A wrong password or an unreadable certificate file surfaces here as a
                // CryptographicException.
                Console.WriteLine("Given certificates and password does not match.");
                throw;
            }
            catch
            {
                // Other errors, such as a missing file, print the same message before being
                // rethrown.
                Console.WriteLine("Given certificates and password does not match.");
                throw;
            }
        }

        /// <summary>
        /// Sets the licensing certificate file and password.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        private static void SetLicensingCertificateFileAndPassword(Dictionary<string, string> parameters)
        {
            try
            {
                if (parameters.Keys.Contains("-liccertfile") &&
                    parameters.Keys.Contains("-liccertfilepassword"))
                {
                    // As for the publisher, both the file and the password switches select the
                    // password overload.
                    licCert = new X509Certificate2(parameters["-liccertfile"],
                                                            parameters["-liccertfilepassword"]);
                    licCert.Verify();
                }
                else if (parameters.Keys.Contains("-liccertfile"))
                {
                    // A licensing file without a password switch is opened with no password.
                    licCert = new X509Certificate2(parameters["-liccertfile"]);
                    licCert.Verify();
                }
                else
                {
                    // Without a licensing file licCert becomes null, and Main then refuses the
                    // signed build.
                    licCert = null;
                }

                // The view model is updated only after the certificate loads without an exception.
                applicationViewModel.ProjectViewModel.CertificateViewModel.LicensingCertificateObject = licCert;
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // A wrong password or a malformed file arrives here and is rethrown to Main.
                Console.WriteLine("Given certificates and password does not match.");
                throw;
            }
            catch 
            {
                // Any other failure gets the same message and is also rethrown.
                Console.WriteLine("Given certificates and password does not match.");
                throw;
            }
        }
    }
}
