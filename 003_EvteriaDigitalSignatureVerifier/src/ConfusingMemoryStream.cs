/*
 * A MemoryStream subtype that adds only a parameterless constructor.
 */
using System.IO;

namespace Evteria.DigitalSignature.Verifier
{
    class ConfusingMemoryStream : MemoryStream
    {
        public ConfusingMemoryStream() : base()
        { }
    }
}
