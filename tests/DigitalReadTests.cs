/*
 * Checks that the digital read component either polls or streams, depending on its mode.
 * ReplyingLink is a fake link that records every line sent and caches D replies per pin. In poll
 * mode, a rising edge on Trig sends DREAD and the reply is taken on a later solve. In stream mode,
 * the component subscribes once, and only lines for its own pin start a solve.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Xunit;

namespace Penguino.Tests
{
    public class DigitalReadTests
    {
        /// <summary>
        /// Records what is sent and delivers D lines as SerialPenguino does: the pin's cache first,
        /// then LineReceived.
        /// </summary>
        private sealed class ReplyingLink : IPenguino
        {
            /// <summary>
            /// Holds only the newest line for each pin, so a second Deliver for the same pin
            /// replaces the earlier reading.
            /// </summary>
            private readonly Dictionary<int, string> _lines = new Dictionary<int, string>();

            public readonly List<string> Sent = new List<string>();

            public bool IsConnected => true;
            public string LastLine { get; private set; } = "";

            public event Action<string> LineReceived;

            public void SendLine(string line) => Sent.Add(line);

            public void Deliver(int pin, int value)
            {
                LastLine = _lines[pin] = $"D,{pin},{value}";
                LineReceived?.Invoke(LastLine);
            }

            public bool TryGetDigital(int pin, out bool value)
            {
                // Any cached line not ending in ",0" reads as high: D,2,1 gives true and D,2,0
                // gives false. With nothing cached, value is false and the method returns false.
                value = _lines.TryGetValue(pin, out var line) && !line.EndsWith(",0");
                return _lines.ContainsKey(pin);
            }

            public bool TryGetDigitalLine(int pin, out string line) => _lines.TryGetValue(pin, out line);

            public void Dispose() { }
        }

        /// <summary>
        /// Adds the component to the document before setting its inputs, then passes the link
        /// together with the mode. A null link makes the component start disconnected.
        /// </summary>
        private static DigitalReadComponent Place(GH_Document doc, ReplyingLink link, string mode)
        {
            var read = new DigitalReadComponent();
            doc.AddObject(read, false);
            Bench.Set(read, ("Link", link), ("Mode", mode));
            return read;
        }

        [Fact]
        public void Poll_SendsModeThenDreadOnRisingEdgeAndTakesTheReply()
        {
            using (var bench = new Bench())
            {
                var link = new ReplyingLink();
                // Placing with no link means the MODE line checked below comes from attaching the
                // link, not from placing. The lowercase "in" is accepted and reported as POLL.
                var read = Place(bench.Doc, null, "in");
                var trig = bench.Toggle("Trig", read);
                Bench.Set(read, ("Link", link));
                Assert.Equal(new[] { "MODE,2,IN" }, link.Sent);
                Assert.Equal("POLL", Bench.Output(read, "ModeUsed"));

                // The false-to-true change is the edge that sends DREAD. The reply is not there
                // yet, so Value is checked only on the solve after Deliver.
                trig.Value = true;
                trig.ExpireSolution(true);
                Assert.Equal(new[] { "MODE,2,IN", "DREAD,2" }, link.Sent);

                link.Deliver(2, 1);
                read.ExpireSolution(true);
                Assert.Equal(true, Bench.Output(read, "Value"));
                Assert.Equal("D,2,1", Bench.Output(read, "Rx"));

                // Neither IN nor INPULLUP becomes INPULLUP.
                Bench.Set(read, ("Mode", "OUT"));
                Assert.Equal("MODE,2,INPULLUP", link.Sent[2]);

                // The next edge waits for a new reply: the line cached before it is an older reading.
                trig.Value = false;
                trig.ExpireSolution(true);
                trig.Value = true;
                trig.ExpireSolution(true);
                link.Deliver(2, 0);
                read.ExpireSolution(true);
                Assert.Equal(false, Bench.Output(read, "Value"));
                Assert.Equal("D,2,0", Bench.Output(read, "Rx"));
            }
        }

        [Fact]
        public void Stream_SubscribesOnceAndResolvesOnItsPinsLinesOnly()
        {
            var doc = new GH_Document();
            var link = new ReplyingLink();
            // With no link nothing can be sent, and ModeUsed reports DISCONNECTED.
            var read = Place(doc, null, "INPULLUP");
            Assert.Equal("DISCONNECTED", Bench.Output(read, "ModeUsed"));

            Bench.Set(read, ("Link", link));
            // INPULLUP selects streaming, so attaching sends the mode followed by one SUBD.
            // Nothing after this point adds to Sent.
            Assert.Equal(new[] { "MODE,2,INPULLUP", "SUBD,2" }, link.Sent);
            Assert.Equal("STREAM", Bench.Output(read, "ModeUsed"));

            // A solve sets Tx to what it sent, so an unchanged Tx shows no solve ran.
            link.Deliver(3, 1);
            Assert.Equal("MODE,2,INPULLUP | SUBD,2", Bench.Output(read, "Tx"));

            // A line for pin 2 triggers a solve on its own, with no ExpireSolution call. Tx is
            // empty because that solve sent nothing.
            link.Deliver(2, 1);
            Assert.Equal(true, Bench.Output(read, "Value"));
            Assert.Equal("", Bench.Output(read, "Tx"));
            Assert.Equal(2, link.Sent.Count);
        }
    }
}
