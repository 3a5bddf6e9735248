using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace LormeDor.Devices.SQ100.Tests
{
    /// <summary>
    /// A virtual serial line made by socat: the near end is the port under test, the far end is
    /// read here as the SQ100 would read it.
    /// </summary>
    internal sealed class SocatPair : IDisposable
    {
        private readonly Process _socat;
        private readonly SerialPort _farEnd;

        public SocatPair(string nearEnd, string farEnd)
        {
            NearEnd = Path.GetFullPath(nearEnd);
            var farPath = Path.GetFullPath(farEnd);
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={NearEnd} pty,raw,echo=0,link={farPath}");
            if (!SpinWait.SpinUntil(() => File.Exists(NearEnd) && File.Exists(farPath), 5000))
            {
                Dispose();
                throw new InvalidOperationException("socat made no pty pair");
            }

            _farEnd = new SerialPort(farPath, 9600) { ReadTimeout = 1000 };
            _farEnd.Open();
        }

        public string NearEnd { get; }

        /// <summary>Reads one 18-byte frame; throws TimeoutException when none arrives.</summary>
        public byte[] ReadFrame()
        {
            var frame = new byte[18];
            for (var read = 0; read < frame.Length;)
            {
                read += _farEnd.Read(frame, read, frame.Length - read);
            }
            return frame;
        }

        /// <summary>The display field of the next frame.</summary>
        public string ReadDisplay()
        {
            return System.Text.Encoding.ASCII.GetString(ReadFrame(), 6, 4);
        }

        public void Dispose()
        {
            _farEnd?.Dispose();
            _socat.Kill();
            _socat.WaitForExit();
        }
    }
}
