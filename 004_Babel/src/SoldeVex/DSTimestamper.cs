using System;
using System.IO;
using System.Linq;

using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Text;

namespace SoldeVex {
    public class DSTimestamper {
        public Uri TimestampServerUrl { get; set; }

        public DSTimestamper(Uri timeStampServer) {
            TimestampServerUrl = timeStampServer;
        }

        public SignedCms Timestamp(SignedCms inputMessage) {
            IntPtr memoryPointer = IntPtr.Zero;
            IntPtr timestampResponsePtr = IntPtr.Zero;

            try {
                memoryPointer = CryptMessage.EncodeSignedCms(inputMessage);

                byte[] timestampRequestBytes,
                        responseBytes,
                        signerBytes,
                        controlBytes,
                        pkcs7TimestampBytes;

                int certificateCount,
                    certificateIndex;

                // 1) Create the TIMESTAMPREQUEST message
                timestampRequestBytes = CreateTimestampRequestMessage(memoryPointer);

                // 2) Send the TIMESTAMPREQUEST message to the timestamp server over HTTP
                responseBytes = SendTimestampRequest(timestampRequestBytes);

                timestampResponsePtr = CryptMessage.EncodeMessage(responseBytes, false);

                signerBytes = CryptMessage.EncodeObject(timestampResponsePtr, CryptMessage.ContentType.EncodedSigner);
                controlBytes = CryptMessage.DecodeObjectBytes(signerBytes);
                CryptMessage.ApplyControlData(memoryPointer, controlBytes);

                certificateCount = BitConverter.ToInt32(CryptMessage.EncodeObject(timestampResponsePtr, CryptMessage.ContentType.CertificateCount), 0);
                certificateIndex = 0;

                while (certificateIndex < certificateCount) {
                    var nextCertificate = CryptMessage.EncodeObjectSized(timestampResponsePtr, CryptMessage.ContentType.Certificate, certificateIndex);
                    CryptMessage.SetControlBuffer(memoryPointer, nextCertificate);
                    certificateIndex += 1;
                }

                // return the timestamped message
                pkcs7TimestampBytes = CryptMessage.EncodeObject(memoryPointer, CryptMessage.ContentType.EncodedMessage);
                var timestampedMessage = new SignedCms(inputMessage.ContentInfo, inputMessage.Detached);
                timestampedMessage.Decode(pkcs7TimestampBytes);

                return timestampedMessage;
            } finally {
                CryptMessage.FreeMessage(timestampResponsePtr);
                CryptMessage.FreeMessage(memoryPointer);
            }
        }

        private byte[] CreateTimestampRequestMessage(IntPtr SignedCmsPtr) {
            GCHandle pinnedByteArray = new GCHandle();
            byte[] encodedRequest = new byte[0];
            try {
                byte[] digestBytes = CryptMessage.EncodeObject(SignedCmsPtr, CryptMessage.ContentType.EncryptedDigest);

                pinnedByteArray = GCHandle.Alloc(digestBytes, GCHandleType.Pinned);
                CryptMessage.EncodeInfo data = new CryptMessage.EncodeInfo();
                data.Reference = "1.3.6.1.4.1.311.3.2.1";
                data.Label = StringLookup.le(10050);
                data.Blob.nLength = digestBytes.Length;
                data.Blob.pBytes = pinnedByteArray.AddrOfPinnedObject();
                data.Flags = 0;
                data.Handle = IntPtr.Zero;

                encodedRequest = CryptMessage.EncodeStructure(CryptMessage.StructureType.TimestampRequest, data);
            } finally {

                // Free the data
                if (pinnedByteArray.IsAllocated) {
                    pinnedByteArray.Free();
                }
            }

            return Encoding.ASCII.GetBytes(Convert.ToBase64String(encodedRequest));
        }

        private byte[] SendTimestampRequest(byte[] requestBytes) {
            Assembly entryAssembly = Assembly.GetEntryAssembly();

            Assembly assembly = entryAssembly ?? Assembly.GetExecutingAssembly();
            var request = WebRequest.Create(TimestampServerUrl) as HttpWebRequest;
            request.ContentType = "application/timestamp-query";
            request.UseDefaultCredentials = true;
            request.Method = "POST";
            request.UserAgent = assembly.GetName().Name;
            request.Headers.Add("Cache-Control: no-cache");

            // Populate the request with data.
            request.ContentLength = requestBytes.Length;

            // If our proxy is null, we're not setting credentials
            if (request.Proxy != null) {
                request.Proxy.Credentials = CredentialCache.DefaultCredentials;
            }

            var requestStream = request.GetRequestStream();

            requestStream.Write(requestBytes, 0, requestBytes.Length);
            requestStream.Close();

            byte[] buffer = new byte[0];
            byte[] block = new byte[0];

            try {
                var twaResponse = request.GetResponse() as HttpWebResponse;

                // If the request wasn't accepted, we throw an exception.
                if (twaResponse.StatusCode != HttpStatusCode.OK) {
                    throw new Exception(string.Format("Timestamp server sent the following response: {0}", twaResponse.StatusCode));
                }

                // Get the output stream as we're expecting base64 encoded ASN1 data.
                var tmpStream = twaResponse.GetResponseStream();

                // Populate our block.
                block = new byte[twaResponse.ContentLength];

                // Keep track of how many bytes we've read.
                int numBytesRead = 0,
                    totalBytes = 0;

                // Loop until we've emptied the stream.
                do {
                    numBytesRead = tmpStream.Read(block, totalBytes, (int)(twaResponse.ContentLength - totalBytes));
                    totalBytes += numBytesRead;
                } while (numBytesRead > 0);

                tmpStream.Close();

                buffer = Convert.FromBase64String(Encoding.ASCII.GetString(block));

                // Return
                return buffer;
            } catch (WebException webExc) {
                var wResponse = webExc.Response as HttpWebResponse;
                throw new CryptographicException(string.Format(
                    "Timestamp server failed with the following error: \"{0}\".",
                    (wResponse != null ? wResponse.StatusDescription : "")), webExc);
            } catch (FormatException) {
                throw new CryptographicException(string.Format("Invalid base64 string: {0}", Encoding.ASCII.GetString(block)));
            } catch (Exception e) {
                throw new CryptographicException(string.Format("Failed to send timestamp request: {0}", e.Message), e);
            }
        }


        /// <summary>
        /// Checks if a signedcms message is timestamped and returns the date and time of said timestamp.
        /// </summary>
        /// <returns>If the message is not timestamped, the current date and time. Otherwise, the timestamp date and time</returns>
        /// <exception cref="DSVerificationFailedException">Thrown when the timestamp cannot be verified.</exception>
        public static DateTime GetAndVerifyTimestamp(SignedCms inputMessage) {
            return GetAndVerifyTimestamp(inputMessage, false);
        }

        /// <summary>
        /// Checks if a signedcms message is timestamped and returns the date and time of said timestamp.
        /// Use the second parameter to decide whether or not you want to verify the timestamp certificate chain.
        /// The certificate chain is not automatically verified to prevent delay issues.
        /// Certificate chain validation can result in network traffic to a remote host that can cause delays.
        /// Therefore, caution should be used when determining a scopeenario where this is acceptable.
        /// </summary>
        /// <param name="validateCertificateChain">if true it will also verify the timestamp's certificate chain</param>
        /// <returns>If the message is not timestamped, the current date and time. Otherwise, the timestamp date and time</returns>
        /// <exception cref="DSVerificationFailedException">Thrown when the timestamp cannot be verified.</exception>
        public static DateTime GetAndVerifyTimestamp(SignedCms inputMessage, bool validateCertificateChain) {
            DateTime? signingTime = null;

            // Assume the time is invalid from the start
            var validSigningTime = DateTime.Now;

            var timestampCounterSignerInfo = inputMessage.SignerInfos[0].CounterSignerInfos.Cast<SignerInfo>().FirstOrDefault(sI => IsTimestampCounterSigner(sI));
            
            if (timestampCounterSignerInfo != null) {
                try {
                    // Verify the signature, and the certificate chain only if requested
                    timestampCounterSignerInfo.CheckSignature(!validateCertificateChain);

                    // Look through the signed attributes to find the message digest
                    var signedAttributes = timestampCounterSignerInfo.SignedAttributes
                        .Cast<CryptographicAttributeObject>()
                        .Where(a => a.Oid.Value == "1.2.840.113549.1.9.4")
                        .Select(a => a.Values.OfType<Pkcs9MessageDigest>().FirstOrDefault()).FirstOrDefault();

                    // Get the originally encoded bytes
                    var message = IntPtr.Zero;
                    var contentBytes = new Byte[0];

                    try {
                        message = CryptMessage.EncodeSignedCms(inputMessage);
                        contentBytes = CryptMessage.EncodeObject(message, CryptMessage.ContentType.EncryptedDigest);
                    } finally {
                        CryptMessage.FreeMessage(message);
                    }

                    using (var hasher = HashAlgorithm.Create(timestampCounterSignerInfo.DigestAlgorithm.FriendlyName)) {
                        hasher.Initialize();

                        // Compute the hash of the content bytes
                        var hashBytes = hasher.ComputeHash(contentBytes);

                        // Compare against the actual hash computed at the timestamp server
                        if (!DSUtility.CompareBytes(hashBytes, signedAttributes.MessageDigest)) {
                            throw new InvalidDataException("Timestamp does not match message.");
                        }
                    }

                    // Look for the SigningTime value within the signer info
                    var pkcsTimeAttribute = timestampCounterSignerInfo.SignedAttributes
                        .Cast<CryptographicAttributeObject>()
                        .Where(a => a.Oid.Value == "1.2.840.113549.1.9.5")
                        .Select(a => a.Values.OfType<Pkcs9SigningTime>().FirstOrDefault()).FirstOrDefault();

                    signingTime = pkcsTimeAttribute.SigningTime;

                    // Return the timestamp time
                    validSigningTime = signingTime.Value.ToLocalTime();
                } catch (Exception e) {
                    throw new DSVerificationFailedException(e.Message, e);
                }
            }

            return validSigningTime;
        }

        private static bool IsTimestampCounterSigner(SignerInfo signerInfo) {
            return signerInfo.SignedAttributes.Cast<CryptographicAttributeObject>().Any(attributeObject => attributeObject.Oid.Value == "1.2.840.113549.1.9.5");
        }
    }
}
