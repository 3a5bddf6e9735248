/*
 * Checks the SQ100 controller's checksum against a bit-by-bit CRC-16/BUYPASS kept here, and checks
 * its port writes against the bytes that arrive at the far end of a socat pty pair. Each port test
 * makes a fresh temp directory for its pty links, so tests never share them. A TimeoutException
 * from the far end is how a test sees that no frame came.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using LormeDor.Devices.SQ100.Crc;
using Xunit;

namespace LormeDor.Devices.SQ100.Tests
{
    public class SoltControllerTests
    {
        // CRC-16/BUYPASS bit by bit: polynomial 0x8005, initial value 0, no reflection, no final XOR.
        private static ushort Crc16Buypass(byte[] bytes)
        {
            ushort crc = 0;
            foreach (var b in bytes)
            {
                // Each byte enters the top half of the register. For a lone byte 0x01, the eight
                // steps shift 0x0100 up to 0x8000 and then out, leaving 0x0000 ^ 0x8005 = 0x8005.
                crc ^= (ushort)(b << 8);
                for (var i = 0; i < 8; i++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x8005) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        private static string TempDirectory()
        {
            return Directory.CreateTempSubdirectory("sq100-").FullName;
        }

        [Fact]
        public void ChecksumIsCrc16BuypassHighByteFirst()
        {
            var check = Encoding.ASCII.GetBytes("123456789");

            Assert.Equal(0xFEE8, Crc16Buypass(check));
            // The library's Crc16Bypass must give the same value, high byte first.
            Assert.Equal(new byte[] { 0xFE, 0xE8 }, Crc16Bypass.ComputeChecksumBytes(check));
        }

        [Fact]
        public void SendDataWritesOneFrameToThePort()
        {
            var dir = TempDirectory();
            using var pair = new SocatPair(Path.Combine(dir, "near"), Path.Combine(dir, "far"));
            using var controller = new SoltController(pair.NearEnd);

            controller.SendData("1234", "0042", "00");

            // The expected 18-byte frame is 0x01, then 14 checksummed bytes (0x32, the three ASCII
            // fields in the order passed, then 0x00 0x02 0x03), then the CRC's high byte, its low
            // byte and 0x04.
            var inner = new byte[] { 0x32 }.Concat(Encoding.ASCII.GetBytes("1234004200"))
                .Concat(new byte[] { 0x00, 0x02, 0x03 }).ToArray();
            var crc = Crc16Buypass(inner);
            var expected = new byte[] { 0x01 }.Concat(inner)
                .Concat(new[] { (byte)(crc >> 8), (byte)crc, (byte)0x04 }).ToArray();
            Assert.Equal(expected, pair.ReadFrame());
        }

        [Fact]
        public void OpeningAMissingPortThrows()
        {
            // Any exception type passes, since only the failure to open is pinned.
            Assert.ThrowsAny<Exception>(() => new SoltController(Path.Combine(TempDirectory(), "none")));
        }

        [Fact]
        public void ShortTxidThrowsAndSendsNothing()
        {
            var dir = TempDirectory();
            using var pair = new SocatPair(Path.Combine(dir, "near"), Path.Combine(dir, "far"));
            using var controller = new SoltController(pair.NearEnd);

            Assert.Throws<ArgumentException>(() => controller.SendData("12", "0042", "00"));
            // The first Read gives up after the far end's 1000 ms ReadTimeout, so this proves that
            // no byte reached the port.
            Assert.Throws<TimeoutException>(() => pair.ReadFrame());
        }
    }
}
