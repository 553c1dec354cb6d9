/*
 * Converts a DateTime to Unix time in seconds, as a 32-bit int.
 */
using System;

namespace Evteria.DigitalSignature.Verifier
{
    class ConfusingDateTimeOffset
    {
        DateTime _dateTime;

        internal ConfusingDateTimeOffset(DateTime dateTime)
        {
            _dateTime = dateTime;
        }

        internal int ToUnixTimeSeconds()
        {
            // The offset follows the DateTime's Kind: Utc gives zero, while Local and Unspecified
            // use the machine's local offset.
            return (int)new DateTimeOffset(_dateTime).ToUnixTimeSeconds();
        }
    }
}
