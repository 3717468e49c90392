/*
 * Provides static helpers for signing and checking licenses. It picks certificates from Windows
 * stores that have a private key and are inside their validity window. It hashes with SHA-1 either
 * a flattened text form of an XML document or a file's raw bytes, wraps and unwraps base64 PKCS #7
 * data in PEM-style header and footer lines, reads a UTF-8 string from a short length-prefixed
 * buffer, and compares or hex-formats byte arrays. GetXMLDigest drives the private recursive
 * BuildXMLContent, which appends to one shared StringBuilder in document order.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;

namespace SoldeVex
{
    public static class DSUtility
    {
        /// <summary>
        /// Shortcut for the current user's "My" store.
        /// </summary>
        public static X509Certificate2[] GetSigningCertificatesFromStore()
        {
            return DSUtility.GetSigningCertificatesFromStore("My", false);
        }

        /// <summary>
        /// Opens the named store for the current user, the X509Store default location, read-only.
        /// It returns the first certificate whose thumbprint equals thumbPrint exactly and which
        /// has a private key and is valid at the current local time, or null when none match.
        /// </summary>
        public static X509Certificate2 GetCertificateFromStore(string storeName, string thumbPrint)
        {
            var certStore = new X509Store(storeName);
            try
            {
                certStore.Open(OpenFlags.ReadOnly);
                // The thumbprint test is an ordinal string comparison, so letter case must match
                // the store's form.
                var cert = certStore.Certificates.OfType<X509Certificate2>().Where(a => a.HasPrivateKey && a.Thumbprint == thumbPrint && DateTime.Now.CompareTo(a.NotBefore) >= 0 && DateTime.Now.CompareTo(a.NotAfter) <= 0).ToArray();
                if (cert.Length <= 0)
                    return null;

                return cert[0];
            }
            finally
            {
                // Close sits in finally so the store is released even if filtering throws.
                certStore.Close();
            }
        }

        /// <summary>
        /// Returns every certificate with a private key that is valid now, or an empty array rather
        /// than null when none match; an exception from opening the store propagates after the
        /// store is closed.
        /// </summary>
        public static X509Certificate2[] GetSigningCertificatesFromStore(String storeName, bool useMachineStore)
        {
            X509Store certStore = null;
            X509Certificate2[] signingCerts = new X509Certificate2[0];

            try
            {
                certStore = new X509Store(storeName, useMachineStore ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
                // IncludeArchived lets archived certificates reach the filter as well.
                certStore.Open(OpenFlags.ReadOnly | OpenFlags.IncludeArchived);
                signingCerts = certStore.Certificates.OfType<X509Certificate2>().Where(a => a.HasPrivateKey && DateTime.Now.CompareTo(a.NotBefore) >= 0 && DateTime.Now.CompareTo(a.NotAfter) <= 0).ToArray();
            }
            finally
            {
                if (certStore != null)
                    certStore.Close();
            }

            return signingCerts;
        }

        /// <summary>
        /// The digest covers element names, attributes and trimmed text only, so whitespace-only
        /// nodes, comments and a Signature element directly under the root do not change it. The
        /// root element's own name and attributes are also left out.
        /// </summary>
        public static byte[] GetXMLDigest(XmlDocument xmlData)
        {
            SHA1 hash;

            StringBuilder allNodes = new StringBuilder();

            // Iterate through the XML and get the essential content from the XML document. This recursion is okay
            // because we don't expect the XML with the license to be a very deep structure.
            BuildXMLContent(xmlData.DocumentElement, allNodes);

            // Generate an SHA1 hash of everything in the XML to use as a thumbprint for this license.
            hash = SHA1.Create();
            hash.Initialize();

            return hash.ComputeHash(Encoding.UTF8.GetBytes(allNodes.ToString()));
        }

        /// <summary>
        /// Content is appended without separators, so &lt;a x="1"&gt;hi&lt;/a&gt; under the root
        /// adds a, then x="1", then hi, giving ax="1"hi.
        /// </summary>
        private static void BuildXMLContent(XmlNode node, StringBuilder content)
        {
            switch (node.NodeType)
            {
                case XmlNodeType.Element:
                    // We ignore the signature element because that's calculated after everything else is done.
                    if (node.Name == "Signature" && node.ParentNode.Equals(node.OwnerDocument.DocumentElement))
                        return;

                    // The root adds no name or attributes, but its children are still walked
                    // below.
                    if (!node.Equals(node.OwnerDocument.DocumentElement))
                    {
                        content.Append(node.Name);

                        // Add all attributes of the element to the string.
                        foreach (XmlNode attribute in node.Attributes)
                        {
                            BuildXMLContent(attribute, content);
                        }
                    }
                    break;
                case XmlNodeType.Attribute:
                    // Attribute values are trimmed; names are appended as they are.
                    content.AppendFormat("{0}=\"{1}\"", node.Name, node.Value.Trim());
                    return;
                case XmlNodeType.Text:
                    content.Append(node.Value.Trim());
                    return;
                // CDATA, comments, whitespace and processing instructions add nothing.
                default:
                    return;
            }

            // Recurse through any child nodes. If none are present, return.
            foreach (XmlNode child in node.ChildNodes)
            {
                BuildXMLContent(child, content);
            }

            return;
        }

        /// <summary>
        /// Hashes the file's raw bytes, opened with FileShare.Read so other readers may keep it
        /// open, and returns 40 lowercase hex characters.
        /// </summary>
        public static string GetRPKDigest(string rpkFilePath)
        {
            byte[] hash;

            using (FileStream input = new FileStream(rpkFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                SHA1 hashFunction = SHA1.Create();
                hashFunction.Initialize();
                hash = hashFunction.ComputeHash(input);
            }

            return hash.AsHexString();
        }

        /// <summary>
        /// The header ends in CRLF, while the base64 body is broken every 64 characters with
        /// AppendLine. For example, 100 input bytes give 136 base64 characters, written as lines of
        /// 64, 64 and 8.
        /// </summary>
        public static string PEMEncode(byte[] pkcs7)
        {
            StringBuilder pemEncoded = new StringBuilder();

            pemEncoded.Append("-----BEGIN PKCS #7 BEGIN SIGNED DATA-----\r\n");

            int n = 0;
            string encodedValue = Convert.ToBase64String(pkcs7);

            for (int i = 0; i < encodedValue.Length; i++)
            {
                pemEncoded.Append(encodedValue[i]);
                n += 1;

                if (n == 64)
                {
                    pemEncoded.AppendLine();
                    n = 0;
                }
            }

            // Starts the footer on a new line when the last body line was shorter than 64. With
            // empty input, the last character is the header's newline, so no blank line is added.
            if (pemEncoded[pemEncoded.Length - 1] != '\n')
                pemEncoded.AppendLine();

            pemEncoded.Append("-----END PKCS #7 END SIGNED DATA-----");
            return pemEncoded.ToString();
        }

        /// <summary>
        /// Throws DSVerificationFailedException unless the first line contains "BEGIN PKCS". Later
        /// lines are joined up to one containing "END PKCS" or the end of the input, so a missing
        /// footer is accepted, and invalid base64 throws FormatException.
        /// </summary>
        public static byte[] PEMDecode(string pemData)
        {
            StringBuilder decodedData = new StringBuilder();
            bool endOfPKCS = false;

            using (StringReader reader = new StringReader(pemData))
            {
                string curLine = reader.ReadLine();

                if (curLine == null || !curLine.Contains("BEGIN PKCS"))
                {
                    throw new DSVerificationFailedException("Unauthorized modification of license xml");
                }

                while (!endOfPKCS)
                {
                    curLine = reader.ReadLine();

                    if (curLine == null || curLine.Contains("END PKCS"))
                    {
                        endOfPKCS = true;
                    }
                    else
                    {
                        decodedData.Append(curLine);
                    }
                }
            }

            return Convert.FromBase64String(decodedData.ToString());
        }

        /// <summary>
        /// Expects the tag byte 0x81 followed by a DER length: short form when bit 7 of the second
        /// byte is clear, otherwise long form with up to two length bytes. Any other buffer yields
        /// an empty string.
        /// </summary>
        public static string Utf8DerDecode(byte[] input)
        {
            int inputLength = input.Length;

            if (inputLength >= 2 && input[0] == 0x81)
            {
                int decodeLength = 0;
                int startIdx = 0;

                if ((input[1] & 0x80) != 0)
                {
                    int lengthBytes = input[1] & 0x7F;
                    startIdx = lengthBytes + 2;

                    if (lengthBytes > 2)
                    {
                        throw new System.ArgumentOutOfRangeException("TODO: I don't remember what this is");
                    }

                    for (int x = 0; x < lengthBytes; x++)
                    {
                        // Long-form example: the bytes 81 82 01 2C give lengthBytes 2, startIdx 4
                        // and decodeLength 0x012C, which is 300.
                        decodeLength = (decodeLength << 8) + input[x + 2];
                    }
                }
                else
                {
                    decodeLength = input[1];
                    startIdx = 2;
                }

                // A declared length larger than the bytes present is cut down to what follows
                // startIdx.
                decodeLength = Math.Min(decodeLength, input.Length - startIdx);
                return Encoding.UTF8.GetString(input, startIdx, decodeLength);
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Saves a document as XML for FileType.Plain. The sources give no format for
        /// FileType.Encoded, so that type is refused.
        /// </summary>
        public static void FileSave(string path, XmlDocument xmlDoc, FileType fileType)
        {
            if (fileType != FileType.Plain)
                throw new NotSupportedException("The encoded file format is not part of these sources.");
            xmlDoc.Save(path);
        }

        /// <summary>
        /// Different lengths return false before any byte is read; equal lengths are compared byte
        /// by byte, returning at the first difference.
        /// </summary>
        public static bool CompareBytes(byte[] bytesA, byte[] bytesB)
        {
            if (bytesA.LongLength != bytesB.LongLength)
                return false;

            for (long x = 0; x < bytesA.LongLength; x++)
            {
                if (bytesA[x] != bytesB[x])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Each byte becomes two lowercase hex digits with no separator, so {0x0A, 0xFF} gives
        /// "0aff".
        /// </summary>
        public static string AsHexString(this byte[] bytes)
        {
            string delimiter = "";
            return String.Join(delimiter, bytes.Select(b => b.ToString("x2")).ToArray());
        }
    }
}
