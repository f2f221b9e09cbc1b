using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Grasshopper.Kernel;

namespace Penguino.Tests
{
    /// <summary>
    /// A stand-in document with Connect UDP linked to a listener on 127.0.0.1, joined as the canvas
    /// joins them: what the writers send arrives at the listener.
    /// </summary>
    internal sealed class Bench : IDisposable
    {
        private readonly UdpClient _board = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

        public readonly GH_Document Doc = new GH_Document();
        public readonly ConnectUdpComponent Connect;

        public Bench()
        {
            var port = ((IPEndPoint)_board.Client.LocalEndPoint).Port;
            Connect = Add(new ConnectUdpComponent(), ("IP", "127.0.0.1"), ("Port", port), ("Connect", true));
        }

        /// <summary>
        /// Wires the link into a Link input, and sets the inputs before the first solve, so no
        /// default address is ever sent to.
        /// </summary>
        public T Add<T>(T component, params (string input, object value)[] inputs) where T : GH_Component
        {
            Doc.AddObject(component, false);
            if (component.Params.Input[0].Name == "Link") component.Params.Input[0].AddSource(Connect.Params.Output[0]);
            Set(component, inputs);
            return component;
        }

        public static void Set(GH_Component component, params (string input, object value)[] inputs)
        {
            foreach (var (input, value) in inputs) Input(component, input).Value = value;
            component.ExpireSolution(true);
        }

        /// <summary>
        /// A free-standing boolean, false, wired into the inputs as a Boolean Toggle is.
        /// </summary>
        public GH_Param Toggle(string input, params GH_Component[] components)
        {
            var toggle = new GH_Param { Value = false };
            Doc.AddObject(toggle, false);
            foreach (var component in components) Input(component, input).AddSource(toggle);
            toggle.ExpireSolution(true);
            return toggle;
        }

        public static GH_Param Input(GH_Component component, string name) => component.Params.Input.Single(p => p.Name == name);

        public static object Output(GH_Component component, string name) => component.Params.Output.Single(p => p.Name == name).Data;

        /// <summary>
        /// The lines received since the last call, in order.
        /// </summary>
        public List<string> Received()
        {
            var lines = new List<string>();
            IPEndPoint from = null;
            while (_board.Available > 0)
                lines.Add(System.Text.Encoding.UTF8.GetString(_board.Receive(ref from)).TrimEnd('\n'));
            return lines;
        }

        public void Dispose()
        {
            foreach (var obj in Doc.Objects.ToArray()) Doc.RemoveObject(obj, false);
            _board.Close();
        }
    }
}
