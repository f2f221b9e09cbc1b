/*
 * Wraps a serial port as a line-based link. The constructor opens the port and subscribes OnData,
 * which drains every available line, stores it in LastLine, parses lines of the form D,pin,value
 * into two per-pin caches and raises LineReceived. SendLine writes one line only while the port is
 * open. Dispose unsubscribes the handler, closes and releases the port, then sets Port to null so
 * IsConnected turns false.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO.Ports;

namespace Penguino
{
    public sealed class SerialPenguino : IPenguino
    {
        public SerialPort Port { get; private set; }

        public bool IsConnected => Port != null && Port.IsOpen;

        public event Action<string> LineReceived;

        public bool TryGetDigital(int pin, out bool value) => _digital.TryGetValue(pin, out value);
        public bool TryGetDigitalLine(int pin, out string line) => _digitalLine.TryGetValue(pin, out line);

        public string LastLine { get; private set; } = "";

        // parsed D lines (from Arduino): pin -> state, pin -> raw line
        private readonly ConcurrentDictionary<int, bool> _digital = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Concurrent dictionaries are used because OnData runs on the port's event thread while
        /// TryGetDigital and TryGetDigitalLine may be called from another thread.
        /// </summary>
        private readonly ConcurrentDictionary<int, string> _digitalLine = new ConcurrentDictionary<int, string>();

        public SerialPenguino(string com, int baud)
        {
            // The 10 ms ReadTimeout makes ReadLine throw quickly when no full line has arrived,
            // and the empty catch in OnData then ends that batch.
            Port = new SerialPort(com, baud)
            {
                NewLine = "\n",
                ReadTimeout = 10,
                WriteTimeout = 200
            };
            Port.DataReceived += OnData;
            Port.Open();
        }

        private void OnData(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                while (Port != null && Port.IsOpen && Port.BytesToRead > 0)
                {
                    var line = Port.ReadLine().Trim('\r', '\n');
                    if (line.Length == 0) continue;

                    LastLine = line;

                    if (line.StartsWith("D,", StringComparison.OrdinalIgnoreCase))
                    {
                        var parts = line.Split(',');
                        // Example: "D,7,1" splits into three parts and stores pin 7 as true along
                        // with the raw line; any nonzero value counts as true, and a line with
                        // extra fields or non-integer parts leaves the caches unchanged.
                        if (parts.Length == 3 &&
                            int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int pin) &&
                            int.TryParse(parts[2].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                        {
                            _digital[pin] = value != 0;
                            _digitalLine[pin] = line;
                        }
                    }

                    // Raised for every nonempty line, whether or not it parsed, on the serial
                    // event thread.
                    LineReceived?.Invoke(line);
                }
            }
            catch { }
        }

        public void SendLine(string line)
        {
            if (!IsConnected) return;
            if (string.IsNullOrWhiteSpace(line)) return;

            Port.WriteLine(line);
        }

        public void Dispose()
        {
            try
            {
                if (Port != null)
                {
                    Port.DataReceived -= OnData;
                    if (Port.IsOpen) Port.Close();
                    Port.Dispose();
                }
            }
            catch { }

            Port = null;
        }
    }
}
