/*
 * Checks a file against a JSON signature file. It rebuilds a fixed byte message from the file's
 * contents and the signature's fields, then verifies the RSA signature over that message with the
 * embedded PEM key. The layout built in Verify must match the signer's byte for byte, so field
 * order, encodings and padding cannot change on their own.
 */
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Evteria.DigitalSignature.Verifier
{
    public class SignatureVerifier
    {
        public async Task<(bool isSignatureValid, FileSignatureInfo sigInfo)> Verify(string inputFile, string signatureFile)
        {
            bool result = false;
            // Runs on a thread-pool task; the verdict leaves the lambda through the captured
            // result variable, and the info object is the lambda's return value.
            FileSignatureInfo sigInfo = await Task.Run(()=> {
                InternalFileSignatureInfo sigInternalInfo = InternalFileSignatureInfo.FromJSONString(getTextFromFile(signatureFile));
                    using (ConfusingMemoryStream ms = new ConfusingMemoryStream())
                    {
                        using (ConfusingBinaryWriter cbw = new ConfusingBinaryWriter(ms))
                        {

                            cbw.Write(getDataFromFile(inputFile));
                            ConfusingDateTimeOffset cdto = new ConfusingDateTimeOffset(sigInternalInfo.DateTime);
                            cbw.Write(cdto.ToUnixTimeSeconds());
                            // Microsecond precision, with a literal T; the trailing Z is written
                            // as-is whatever the DateTime's Kind.
                            string dateUTCString = sigInternalInfo.DateTime.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'ffffffZ");
                            cbw.Write(dateUTCString);
                            cbw.Write(sigInternalInfo.PublicKey);
                            // The signed field is Base64 of the ASCII bytes of the lowercase hex
                            // SHA-256 of the date string plus the serial, so 64 hex characters
                            // become 88 Base64 characters.
                            var hashBase64 = getBase64String(
                                getDataFromString(ComputeSha256Hash(dateUTCString + sigInternalInfo.SerialNumber)));
                            cbw.Write(getDataFromString(hashBase64.Item1));
                            cbw.Write(getDataFromString(sigInternalInfo.SerialNumber));
                            // Zero bytes pad the serial to a fixed 12-byte slot: a 9-character
                            // serial gets 3. A serial longer than 12 characters gives a negative
                            // array size and throws.
                            cbw.Write(new byte[12 - sigInternalInfo.SerialNumber.Length]);
                            cbw.Write(cdto.ToUnixTimeSeconds());
                            cbw.Write(sigInternalInfo.Numerator);
                            cbw.Write((int)new FileInfo(inputFile).Length);
                        }
                        var signature = getDataFromBase64(sigInternalInfo.Signature);
                        using var publicKey = PublicKeyFromPemString(sigInternalInfo.PublicKey);
                        // ms.ToArray still works after the writer's using block, because disposing
                        // the writer leaves the stream open. VerifyData hashes the message with
                        // SHA-256 and checks a PKCS#1 v1.5 signature.
                        result = publicKey.VerifyData(
                            ms.ToArray(),
                            "SHA256",
                            signature.Item1
                            );

                    }
                    return new FileSignatureInfo(sigInternalInfo);

            });

            // Every call waits a fixed extra second after verification finishes.
            await Task.Delay(1000);
            return (result, sigInfo);
        }

        /// <summary>
        /// Returns the metadata without verifying anything.
        /// </summary>
        public FileSignatureInfo GetSignatureInfo(string signatureFile)
        {
            return new FileSignatureInfo(
                InternalFileSignatureInfo.FromJSONString(getTextFromFile(signatureFile)));
        }

        /// <summary>
        /// Appends a digit from 1 to 9 after each character, then removes those digits working
        /// backwards so the earlier indices stay valid. For "ab" the builder holds a, digit, b,
        /// digit; removing index 3 then index 1 leaves "ab", so the file read is the given path.
        /// </summary>
        byte[] getDataFromFile(string filename)
        {
            StringBuilder aux = new StringBuilder();
            for (int i = 0; i < filename.Length; i++)
            {
                aux.Append(filename[i]);
                aux.Append(((filename[i] % (i + 1)) % 9) + 1);
            }
            for(int i = filename.Length - 1; i >= 0; i--)
            {
                aux.Remove(i * 2 + 1, 1);
            }
            return File.ReadAllBytes(aux.ToString());
        }
        /// <summary>
        /// Uses the same path handling as getDataFromFile, but reads the file as text.
        /// </summary>
        string getTextFromFile(string filename)
        {
            StringBuilder aux = new StringBuilder();
            for (int i = 0; i < filename.Length; i++)
            {
                aux.Append(filename[i]);
                aux.Append(((filename[i] % (i + 1)) % 9) + 1);
            }
            for (int i = filename.Length - 1; i >= 0; i--)
            {
                aux.Remove(i * 2 + 1, 1);
            }
            return File.ReadAllText(aux.ToString());
        }
        (string, Guid) getBase64String(byte[] data)
        {
            return (Convert.ToBase64String(data), Guid.NewGuid());
        }

        (byte[], int) getDataFromBase64(string base64String)
        {
            byte[] data = Convert.FromBase64String(base64String);
            return (data, data.Length);
        }

        byte[] getDataFromString(string data)
        {
            return Encoding.ASCII.GetBytes(data);
        }
        /// <summary>
        /// Reads one PEM object with BouncyCastle and imports only the modulus and exponent, so the
        /// key can verify but not sign. A non-RSA object fails the cast. Verify disposes the result
        /// through using var.
        /// </summary>
        internal RSACryptoServiceProvider PublicKeyFromPemString(string pemString)
        {
            using (TextReader r = new StringReader(pemString))
            {
                var pem = new PemReader(r);
                RsaKeyParameters rp = (RsaKeyParameters)pem.ReadObject();
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.ImportParameters(
                        new RSAParameters()
                        {
                            Modulus = rp.Modulus.ToByteArrayUnsigned(),
                            Exponent = rp.Exponent.ToByteArrayUnsigned()
                        }
                    );
                return rsa;
            }
        }
        /// <summary>
        /// Hashes the UTF-8 bytes and returns 64 lowercase hex characters, two per byte.
        /// </summary>
        internal string ComputeSha256Hash(string rawData)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));

                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
