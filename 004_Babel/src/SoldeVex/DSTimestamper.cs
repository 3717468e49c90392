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

        /// <summary>
        /// Both handles start as IntPtr.Zero so the finally block sees a defined value whichever
        /// step throws. The result is a new SignedCms decoded from the updated native message.
        /// </summary>
        public SignedCms Timestamp(SignedCms inputMessage) {
            IntPtr signedMessage = IntPtr.Zero;
            IntPtr timestampResponse = IntPtr.Zero;

            try {
                signedMessage = CryptMessage.OpenSignedCms(inputMessage);

                byte[] timestampRequestBytes,
                        responseBytes,
                        signerBytes,
                        attributeBytes,
                        pkcs7TimestampBytes;

                int certificateCount,
                    certificateIndex;

                // 1) Create the TIMESTAMPREQUEST message
                timestampRequestBytes = CreateTimestampRequestMessage(signedMessage);

                // 2) Send the TIMESTAMPREQUEST message to the timestamp server over HTTP
                responseBytes = SendTimestampRequest(timestampRequestBytes);

                timestampResponse = CryptMessage.OpenMessage(responseBytes, false);

                // The server's encoded signer is attached to the original signer as a
                // countersignature. It goes in an unauthenticated attribute because it is added
                // after signing and must not change the signed attributes.
                signerBytes = CryptMessage.GetParameter(timestampResponse, CryptMessage.MessageParameter.EncodedSigner);
                attributeBytes = CryptMessage.EncodeCounterSignatureAttribute(signerBytes);
                CryptMessage.AddUnauthenticatedAttribute(signedMessage, attributeBytes);

                // The count arrives as raw bytes and is read as an Int32 from offset 0. Copying
                // the server's certificates lets a verifier build the timestamp signer's chain
                // from the message alone.
                certificateCount = BitConverter.ToInt32(CryptMessage.GetParameter(timestampResponse, CryptMessage.MessageParameter.CertificateCount), 0);
                certificateIndex = 0;

                while (certificateIndex < certificateCount) {
                    var nextCertificate = CryptMessage.GetParameter(timestampResponse, CryptMessage.MessageParameter.Certificate, certificateIndex);
                    CryptMessage.AddCertificate(signedMessage, nextCertificate);
                    certificateIndex += 1;
                }

                // return the timestamped message
                pkcs7TimestampBytes = CryptMessage.GetParameter(signedMessage, CryptMessage.MessageParameter.EncodedMessage);
                // The same content and detached flag are reused so that decoding a detached
                // message still has its content to check against.
                var timestampedMessage = new SignedCms(inputMessage.ContentInfo, inputMessage.Detached);
                timestampedMessage.Decode(pkcs7TimestampBytes);

                return timestampedMessage;
            } finally {
                CryptMessage.CloseMessage(timestampResponse);
                CryptMessage.CloseMessage(signedMessage);
            }
        }

        private byte[] CreateTimestampRequestMessage(IntPtr signedMessage) {
            GCHandle pinnedByteArray = new GCHandle();
            byte[] encodedRequest = new byte[0];
            try {
                // The timestamp covers the signer's encrypted digest, the signature value, not the
                // content itself; GetAndVerifyTimestamp hashes these same bytes when it checks a
                // timestamp.
                byte[] digestBytes = CryptMessage.GetParameter(signedMessage, CryptMessage.MessageParameter.EncryptedDigest);

                // The native request holds a raw pointer to this array, so it stays pinned until
                // EncodeStructure has finished and is freed in the finally block.
                pinnedByteArray = GCHandle.Alloc(digestBytes, GCHandleType.Pinned);
                CryptMessage.TimestampRequest request = new CryptMessage.TimestampRequest();
                request.TimestampAlgorithm = "1.3.6.1.4.1.311.3.2.1";
                request.ContentType = StringLookup.le(10050);
                request.Content.Length = digestBytes.Length;
                request.Content.Data = pinnedByteArray.AddrOfPinnedObject();
                request.AttributeCount = 0;
                request.Attributes = IntPtr.Zero;

                encodedRequest = CryptMessage.EncodeStructure(CryptMessage.StructureType.TimestampRequest, request);
            } finally {

                // Free the data
                if (pinnedByteArray.IsAllocated) {
                    pinnedByteArray.Free();
                }
            }

            // The request body is ASCII base64 text, and the response is expected in the same form
            // and decoded after reading.
            return Encoding.ASCII.GetBytes(Convert.ToBase64String(encodedRequest));
        }

        private byte[] SendTimestampRequest(byte[] requestBytes) {
            Assembly entryAssembly = Assembly.GetEntryAssembly();

            Assembly assembly = entryAssembly ?? Assembly.GetExecutingAssembly();
            var request = WebRequest.Create(TimestampServerUrl) as HttpWebRequest;
            request.ContentType = "application/timestamp-query";
            request.UseDefaultCredentials = true;
            request.Method = "POST";
            // When there is no entry assembly, the name of this assembly is used instead.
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
                var response = request.GetResponse() as HttpWebResponse;

                // If the request wasn't accepted, we throw an exception.
                if (response.StatusCode != HttpStatusCode.OK) {
                    throw new Exception(string.Format("Timestamp server sent the following response: {0}", response.StatusCode));
                }

                // Get the output stream as we're expecting base64 encoded ASN1 data.
                var responseStream = response.GetResponseStream();

                // Populate our block.
                block = new byte[response.ContentLength];

                // Keep track of how many bytes we've read.
                int numBytesRead = 0,
                    totalBytes = 0;

                // Loop until we've emptied the stream.
                do {
                    // Read may return fewer bytes than requested, so the offset advances until the
                    // stream returns 0.
                    numBytesRead = responseStream.Read(block, totalBytes, (int)(response.ContentLength - totalBytes));
                    totalBytes += numBytesRead;
                } while (numBytesRead > 0);

                responseStream.Close();

                buffer = Convert.FromBase64String(Encoding.ASCII.GetString(block));

                // Return
                return buffer;
            } catch (WebException webExc) {
                // With no HTTP response, such as a connection failure, the description is left
                // empty.
                var errorResponse = webExc.Response as HttpWebResponse;
                throw new CryptographicException(string.Format(
                    "Timestamp server failed with the following error: \"{0}\".",
                    (errorResponse != null ? errorResponse.StatusDescription : "")), webExc);
            } catch (FormatException) {
                throw new CryptographicException(string.Format("Invalid base64 string: {0}", Encoding.ASCII.GetString(block)));
            } catch (Exception e) {
                // This also catches the exception thrown for a non-OK status inside the try, so
                // that status reaches callers wrapped in a CryptographicException.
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

            // Only the first signer is examined, and an empty SignerInfos collection throws here,
            // outside the verification wrapper.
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
                        message = CryptMessage.OpenSignedCms(inputMessage);
                        // These are the same encrypted digest bytes sent in the request, so
                        // hashing them with the countersigner's digest algorithm must reproduce
                        // the message-digest attribute the server signed.
                        contentBytes = CryptMessage.GetParameter(message, CryptMessage.MessageParameter.EncryptedDigest);
                    } finally {
                        CryptMessage.CloseMessage(message);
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
                    // Every failure here, including a digest mismatch or a missing attribute,
                    // reaches callers as DSVerificationFailedException.
                    throw new DSVerificationFailedException(e.Message, e);
                }
            }

            // Without a timestamp countersigner, this is still the current local time.
            return validSigningTime;
        }

        /// <summary>
        /// A countersigner counts as a timestamp when it carries a PKCS#9 signing-time attribute.
        /// </summary>
        private static bool IsTimestampCounterSigner(SignerInfo signerInfo) {
            return signerInfo.SignedAttributes.Cast<CryptographicAttributeObject>().Any(attributeObject => attributeObject.Oid.Value == "1.2.840.113549.1.9.5");
        }
    }
}
