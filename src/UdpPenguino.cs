/*
 * Implements the link over UDP. Each SendLine encodes one newline-terminated line as UTF-8 and
 * sends it as a single datagram to the fixed remote endpoint. Nothing in this class receives data,
 * so the digital caches stay empty and LineReceived is never raised here. LastLine holds the last
 * line sent, not one received, and IsConnected only means Dispose has not run.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Penguino
{
    public sealed class UdpPenguino : IPenguino
    {
        private readonly UdpClient _udp;
        private readonly IPEndPoint _remote;
        private bool _disposed;

        public bool IsConnected => !_disposed;

        public event Action<string> LineReceived;

        // parsed D lines (from Arduino) - optional cache
        private readonly System.Collections.Concurrent.ConcurrentDictionary<int, bool> _digital
            = new System.Collections.Concurrent.ConcurrentDictionary<int, bool>();
        private readonly System.Collections.Concurrent.ConcurrentDictionary<int, string> _digitalLine
            = new System.Collections.Concurrent.ConcurrentDictionary<int, string>();

        public bool TryGetDigital(int pin, out bool value) => _digital.TryGetValue(pin, out value);
        public bool TryGetDigitalLine(int pin, out string line) => _digitalLine.TryGetValue(pin, out line);

        public string LastLine { get; private set; } = "";

        public UdpPenguino(string ip, int port, int localPort = 0)
        {
            // IPAddress.Parse throws on a malformed address, so a bad IP makes the constructor
            // fail before any socket is created.
            _remote = new IPEndPoint(IPAddress.Parse(ip), port);

            // localPort 지정 시 해당 포트에 바인드 (ESP32에서 회신 받기 쉬움)
            _udp = (localPort > 0) ? new UdpClient(localPort) : new UdpClient();
        }

        public void SendLine(string line)
        {
            if (_disposed) return;
            if (string.IsNullOrWhiteSpace(line)) return;

            // A newline is added only if missing, so SERVO,9,90 and SERVO,9,90\n both go out as
            // the same datagram.
            if (!line.EndsWith("\n")) line += "\n";
            var bytes = Encoding.UTF8.GetBytes(line);

            _udp.Send(bytes, bytes.Length, _remote);
            LastLine = line.TrimEnd('\r', '\n');
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            try { _udp.Close(); } catch { }
            try { _udp.Dispose(); } catch { }
        }
    }
}
