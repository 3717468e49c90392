/*
 * Calls the crypt32 message and encoding functions through P/Invoke so a signed CMS message can be
 * decoded, queried for parameters such as its encoded signer or encrypted digest, given a
 * counter-signature attribute or a certificate, and read back encoded. A caller opens a handle
 * with OpenSignedCms or OpenMessage, passes it to GetParameter, AddUnauthenticatedAttribute and
 * AddCertificate, and ends with CloseMessage. Structures handed to crypt32 are copied to unmanaged
 * memory by ToUnmanaged and released by FreeUnmanaged, while the byte arrays they point at are
 * pinned for the length of the call.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography.Pkcs;

namespace SoldeVex
{
    /// <summary>
    /// Wrapper of the Windows crypt32 message functions that the timestamper uses. It calls
    /// crypt32.dll, so it works on Windows only.
    /// </summary>
    internal static class CryptMessage
    {
        private const int MessageEncoding = 0x00010001; // X509_ASN_ENCODING | PKCS_7_ASN_ENCODING
        /// <summary>
        /// Used as the open flag only for detached messages, whose signed content is not inside the
        /// encoded bytes.
        /// </summary>
        private const int DetachedFlag = 4;
        private const int AddSignerUnauthenticatedAttributeControl = 8;
        private const int AddCertificateControl = 10;
        private const int PkcsAttribute = 22;
        private const string CounterSignatureOid = "1.2.840.113549.1.9.6";

        /// <summary>
        /// Each value is handed unchanged to CryptMsgGetParam as its parameter type; Certificate
        /// takes an index through the three-argument GetParameter overload.
        /// </summary>
        public enum MessageParameter
        {
            CertificateCount = 11,
            Certificate = 12,
            EncryptedDigest = 27,
            EncodedSigner = 28,
            EncodedMessage = 29
        }

        public enum StructureType
        {
            /// <summary>
            /// Cast to IntPtr in EncodeStructure, since crypt32 takes a small number in place of a
            /// structure-type name.
            /// </summary>
            TimestampRequest = 18
        }

        /// <summary>
        /// Length comes before the pointer to match crypt32's blob layout; the pointer must stay
        /// valid for as long as crypt32 reads it, which is why the callers here pin the array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DataBlob
        {
            public int Length;
            public IntPtr Data;
        }

        /// <summary>The time-stamp request: algorithm, content type, content and attributes.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TimestampRequest
        {
            /// <summary>
            /// These LPStr fields are copied as new ANSI strings when the struct is marshaled, and
            /// FreeUnmanaged releases them through DestroyStructure.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)] public string TimestampAlgorithm;
            [MarshalAs(UnmanagedType.LPStr)] public string ContentType;
            public DataBlob Content;
            public int AttributeCount;
            public IntPtr Attributes;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct Attribute
        {
            [MarshalAs(UnmanagedType.LPStr)] public string ObjectId;
            public int ValueCount;
            public IntPtr Values;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct UnauthenticatedAttribute
        {
            /// <summary>
            /// Set to the marshaled size of this struct, as AddUnauthenticatedAttribute does.
            /// </summary>
            public int Size;
            public int SignerIndex;
            public DataBlob Blob;
        }

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern IntPtr CryptMsgOpenToDecode(int encoding, int flags, int type, IntPtr cryptProvider, IntPtr recipientInfo, IntPtr streamInfo);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptMsgUpdate(IntPtr message, byte[] data, int length, bool final);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptMsgGetParam(IntPtr message, int parameter, int index, byte[] data, ref int length);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptMsgControl(IntPtr message, int flags, int controlType, IntPtr controlParameter);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptMsgClose(IntPtr message);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptEncodeObject(int encoding, IntPtr structType, IntPtr structInfo, byte[] encoded, ref int length);

        public static IntPtr OpenSignedCms(SignedCms message)
        {
            return OpenMessage(message.Encode(), message.Detached);
        }

        public static IntPtr OpenMessage(byte[] encodedMessage, bool detached)
        {
            IntPtr message = CryptMsgOpenToDecode(MessageEncoding, detached ? DetachedFlag : 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            if (message == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            // With no stream info the whole encoding goes in one update marked final, after which
            // the message can be queried.
            if (!CryptMsgUpdate(message, encodedMessage, encodedMessage.Length, true))
            {
                // The error code is read before CryptMsgClose so that call cannot replace it, and
                // the handle is closed so a failed update does not leak it.
                int error = Marshal.GetLastWin32Error();
                CryptMsgClose(message);
                throw new Win32Exception(error);
            }
            return message;
        }

        public static byte[] GetParameter(IntPtr message, MessageParameter parameter)
        {
            return GetParameter(message, parameter, 0);
        }

        public static byte[] GetParameter(IntPtr message, MessageParameter parameter, int index)
        {
            int length = 0;
            // A null buffer asks only for the needed size; the second call fills the buffer, and
            // the resize trims it to the length actually written.
            if (!CryptMsgGetParam(message, (int)parameter, index, null, ref length))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            byte[] data = new byte[length];
            if (!CryptMsgGetParam(message, (int)parameter, index, data, ref length))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            Array.Resize(ref data, length);
            return data;
        }

        /// <summary>Wraps an encoded signer as a counter-signature attribute.</summary>
        public static byte[] EncodeCounterSignatureAttribute(byte[] encodedSigner)
        {
            // Pinning keeps the array at a fixed address while the blob points into it during
            // encoding.
            GCHandle signer = GCHandle.Alloc(encodedSigner, GCHandleType.Pinned);
            IntPtr blob = IntPtr.Zero;
            try
            {
                blob = ToUnmanaged(new DataBlob { Length = encodedSigner.Length, Data = signer.AddrOfPinnedObject() });
                // Encode copies the attribute, whose single value is the unmanaged blob, to
                // unmanaged memory and returns crypt32's encoding of it.
                return Encode((IntPtr)PkcsAttribute, new Attribute { ObjectId = CounterSignatureOid, ValueCount = 1, Values = blob });
            }
            finally
            {
                // blob is still zero if ToUnmanaged never ran, which FreeUnmanaged skips; the
                // array is unpinned only after nothing unmanaged points at it.
                FreeUnmanaged<DataBlob>(blob);
                signer.Free();
            }
        }

        /// <summary>Adds an encoded attribute to the unauthenticated attributes of the first signer.</summary>
        public static void AddUnauthenticatedAttribute(IntPtr message, byte[] encodedAttribute)
        {
            GCHandle data = GCHandle.Alloc(encodedAttribute, GCHandleType.Pinned);
            try
            {
                // SignerIndex 0 means only the first signer receives the attribute; the array
                // stays pinned until the control call has returned.
                Control(message, AddSignerUnauthenticatedAttributeControl, new UnauthenticatedAttribute
                {
                    Size = Marshal.SizeOf(typeof(UnauthenticatedAttribute)),
                    SignerIndex = 0,
                    Blob = new DataBlob { Length = encodedAttribute.Length, Data = data.AddrOfPinnedObject() }
                });
            }
            finally
            {
                data.Free();
            }
        }

        /// <summary>Adds an encoded certificate to the message.</summary>
        public static void AddCertificate(IntPtr message, byte[] encodedCertificate)
        {
            GCHandle data = GCHandle.Alloc(encodedCertificate, GCHandleType.Pinned);
            try
            {
                Control(message, AddCertificateControl, new DataBlob { Length = encodedCertificate.Length, Data = data.AddrOfPinnedObject() });
            }
            finally
            {
                data.Free();
            }
        }

        public static void CloseMessage(IntPtr message)
        {
            // A zero handle is ignored, so callers can close in a finally block even when opening
            // never happened.
            if (message != IntPtr.Zero)
                CryptMsgClose(message);
        }

        public static byte[] EncodeStructure(StructureType structureType, TimestampRequest request)
        {
            return Encode((IntPtr)structureType, request);
        }

        /// <summary>
        /// Copies the parameter to unmanaged memory for CryptMsgControl and frees that copy whether
        /// or not the call succeeds.
        /// </summary>
        private static void Control<T>(IntPtr message, int controlType, T parameter) where T : struct
        {
            IntPtr unmanaged = ToUnmanaged(parameter);
            try
            {
                if (!CryptMsgControl(message, 0, controlType, unmanaged))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            finally
            {
                FreeUnmanaged<T>(unmanaged);
            }
        }

        private static byte[] Encode<T>(IntPtr structType, T info) where T : struct
        {
            IntPtr unmanaged = ToUnmanaged(info);
            try
            {
                int length = 0;
                // Same size query then fill as GetParameter, with the result trimmed to the length
                // actually produced.
                if (!CryptEncodeObject(MessageEncoding, structType, unmanaged, null, ref length))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                byte[] encoded = new byte[length];
                if (!CryptEncodeObject(MessageEncoding, structType, unmanaged, encoded, ref length))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                Array.Resize(ref encoded, length);
                return encoded;
            }
            finally
            {
                FreeUnmanaged<T>(unmanaged);
            }
        }

        private static IntPtr ToUnmanaged<T>(T value) where T : struct
        {
            IntPtr unmanaged = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            // false because the freshly allocated block holds no earlier structure to release.
            Marshal.StructureToPtr(value, unmanaged, false);
            return unmanaged;
        }

        private static void FreeUnmanaged<T>(IntPtr unmanaged) where T : struct
        {
            if (unmanaged == IntPtr.Zero)
                return;
            // DestroyStructure releases memory owned by marshaled fields, such as the LPStr
            // strings, before the block itself is freed.
            Marshal.DestroyStructure(unmanaged, typeof(T));
            Marshal.FreeHGlobal(unmanaged);
        }
    }
}
