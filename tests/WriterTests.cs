/*
 * Checks the writer components through the bench's receiver. Value writers send a clamped line
 * whenever an input changes, and again on a rising Trig edge. Servo attach and detach send only on
 * the edge. The 360 servo move must format numbers the same way under any culture. The stepper
 * writer must configure, enable and move each axis, and send a stop ahead of a move. The
 * assertions expect Received to list only the lines that arrived since its previous call.
 */
using System.Globalization;
using System.Threading;
using Grasshopper.Kernel;
using Xunit;

namespace Penguino.Tests
{
    public class WriterTests
    {
        /// <summary>
        /// Wires a toggle into Trig: false sends nothing, the rising edge sends the lines, and a Trig
        /// held true sends nothing more.
        /// </summary>
        private static void AssertSendsOnRisingEdgeOnly(Bench bench, GH_Component[] components, params string[] lines)
        {
            var trig = bench.Toggle("Trig", components);
            Assert.Empty(bench.Received());

            trig.Value = true;
            trig.ExpireSolution(true);
            Assert.Equal(lines, bench.Received());

            trig.ExpireSolution(true);
            Assert.Empty(bench.Received());
        }

        [Fact]
        public void LedPwm_SendsClampedValueOnChangeAndEverySolveWithAlwaysSend()
        {
            using (var bench = new Bench())
            {
                // 400 is clamped to the 0–255 range, giving LED,9,255. The expected line shows pin
                // 9 when no pin is set.
                var led = bench.Add(new LedPwmComponent(), ("Value", 400));
                Assert.Equal(new[] { "LED,9,255" }, bench.Received());

                // Unchanged inputs send nothing, and Sent is an empty string on that solve.
                led.ExpireSolution(true);
                Assert.Empty(bench.Received());
                Assert.Equal("", Bench.Output(led, "Sent"));

                Bench.Set(led, ("Always Send", true));
                led.ExpireSolution(true);
                // Two lines arrive: one from the solve that Set runs when Always Send changes, and
                // one from the explicit ExpireSolution, even though the value is the same.
                Assert.Equal(new[] { "LED,9,255", "LED,9,255" }, bench.Received());
            }
        }

        [Fact]
        public void DigitalWrite_SendsOnChangeOrOnTrigRisingEdge()
        {
            using (var bench = new Bench())
            {
                // A true Value goes out as 1, on pin 7 when no pin is given.
                var write = bench.Add(new DigitalWriteComponent(), ("Value", true));
                Assert.Equal(new[] { "DWRITE,7,1" }, bench.Received());

                write.ExpireSolution(true);
                Assert.Empty(bench.Received());

                AssertSendsOnRisingEdgeOnly(bench, new GH_Component[] { write }, "DWRITE,7,1");
            }
        }

        [Fact]
        public void PwmWrite_SendsClampedValueOnChangeOrOnTrigRisingEdge()
        {
            using (var bench = new Bench())
            {
                // -5 is clamped up to 0.
                var pwm = bench.Add(new PwmWriteComponent(), ("PWM", -5));
                Assert.Equal(new[] { "PWM,9,0" }, bench.Received());

                pwm.ExpireSolution(true);
                Assert.Empty(bench.Received());

                AssertSendsOnRisingEdgeOnly(bench, new GH_Component[] { pwm }, "PWM,9,0");
            }
        }

        [Fact]
        public void ServoWrite_SendsClampedAngleOnChangeOrOnTrigRisingEdge()
        {
            using (var bench = new Bench())
            {
                // 200 is clamped down to 180 degrees.
                var servo = bench.Add(new ServoWriteComponent(), ("Angle", 200));
                Assert.Equal(new[] { "SERVO,9,180" }, bench.Received());

                servo.ExpireSolution(true);
                Assert.Empty(bench.Received());

                AssertSendsOnRisingEdgeOnly(bench, new GH_Component[] { servo }, "SERVO,9,180");
            }
        }

        [Fact]
        public void ServoAttachAndDetach_SendOnTrigRisingEdgeOnly()
        {
            using (var bench = new Bench())
            {
                // Neither component sends when placed, even with the detach pin set. One shared
                // toggle edge then sends both lines.
                var attach = bench.Add(new ServoAttachComponent());
                var detach = bench.Add(new ServoDetachComponent(), ("Pin", 5));
                Assert.Empty(bench.Received());

                AssertSendsOnRisingEdgeOnly(bench, new GH_Component[] { attach, detach }, "SATT,9", "SDET,5");
            }
        }

        [Fact]
        public void Servo360Move_SendsInvariantNumbersOnTrigRisingEdgeAndSentOnlyThen()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 12.5 would format as 12,5 and add a field to the comma-separated line,
            // so the expected 12.5 requires invariant formatting. Dir -3 is expected to go out as
            // -1.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var bench = new Bench())
                {
                    var move = bench.Add(new Servo360MoveComponent(), ("Dir", -3), ("Amount", 12.5));
                    var trig = bench.Toggle("Trig", move);
                    Assert.Equal(false, Bench.Output(move, "Sent"));

                    trig.Value = true;
                    trig.ExpireSolution(true);
                    Assert.Equal(new[] { "CSMOVE,4,-1,12.5,1,70,5.5" }, bench.Received());
                    Assert.Equal(true, Bench.Output(move, "Sent"));

                    // Sent is true only on the solve that sent the line, and the next plain solve
                    // sets it back to false.
                    move.ExpireSolution(true);
                    Assert.Empty(bench.Received());
                    Assert.Equal(false, Bench.Output(move, "Sent"));
                }
            }
            finally
            {
                // Restoring the culture keeps later tests on this thread from running under de-DE.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void StepperWrite_ConfiguresEnablesAndMovesEachAxisAndStopsBeforeAMove()
        {
            using (var bench = new Bench())
            {
                var stepper = bench.Add(new StepperWriteComponent(), ("Steps", 200));
                // A single change of Steps sends configure, enable and move for the default axis
                // 0, in that order.
                Assert.Equal(new[] { "STEPCFG,0,0,18,19,-1,-1", "STEPEN,0,1", "STEPMOV,0,200,800" }, bench.Received());

                // Changing the axis resends all three lines for axis 1.
                Bench.Set(stepper, ("Axis", 1));
                Assert.Equal(new[] { "STEPCFG,1,0,18,19,-1,-1", "STEPEN,1,1", "STEPMOV,1,200,800" }, bench.Received());

                var stop = bench.Toggle("Stop", stepper);
                var trig = bench.Toggle("Trig", stepper);
                Assert.Empty(bench.Received());
                stop.Value = true;
                trig.Value = true;
                // ExpireSolution(false) marks Stop expired without solving, so the one solve
                // started by Trig sees both toggles true. The stop line is expected before the
                // move.
                stop.ExpireSolution(false);
                trig.ExpireSolution(true);
                Assert.Equal(new[] { "STEPSTOP,1", "STEPMOV,1,200,800" }, bench.Received());
            }
        }
    }
}
