/*
 * Signs XML documents with a CMS (PKCS#7) signature, optionally timestamped and countersigned, and
 * stores it PEM-encoded inside the document's root element. Every SignXML overload ends in the
 * four-argument XmlDocument version. That version calls Sign to build the SignedCms over a digest
 * of the document, then Countersign if a second certificate is given, then SetSignature to write
 * the result into the document. CounterSignXML decodes a signature already stored in the document,
 * adds a countersignature and writes it back through the same SetSignature. File-based overloads
 * load the input with no XmlResolver and save the result through DSUtility.FileSave only after
 * signing succeeds.
 */
using System;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.Pkcs;

namespace SoldeVex
	{
    public static class DSCreator
    {
        public static void SignXML(XmlDocument xmlDoc, X509Certificate2 signingCert)
        {
            SignXML(xmlDoc, signingCert, null, null);
        }
        public static void SignXML(XmlDocument xmlDoc, X509Certificate2 signingCert, Uri timeStampServer)
        {
            SignXML(xmlDoc, signingCert, null, timeStampServer);
        }
        public static void SignXML(XmlDocument xmlDoc, X509Certificate2 signingCert, X509Certificate2 countersignCert)
        {
            SignXML(xmlDoc, signingCert, countersignCert, null);
        }

        /// <summary>
        /// Failures from any of Sign, Countersign or SetSignature are caught below and rethrown as
        /// a SigningDSFailedException, with the original exception kept as the inner exception.
        /// </summary>
        public static void SignXML(XmlDocument xmlDoc, X509Certificate2 signingCert, X509Certificate2 countersignCert, Uri timeStampServer)
        {
            try
            {   //  Sign xmlDoc, with timestamp if timeStampServer not null. 
                SignedCms xmlSig = Sign(xmlDoc, signingCert, timeStampServer);

                //  Countersign, if countersignCert is not null. "Countersign with timestamp" isn't 
                // a meaningful thing to do, so we ignore the timestamp if present and don't bother with it.
                if (countersignCert != null)
                {
                    Countersign(xmlSig, countersignCert);
                }
                //  Add the signature(s) to the XML document.
                SetSignature(xmlDoc, xmlSig);
            }
            catch (Exception ex)
            {
                throw new SigningDSFailedException(string.Format(StringLookup.le(9920), ex.Message), ex);
            }
        }
        public static void SignXML(XmlDocument xmlDoc, string outputFile, X509Certificate2 signingCert, FileType outputFileCreationType)
        {
            SignXML(xmlDoc, outputFile, signingCert, null, null, outputFileCreationType);
        }
        public static void SignXML(XmlDocument xmlDoc, string outputFile, X509Certificate2 signingCert, X509Certificate2 countersignCert, FileType outputFileCreationType)
        {
            SignXML(xmlDoc, outputFile, signingCert, countersignCert, null, outputFileCreationType);
        }
        /// <summary>
        /// If signing throws, the exception propagates before FileSave runs, so no output file is
        /// written for a failed signature.
        /// </summary>
        public static void SignXML(XmlDocument xmlDoc, string outputFile, X509Certificate2 signingCert, X509Certificate2 countersignCert, Uri timeStampServer, FileType outputFileCreationType)
        {   SignXML(xmlDoc, signingCert, countersignCert, timeStampServer);
            DSUtility.FileSave(outputFile, xmlDoc, outputFileCreationType);
        }

        public static void SignXML(string inputFile, string outputFile, X509Certificate2 signingCert, FileType outputFileCreationType)
        {
            SignXML(inputFile, outputFile, signingCert, null, null, outputFileCreationType);
        }
        public static void SignXML(string inputFile, string outputFile, X509Certificate2 signingCert, Uri timeStampServer, FileType outputFileCreationType)
        {
            SignXML(inputFile, outputFile, signingCert, null, timeStampServer, outputFileCreationType);
        }
        public static void SignXML(string inputFile, string outputFile, X509Certificate2 signingCert, X509Certificate2 countersignCert, FileType outputFileCreationType)
        {
            SignXML(inputFile, outputFile, signingCert, countersignCert, null, outputFileCreationType);
        }
        public static void SignXML(string inputFile, string outputFile, X509Certificate2 signingCert, X509Certificate2 countersignCert,Uri timeStampServer, FileType outputFileCreationType)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With XmlResolver set to null, Load does not fetch external resources such as
                // DTDs that the input file references.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(inputFile);
                SignXML(xmlDoc, outputFile, signingCert, countersignCert, timeStampServer,outputFileCreationType);
            }
            catch (Exception ex)
            {
                // The message includes the input file name, so load errors and errors from the
                // signing overloads are reported against that file. Signing errors reach this
                // point already wrapped once.
                throw new SigningDSFailedException(string.Format(StringLookup.le(9953), inputFile, ex.Message), ex);
            }
        }
        /// <summary>
        /// Countersigns an existing signature. The document must already contain the signature
        /// element that SetSignature looks up, located by the same XPath and namespace prefix.
        /// </summary>
        public static void CounterSignXML(XmlDocument xmlDoc, X509Certificate2 signingCert)
        {
            try
            {
                //  Create namespace manager with the document's namespace
                XmlNamespaceManager nsmgrCounterSign = new XmlNamespaceManager(xmlDoc.NameTable);
                nsmgrCounterSign.AddNamespace(StringLookup.le(9477), xmlDoc.DocumentElement.NamespaceURI);

                //  Get the Xml Signature from the XmlDocument and build a 
                //  SignedCMS out of it.
                XmlElement sigElement = xmlDoc.DocumentElement.SelectSingleNode(StringLookup.le(9472), nsmgrCounterSign) as XmlElement;

                if (sigElement == null)
                {
                    // This exception is raised inside the try, so the catch below wraps it a
                    // second time with the countersigning message.
                    throw new SigningDSFailedException(StringLookup.le(9493));
                }
                SignedCms signature = new SignedCms(new ContentInfo(new byte[] { 0 }), true);
                // Decode fills the SignedCms with the signer information from the stored PEM text,
                // so Countersign can reach SignerInfos[0].
                signature.Decode(DSUtility.PEMDecode(sigElement.InnerText));
                Countersign(signature, signingCert);
                // Writes the decoded message back with the new countersignature added, overwriting
                // the previous text of the same element.
                SetSignature(xmlDoc, signature);
            }
            catch (Exception ex)
            {
                throw new SigningDSFailedException(string.Format(StringLookup.le(9537), ex.Message), ex);
            }
        }
        public static void CounterSignXML(XmlDocument xmlDoc, string outputFile, X509Certificate2 signingCert, FileType outputFileCreationType)
        {   CounterSignXML(xmlDoc, signingCert);
            DSUtility.FileSave(outputFile, xmlDoc, outputFileCreationType);
        }
        /// <summary>
        /// Has no try/catch of its own. Load errors reach the caller unwrapped, while errors from
        /// CounterSignXML arrive already wrapped.
        /// </summary>
        public static void CounterSignXML(string inputFile, string outputFile, X509Certificate2 signingCert, FileType outputFileCreationType)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(inputFile);
            CounterSignXML(xmlDoc, outputFile, signingCert, outputFileCreationType);
        }
        private static SignedCms Sign(XmlDocument xmlDoc, X509Certificate2 signingCert, Uri timeStampServer)
        {
            //Compute the digest of the XmlDocument
            byte[] digest = DSUtility.GetXMLDigest(xmlDoc);

            //  Make a CMS msg out of it.
            ContentInfo contentInfo = new ContentInfo(digest);
            // Passing false makes the signature attached, so the digest bytes are embedded in the
            // CMS message rather than supplied separately at verification.
            SignedCms signedCms = new SignedCms(contentInfo, false);

            // Make the CmsSigner object, specifying cert with private key.
            CmsSigner signer = new CmsSigner(SubjectIdentifierType.SubjectKeyIdentifier, signingCert);

            //  Include the certs with the signature except the root CA cert. 
            signer.IncludeOption = X509IncludeOption.ExcludeRoot;

            //Specify the digest algorithm
            signer.DigestAlgorithm = new Oid(StringLookup.le(9577), StringLookup.le(9595));

            //  Sign.
            signedCms.ComputeSignature(signer,false);

            // The timestamper is used only when a server URI is given. Its Timestamp call returns
            // a SignedCms that replaces the local one, and that returned object is what callers
            // countersign and store.
            if (timeStampServer != null)
            {
                DSTimestamper timestamper = new DSTimestamper(timeStampServer);
                signedCms = timestamper.Timestamp(signedCms);
            }
            return signedCms;
        }
        /// <summary>
        /// Countersigns only SignerInfos[0]. Sign creates exactly one signer, so for freshly signed
        /// documents this is the original signer. The certificate must carry a private key for
        /// ComputeCounterSignature to succeed.
        /// </summary>
        private static void Countersign(SignedCms signature, X509Certificate2 signingCert)
        {
            //  Make the CmsSigner object, specifying the signature and cert w/ private key.
            CmsSigner signer = new CmsSigner(SubjectIdentifierType.SubjectKeyIdentifier, signingCert);

            //  Include the certs with the signature except the root CA cert. 
            signer.IncludeOption = X509IncludeOption.ExcludeRoot;

            //Specify the digest algorithm
            signer.DigestAlgorithm = new Oid(StringLookup.le(9577), StringLookup.le(9595));

            //  Sign.
            signature.SignerInfos[0].ComputeCounterSignature(signer);
        }
        /// <summary>
        /// Encodes the whole CMS message, including any timestamp and countersignatures, and
        /// converts it to PEM text for storage as element content.
        /// </summary>
        private static void SetSignature(XmlDocument xmlDoc, SignedCms signature)
        {
            byte[] encodedSignature = signature.Encode();
            string strSig = DSUtility.PEMEncode(encodedSignature);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            // Binds the lookup prefix to the root element's own namespace URI, so the XPath
            // matches the signature element whatever prefix the document itself uses.
            nsmgr.AddNamespace(StringLookup.le(9477), xmlDoc.DocumentElement.NamespaceURI);
            XmlElement sigElement = xmlDoc.DocumentElement.SelectSingleNode(StringLookup.le(9472), nsmgr) as XmlElement;


            // On the first signing no element exists yet, so one is appended as the last child of
            // the root, in the root's namespace. On later calls the existing element is reused, so
            // a document holds a single signature element rather than duplicates.
            if (sigElement == null)
            {
                sigElement = xmlDoc.DocumentElement.AppendChild(xmlDoc.CreateElement(StringLookup.le(9604), xmlDoc.DocumentElement.NamespaceURI)) as XmlElement;
            }
            // Setting InnerText replaces any previous signature text in the element.
            sigElement.InnerText = strSig;
        }
    }
}
