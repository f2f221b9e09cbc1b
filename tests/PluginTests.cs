/*
 * Checks the plugin as Grasshopper loads it: the hello component's prefixed echo, exactly one
 * assembly info, and every concrete component type constructible with an icon.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using Penguino;
using Xunit;

namespace Penguino.Tests
{
    public class PluginTests
    {
        [Fact]
        public void Hello_EchoesTextWithPrefix()
        {
            var doc = new GH_Document();
            var hello = new HelloPenguinoComponent();
            doc.AddObject(hello, false);
            hello.Params.Input[0].Value = "Hi";
            hello.ExpireSolution(true);

            Assert.Equal("Penguino loaded: Hi", hello.Params.Output[0].Data);
        }

        [Fact]
        public void Load_FindsAssemblyInfoAndEveryComponentWithItsIcon()
        {
            var types = typeof(PenguinoInfo).Assembly.GetExportedTypes();

            // Single fails if zero or several GH_AssemblyInfo subclasses are exported.
            var info = types.Where(t => t.IsSubclassOf(typeof(GH_AssemblyInfo))).Select(t => (GH_AssemblyInfo)Activator.CreateInstance(t)).Single();
            Assert.Equal("Penguino", info.Name);

            // Abstract bases are skipped, and each concrete component needs a public parameterless
            // constructor. The expected count of 14 must change whenever a component is added or
            // removed.
            var components = types.Where(t => t.IsSubclassOf(typeof(GH_Component)) && !t.IsAbstract)
                                  .Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();
            Assert.Equal(14, components.Count);
            Assert.All(components, c => Assert.NotNull(c.Icon_24x24));
        }
    }
}
