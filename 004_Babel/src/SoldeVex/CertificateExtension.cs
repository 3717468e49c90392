using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SoldeVex
{
    public enum ExtensionEntryKind
    {
        Critical,
        NonCritical,
        Name
    }

    /// <summary>
    /// One entry of a subject-alternative-name extension: an extension-like entry
    /// SEQUENCE { OID, BOOLEAN critical DEFAULT FALSE, value } carries its OID and the encoded value;
    /// a plain general name has no Value.
    /// </summary>
    public class ExtensionEntry
    {
        public ExtensionEntryKind Kind { get; private set; }

        public AsnEncodedData Value { get; private set; }

        internal ExtensionEntry(ExtensionEntryKind kind, AsnEncodedData value)
        {
            Kind = kind;
            Value = value;
        }
    }

    /// <summary>
    /// Parses the entries of a subject-alternative-name extension (SEQUENCE OF entries).
    /// </summary>
    public class CertificateExtension
    {
        private readonly List<ExtensionEntry> entries = new List<ExtensionEntry>();

        public CertificateExtension(X509Extension extension)
        {
            AsnReader sequence = new AsnReader(extension.RawData, AsnEncodingRules.DER).ReadSequence();
            while (sequence.HasData)
            {
                if (sequence.PeekTag() != Asn1Tag.Sequence)
                {
                    sequence.ReadEncodedValue();
                    entries.Add(new ExtensionEntry(ExtensionEntryKind.Name, null));
                    continue;
                }
                AsnReader entry = sequence.ReadSequence();
                string oid = entry.ReadObjectIdentifier();
                bool critical = entry.HasData && entry.PeekTag() == Asn1Tag.Boolean && entry.ReadBoolean();
                byte[] value = entry.HasData ? entry.ReadEncodedValue().ToArray() : new byte[0];
                entries.Add(new ExtensionEntry(critical ? ExtensionEntryKind.Critical : ExtensionEntryKind.NonCritical, new AsnEncodedData(new Oid(oid), value)));
            }
        }

        public IEnumerable<ExtensionEntry> Entries
        {
            get { return entries; }
        }
    }
}
