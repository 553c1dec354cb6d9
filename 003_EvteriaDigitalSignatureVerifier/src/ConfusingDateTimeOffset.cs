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
            var _dummyOffset = new DateTimeOffset(_dateTime);
            return (int)_dummyOffset.ToUnixTimeSeconds();
        }
    }
}
