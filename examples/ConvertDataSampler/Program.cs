using System;
using Evteria.DataSampler.Converter;

// dotnet run --project examples/ConvertDataSampler -- <data-sampler file> <output file> <XLSX|CSV>
new Converter().Convert(args[0], args[1], Enum.Parse<Format>(args[2], true));
