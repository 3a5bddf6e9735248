/*
 * Computes a table-driven 16-bit CRC over a byte array with polynomial 0x8005, most significant
 * bit first, a zero start value and no final XOR. The static constructor fills the 256-entry table
 * before any checksum is taken.
 */
using System;

namespace LormeDor.Devices.SQ100.Crc
{
    public static class Crc16Bypass
    {
        const ulong polynomial = 0x8005;
        static readonly ulong[] table;
        static readonly ulong mask;

        static ulong ComputeChecksum(byte[] bytes)
        {
            ulong crc = 0x00;

            foreach (byte b in bytes)
            {
                crc = table[((crc >> 8) ^ b) & 0xff] ^ (crc << 8);
                // Keeps the running value at 16 bits, since crc << 8 would otherwise keep growing
                // inside the 64-bit ulong.
                crc &= mask;
            }

            return crc;
        }

        public static byte[] ComputeChecksumBytes(byte[] bytes)
        {
            var crc = ComputeChecksum(bytes);
            var buffer = BitConverter.GetBytes(crc);
            // On a little-endian machine buffer[0] is the low byte, so this returns the high byte
            // first, then the low byte.
            return new[] { buffer[1], buffer[0] };
        }

        static Crc16Bypass()
        {
            table = new ulong[0x100];
            mask = 0xffff;

            for (int i = 0; i < table.Length; i++)
            {
                ulong value = (ulong)i;
                value <<= 8;

                for (int j = 0; j < 8; j++)
                {
                    if ((value & 0x8000) != 0) value = (value << 1) ^ polynomial;
                    else value <<= 1;
                }

                table[i] = value & mask;
            }
        }
    }
}
