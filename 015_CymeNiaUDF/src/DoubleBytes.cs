/*
 * Lays a double and its eight bytes over the same storage, so setting Value exposes byte0 to byte7
 * and setting the bytes changes Value, in the machine's byte order.
 */
using System.Runtime.InteropServices;

namespace CymeNia.UDF
{
    [StructLayout(LayoutKind.Explicit)]
    internal struct DoubleBytes
    {
        [FieldOffset(0)]
        public byte byte0;

        [FieldOffset(1)]
        public byte byte1;

        [FieldOffset(2)]
        public byte byte2;

        [FieldOffset(3)]
        public byte byte3;

        [FieldOffset(4)]
        public byte byte4;

        [FieldOffset(5)]
        public byte byte5;

        [FieldOffset(6)]
        public byte byte6;

        [FieldOffset(7)]
        public byte byte7;

        [FieldOffset(0)]
        public double Value;
    }
}
