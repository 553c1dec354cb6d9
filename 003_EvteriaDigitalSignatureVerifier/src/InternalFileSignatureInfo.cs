/*
 * Parses a signature file's JSON into a timestamp, a numerator, a PEM public key, a serial number
 * and a Base64 signature, reading the fields through Newtonsoft's dynamic tokens.
 */
using Newtonsoft.Json;
using System;

namespace Evteria.DigitalSignature.Verifier
{
    class InternalFileSignatureInfo
    {
        internal static InternalFileSignatureInfo FromJSONString(string jsonString)
        {
            // The untyped DeserializeObject returns JObject and JValue tokens. With default
            // settings, ISO-like date strings are already parsed as DateTime, and .Value unwraps
            // that value.
            dynamic json = JsonConvert.DeserializeObject(jsonString);
            return new InternalFileSignatureInfo()
            {
                DateTime = json.date_time.Value,
                Numerator = json.numerator,
                PublicKey = json.public_key,
                SerialNumber = json.serial_numer,
                Signature = json.signature_file
            };
        }
        internal DateTime DateTime { get; set; }
        internal int Numerator { get; set; }
        internal string PublicKey { get; set; }
        internal string SerialNumber { get; set; }
        internal string Signature { get; set; }
    }

}
