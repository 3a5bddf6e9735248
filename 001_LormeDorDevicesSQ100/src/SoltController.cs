/*
 * Sends fixed-layout frames to a serial controller at 9600 baud. The constructor opens the port,
 * and SendData builds an 18-byte frame through ConstructPacket and writes it, retrying up to five
 * times. The frame is SOH, a 14-byte body, the body's two-byte CRC from Crc16Bypass, then EOT.
 * Dispose closes and releases the port.
 */
using System;
using System.IO.Ports;
using LormeDor.Devices.SQ100.Crc;

namespace LormeDor.Devices.SQ100
{
    internal class SoltConst
    {
        public const byte SOH = 0x01;
        public const byte STX = 0x02;
        public const byte ETX = 0x03;
        public const byte EOT = 0x04;
        public const byte GPIDOnly = 0x32;
    }

    public class SoltController : IDisposable
    {
        private readonly SerialPort _serialPort;

        public SoltController(string controllerPort)
        {
            _serialPort = new SerialPort(controllerPort, 9600);
            _serialPort.ReadTimeout = 2000;
            _serialPort.WriteTimeout = 2000;
            _serialPort.Open();
        }

        public void SendData(string Txid, string Display, string Gpid)
        {
            var message = ConstructPacket(Txid, Display, Gpid);

            //try resending 5 times if exception is thrown
            var messageSend = false;
            // Each caught exception replaces this, so when all five attempts fail the thrown
            // exception wraps the last one.
            var exc = new Exception();
            for (var i = 0; i < 5 && !messageSend; i++)
            {
                try
                {
                    _serialPort.Write(message, 0, message.Length);
                    messageSend = true;
                }
                catch (Exception ex)
                {
                    exc = ex;
                }
            }

            if (!messageSend) throw new Exception("Couldn`t send message to SQ100 controller", exc);
        }

        private void Restart()
        {
            // Open throws on a port that is already open, so the port is closed first.
            if (_serialPort.IsOpen)
            {
                _serialPort.Close();
            }
            _serialPort.ReadTimeout = 2000;
            _serialPort.WriteTimeout = 2000;
            _serialPort.Open();
        }

        private byte[] ConstructPacket(string Txid, string Display, string Gpid)
        {
            var txidBytes = System.Text.Encoding.ASCII.GetBytes(Txid);
            var displayBytes = System.Text.Encoding.ASCII.GetBytes(Display);
            var gpidBytes = System.Text.Encoding.ASCII.GetBytes(Gpid);

            // Body layout: type byte, Txid at 1-4, Display at 5-8, Gpid at 9-10, a zero byte, then
            // STX and ETX.
            var rawMessage = new byte[14];
            rawMessage[0] = SoltConst.GPIDOnly;
            // Exactly 4, 4 and 2 bytes are copied, so longer strings are cut and shorter ones make
            // BlockCopy throw ArgumentException.
            Buffer.BlockCopy(txidBytes, 0, rawMessage, 1, 4);
            Buffer.BlockCopy(displayBytes, 0, rawMessage, 5, 4);
            Buffer.BlockCopy(gpidBytes, 0, rawMessage, 9, 2);
            rawMessage[11] = 0x00;
            rawMessage[12] = SoltConst.STX;
            rawMessage[13] = SoltConst.ETX;

            // The CRC covers only this 14-byte body, not SOH or EOT.
            var checksum = Crc16Bypass.ComputeChecksumBytes(rawMessage);

            // 1 SOH + 14 body + 2 CRC + 1 EOT = 18 bytes.
            var message = new byte[18];
            message[0] = SoltConst.SOH;
            Buffer.BlockCopy(rawMessage, 0, message, 1, 14);
            Buffer.BlockCopy(checksum, 0, message, 15, 2);
            message[17] = SoltConst.EOT;

            return message;
        }

        public void Dispose()
        {
            if (_serialPort.IsOpen) _serialPort.Close();
            _serialPort.Dispose();
        }
    }
}
