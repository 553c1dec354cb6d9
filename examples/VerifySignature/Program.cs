using System;
using Evteria.DigitalSignature.Verifier;

// dotnet run --project examples/VerifySignature -- <file> <signature JSON file>
var (isSignatureValid, info) = await new SignatureVerifier().Verify(args[0], args[1]);
Console.WriteLine(isSignatureValid ? "valid" : "not valid");
Console.WriteLine($"date-time {info.DateTime:o}, numerator {info.Numerator}, serial number {info.SerialNumber}");
