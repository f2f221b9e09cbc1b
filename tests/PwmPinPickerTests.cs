/*
 * Checks that the PWM pin picker builds its own value list of the board's pins. Placing it wires
 * the list, changing Board rebuilds that same list, and the Refresh Pins menu item rebuilds it
 * again after the list has been altered.
 */
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Xunit;

namespace Penguino.Tests
{
    public class PwmPinPickerTests
    {
        [Fact]
        public void Placing_WiresAListOfTheBoardsPinsThatBoardAndRefreshRebuild()
        {
            var doc = new GH_Document();
            var picker = new PwmPinPickerComponent();
            doc.AddObject(picker, false);

            // Placing the picker alone creates a value list, adds it to the document and wires it
            // as the only source of Pin.
            var list = (GH_ValueList)Assert.Single(Bench.Input(picker, "Pin").Sources);
            Assert.Contains(list, doc.Objects);
            Assert.Equal(new[] { "D3", "D5", "D6", "D9", "D10", "D11" }, list.ListItems.Select(i => i.Name));
            Assert.Equal("D9", list.ListItems.Single(i => i.Selected).Name);
            Assert.Equal(9, Bench.Output(picker, "Pin"));

            // Switching the board refills the same list object with 20 GPIO entries, and the
            // output becomes 0.
            Bench.Set(picker, ("Board", "esp32"));
            Assert.Equal(20, list.ListItems.Count);
            Assert.All(list.ListItems, i => Assert.StartsWith("GPIO", i.Name));
            Assert.Equal(0, Bench.Output(picker, "Pin"));

            // Selecting another item and deleting an entry puts the list out of step with the
            // board. Refresh Pins must restore all 20 entries and bring the output back to 0.
            list.SelectItem(3);
            list.ListItems.RemoveAt(0);
            var menu = new ToolStripDropDown();
            picker.AppendAdditionalMenuItems(menu);
            menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Refresh Pins").PerformClick();
            Assert.Equal(20, list.ListItems.Count);
            Assert.Equal(0, Bench.Output(picker, "Pin"));
        }
    }
}
