/*
 * Writes byte arrays, ASCII strings and 32-bit integers straight onto a caller-supplied stream.
 * Nothing marks where one field ends and the next begins, so a reader must know each field's size
 * in advance.
 */
using System;
using System.Text;
using System.IO;

namespace Evteria.DigitalSignature.Verifier
{
    class ConfusingBinaryWriter : IDisposable
    {
        Stream _stream;
        internal ConfusingBinaryWriter(Stream stream)
        {
            _stream = stream;
        }
        internal void Write(byte[] data)
        {
            _stream.Write(data, 0, data.Length);
        }

        internal void Write(string data)
        {
            Write(getDataFromString(data));
        }

        internal void Write(int data)
        {
            Write(getDataFromInt(data));
        }

        byte[] getDataFromString(string data)
        {
            return Encoding.ASCII.GetBytes(data);
        }

        /// <summary>
        /// Writes four bytes with the least significant first, taking the remainder by 256 at each
        /// step; 300 becomes 44, 1, 0, 0.
        /// </summary>
        byte[] getDataFromInt(int data)
        {
            byte[] result = new byte[4];
            for(int i = 0; i < 4; i++)
            {
                result[i] = (byte)(data % 256);
                data = data / 256;
            }
            return result;
        }

        /// <summary>
        /// Only drops the reference, so the stream stays open and its owner can still read it.
        /// </summary>
        public void Dispose()
        {
            _stream = null;
        }
    }
}
