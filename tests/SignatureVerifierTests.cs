/*
 * Checks a signature verifier against a file signed here. WriteSignedFile makes a fresh RSA key
 * and signs the file's bytes followed by the fields the verifier is expected to rebuild. It then
 * writes a signature JSON holding those fields, the public key and the signature. Two tests run
 * Verify on this pair, one as written and one after the file is changed. The third reads only the
 * info from the JSON.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Evteria.DigitalSignature.Verifier;
using Newtonsoft.Json;
using Xunit;

public class SignatureVerifierTests
{
    /// <summary>
    /// Whole seconds in UTC, so the JSON's date_time text, the Unix seconds and the formatted date
    /// all describe the same instant.
    /// </summary>
    static readonly DateTime SignedAt = new DateTime(2026, 12, 15, 10, 20, 30, DateTimeKind.Utc);

    // Signs a small file with a new RSA key over the bytes that Verify rebuilds, and writes the
    // signature JSON; returns the file's and the JSON's paths.
    static (string file, string signature) WriteSignedFile()
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "sampled data");
        using (RSA rsa = RSA.Create(2048))
        {
            string publicKey = rsa.ExportSubjectPublicKeyInfoPem();
            string serial = "ab12cd34";
            int seconds = (int)new DateTimeOffset(SignedAt).ToUnixTimeSeconds();
            // Six fractional digits, all zero here, then Z, for example ending in ":30.000000Z".
            // This string, not the JSON text, goes into the signed bytes and the hash.
            string date = SignedAt.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'ffffff") + "Z";
            // Lower-case hex of SHA-256 over the date text followed by the serial.
            string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(date + serial))).ToLowerInvariant();
            MemoryStream signed = new MemoryStream();
            // The field order must match the verifier's rebuild. BinaryWriter writes each int as
            // four little-endian bytes and each byte array raw with no length prefix, which is why
            // strings are turned into byte arrays first.
            BinaryWriter writer = new BinaryWriter(signed);
            writer.Write(File.ReadAllBytes(file));
            writer.Write(seconds);
            writer.Write(Encoding.ASCII.GetBytes(date + publicKey));
            writer.Write(Encoding.ASCII.GetBytes(Convert.ToBase64String(Encoding.ASCII.GetBytes(hash))));
            // NUL-padded to a fixed 12 bytes.
            writer.Write(Encoding.ASCII.GetBytes(serial.PadRight(12, '\0')));
            writer.Write(seconds);
            writer.Write(7);
            writer.Write((int)new FileInfo(file).Length);
            byte[] signature = rsa.SignData(signed.ToArray(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

            string json = Path.GetTempFileName();
            File.WriteAllText(json, JsonConvert.SerializeObject(new
            {
                date_time = "2026-12-15T10:20:30Z",
                numerator = 7,
                public_key = publicKey,
                serial_numer = serial,
                signature_file = Convert.ToBase64String(signature)
            }));
            return (file, json);
        }
    }

    static void AssertInfo(FileSignatureInfo info)
    {
        Assert.Equal(SignedAt, info.DateTime);
        Assert.Equal(7, info.Numerator);
        // The serial is written in lower case, so this expects the verifier to report it
        // upper-cased.
        Assert.Equal("AB12CD34", info.SerialNumber);
    }

    [Fact]
    public async Task VerifiesASignedFile()
    {
        (string file, string signature) = WriteSignedFile();
        (bool isSignatureValid, FileSignatureInfo info) = await new SignatureVerifier().Verify(file, signature);
        Assert.True(isSignatureValid);
        AssertInfo(info);
    }

    [Fact]
    public async Task RefusesAChangedFile()
    {
        (string file, string signature) = WriteSignedFile();
        // Only one character changes and the length stays the same, so the length field still
        // matches and only the content differs from what was signed.
        File.WriteAllText(file, "sampled dato");
        Assert.False((await new SignatureVerifier().Verify(file, signature)).isSignatureValid);
    }

    [Fact]
    public void ReadsTheSignatureInfo()
    {
        AssertInfo(new SignatureVerifier().GetSignatureInfo(WriteSignedFile().signature));
    }
}
