using System;
using System.Linq;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;

namespace SoldeVex
{
    public static class DSVerifier
    {
        private const string X509_EXTENSION_SAN = "2.5.29.17";
        /// <summary>
        /// OID searched for as a critical entry inside the SAN extension, not as a top-level
        /// certificate extension.
        /// </summary>
        private const string X509_EXTENSION_ALLOWED_NAMESPACE = "1.2.840.113549.1.9.26.1";

        #region Static procedures

        /// <summary>
        /// Verifies the digital signature of an XML document.
        /// </summary>
        /// <param name="xmlDoc"></param>
        public static void VerifyXMLSignature(XmlDocument xmlDoc)
        {
            SignedCms signedCms = null;
            byte[] xmlDigest = null;
            
            try
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                // The ds prefix is bound to the root element's namespace, so a Signature element
                // is found only if it shares the root's namespace; the first match anywhere in the
                // tree is used.
                nsmgr.AddNamespace("ds", xmlDoc.DocumentElement.NamespaceURI);
                var signature = (xmlDoc.DocumentElement.SelectSingleNode("//ds:Signature", nsmgr) as XmlElement);

                if (signature == null)
                    throw new DSVerificationFailedException("Document does not contain any signatures.");

                // Create a digest to verify signature
                xmlDigest = DSUtility.GetXMLDigest(xmlDoc);

                // Decode the CMS/PKCS signed document. DSCreator signs an attached message whose
                // content is the document digest; the Signature element's text is PEM-decoded to
                // get the DER CMS block.
                signedCms = new SignedCms();
                signedCms.Decode(DSUtility.PEMDecode(signature.InnerText));

                // false means the signer certificate chain is also validated, not only the
                // signature value; any failure throws and is rewrapped below.
                signedCms.CheckSignature(false);

                // The signed content must be this document's digest, so a document changed after
                // signing is refused.
                if (!signedCms.ContentInfo.Content.SequenceEqual(xmlDigest))
                    throw new DSVerificationFailedException("The document was changed after it was signed.");

                // This only allows a single primary signature
                if (signedCms.SignerInfos.Count > 1)
                    throw new DSVerificationFailedException("Multiple signatures are applied incorrectly: only one primary signature and its counter-signature is allowed.");
            }
            catch (Exception ex)
            {
                // Every failure, including the rule violations thrown above, leaves as
                // DSVerificationFailedException with the original kept as the inner exception.
                throw new DSVerificationFailedException(string.Format("An error occurred while attempting to verify the signature: {0}", ex.Message), ex);
            }
        }

        /// <summary>
        /// Verifies the signature of an XML file.
        /// </summary>
        /// <param name="inputFile"></param>
        public static void VerifyXMLSignature(string inputFile)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver stops Load from fetching external DTDs or entities referenced by the
            // file.
            xmlDoc.XmlResolver = null;
            // Whitespace must be kept because the digest is computed over the document, and
            // dropping it would change the digest and fail verification.
            xmlDoc.PreserveWhitespace = true;
            xmlDoc.Load(inputFile);
            VerifyXMLSignature(xmlDoc);
        }

        /// <summary>
        /// Attempts to verify the signature from an XML document, returning the result.
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public static bool TryVerifyXMLSignature(XmlDocument xmlDoc)
        {
            try
            {
                VerifyXMLSignature(xmlDoc);
            }
            catch (Exception) { return false; }
            return true;
        }

        /// <summary>
        /// Attempts to verify the signature from an XML file, returning the result.
        /// </summary>
        /// <param name="inputFile"></param>
        /// <returns></returns>
        public static bool TryVerifyXMLSignature(string inputFile)
        {
            try
            {
                VerifyXMLSignature(inputFile);
            }
            catch (Exception) { return false; }
            return true;
        }

        /// <summary>
        /// Gets the CMS/PKCS signature from an XML document. Returns null if no signature exists or the signature is invalid (and attempts to extract certificates are thus unreliable).
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public static SignedCms GetXMLSignature(XmlDocument xmlDoc)
        {
            XmlElement signature = null;
            SignedCms signedCms = null;

            try
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                nsmgr.AddNamespace("ds", xmlDoc.DocumentElement.NamespaceURI);
                signature = (xmlDoc.DocumentElement.SelectSingleNode("//ds:Signature", nsmgr) as XmlElement);

                if (signature == null)
                    throw new DSVerificationFailedException("Document does not contain any signatures.");

                // Decode the CMS/PKCS signed document.
                signedCms = new SignedCms();
                signedCms.Decode(DSUtility.PEMDecode(signature.InnerText));
            }
            catch (Exception)
            {
                // Any failure, including a missing Signature element or bad PEM, yields null
                // instead of an exception. The signature is decoded but never checked here, so
                // callers must verify separately before trusting its certificates.
                signedCms = null;
            }

            return signedCms;
        }

        /// <summary>
        /// Gets the CMS/PKCS signature from an XML file. Returns null if no signature exists or the signature is invalid (and attempts to extract certificates are thus unreliable).
        /// </summary>
        /// <param name="inputFile"></param>
        /// <returns></returns>
        public static SignedCms GetXMLSignature(string inputFile)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.PreserveWhitespace = true;
            xmlDoc.Load(inputFile);
            return GetXMLSignature(xmlDoc);
        }

        /// <summary>
        /// Returns a space-separated string containing all namespace patterns allowed for the XML signature.
        /// </summary>
        /// <param name="signature"></param>
        /// <param name="fromCounterSignature">Determines whether we retrieve the allowed namespaces from the primary certificate in the SignedCms, or from the certificates of the counter-signature.</param>
        /// <returns></returns>
        public static string GetAllowedNamespacesFromSignature(SignedCms signature, bool fromCounterSignature)
        {

            // We explicitly find the namespaces from the certificates.
            // This is due to the certificate containing a critical X509Extension that needs separate parsing.

            X509Certificate2 certificate = null;

            if(fromCounterSignature == true)
            {
                // Gets the certificates in the counter signature that have an X509Extension where Oid.Value equals X509_EXTENSION_SAN (SANs), and parses that extension.
                var counterSignerExtensions = signature.SignerInfos[0].CounterSignerInfos.OfType<SignerInfo>().Select(a => a.Certificate).Where(a => a.Extensions.OfType<X509Extension>().Any(b => b.Oid.Value == X509_EXTENSION_SAN)).Select(a => new CertificateExtension(a.Extensions.OfType<X509Extension>().First(b => b.Oid.Value == X509_EXTENSION_SAN)));

                ExtensionEntry namespaceExtension = null;

                // Gets the critical entry with the Oid value X509_EXTENSION_ALLOWED_NAMESPACE from each certificate; more than one such entry is rejected.
                foreach (CertificateExtension extension in counterSignerExtensions)
                {
                    // Only a critical entry with the allowed-namespace OID counts; entries with a
                    // null Value are filtered out first so the Oid lookup cannot dereference null.
                    ExtensionEntry entry = extension.Entries.Where(a => a.Value != null && a.Kind == ExtensionEntryKind.Critical).FirstOrDefault(a => a.Value.Oid.Value == X509_EXTENSION_ALLOWED_NAMESPACE);

                    if (entry == null)
                        continue;

                    if(namespaceExtension == null)
                        namespaceExtension = entry;
                    else
                    {
                        // A second certificate with the entry makes the result ambiguous, so both
                        // are dropped and the method returns null rather than picking one.
                        namespaceExtension = null;
                        break;
                    }
                }

                // If exactly one counter signature certificate has a namespace extension, we use it; otherwise there are no allowed namespaces.
                if (namespaceExtension != null)
                    return DSUtility.Utf8DerDecode(namespaceExtension.Value.RawData);

                // Reached with zero or with two or more counter-signer certificates carrying the
                // entry.
                return null;
            }
            else
                certificate = signature.SignerInfos[0].Certificate;

            // Returns null when the certificate has no SAN extension or the SAN has no critical
            // allowed-namespace entry.
            return GetAllowedNamespacesFromCertificate(certificate);
        }

        /// <summary>
        /// Returns a space-separated string containing all namespace patterns allowed for the certificate.
        /// </summary>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public static string GetAllowedNamespacesFromCertificate(X509Certificate2 certificate)
        {
            // We explicitly find the namespaces from the certificates.
            // This is due to the certificate containing a critical X509Extension that needs separate parsing.

            X509Extension extension = certificate.Extensions.OfType<X509Extension>().FirstOrDefault(a => a.Oid.Value == X509_EXTENSION_SAN);
            if (extension != null)
            {
                CertificateExtension asn = new CertificateExtension(extension);
                // Same selection rule as the counter-signer path: first critical entry with the
                // allowed-namespace OID and a non-null Value.
                ExtensionEntry extensionSequence = asn.Entries.Where(a => a.Value != null && a.Kind == ExtensionEntryKind.Critical).FirstOrDefault(a => a.Value.Oid.Value == X509_EXTENSION_ALLOWED_NAMESPACE);

                if(extensionSequence != null)
                    return DSUtility.Utf8DerDecode(extensionSequence.Value.RawData);
            }

            return null;
        }
        #endregion
    }

    [Serializable()]
    public class SigningDSFailedException : Exception
    {
        public SigningDSFailedException() { }

        public SigningDSFailedException(string message) : base(message) { }

        public SigningDSFailedException(string message, Exception inner) : base(message, inner) { }

        protected SigningDSFailedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable()]
    public class DSVerificationFailedException : Exception
    {
        public DSVerificationFailedException() { }

        public DSVerificationFailedException(string message) : base(message) { }

        public DSVerificationFailedException(string message, Exception inner) : base(message, inner) { }

        protected DSVerificationFailedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
}
