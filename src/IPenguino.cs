/*
 * Common contract for a line-based device link: send text lines, read the last line, get cached
 * digital pin states and subscribe to incoming lines.
 */
using System;

namespace Penguino
{
    public interface IPenguino : IDisposable
    {
        bool IsConnected { get; }
        string LastLine { get; }

        event Action<string> LineReceived;

        void SendLine(string line);

        bool TryGetDigital(int pin, out bool value);
        bool TryGetDigitalLine(int pin, out string line);
    }
}
