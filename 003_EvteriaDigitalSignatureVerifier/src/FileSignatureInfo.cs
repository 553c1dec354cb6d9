/*
 * Public copy of parsed signature data that exposes the timestamp, the numerator and an
 * upper-cased serial number, but not the key or the signature.
 */
using System;

namespace Evteria.DigitalSignature.Verifier
{
    public class FileSignatureInfo
    {
        internal FileSignatureInfo(InternalFileSignatureInfo internalInfo)
        {
            DateTime = internalInfo.DateTime;
            Numerator = internalInfo.Numerator;
            // A null serial number throws here.
            SerialNumber = internalInfo.SerialNumber.ToUpperInvariant();
        }
        public DateTime DateTime { get; set; }
        public int Numerator { get; set; }
        public string SerialNumber { get; set; }
    }
}
