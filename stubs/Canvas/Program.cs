// Stand-in for the Grasshopper canvas: loads a .gha, places its components in a GH_Document and runs
// commands read from standard input, one a line. Not Grasshopper; only what trying Penguino needs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Canvas
{
    internal static class Program
    {
        private static readonly GH_Document Doc = new GH_Document();
        private static readonly Dictionary<string, GH_DocumentObject> Ids = new Dictionary<string, GH_DocumentObject>();
        private static readonly Dictionary<string, Type> Components = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        private static void Main(string[] args)
        {
            var path = args.Length > 0
                ? args[0]
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../src/bin/Debug/net48/Penguino.gha");
            var types = Assembly.LoadFrom(path).GetExportedTypes();

            var info = (GH_AssemblyInfo)Activator.CreateInstance(types.Single(t => t.IsSubclassOf(typeof(GH_AssemblyInfo))));
            Console.WriteLine($"{info.Name}: {info.Description}");
            foreach (var type in types.Where(t => t.IsSubclassOf(typeof(GH_Component)) && !t.IsAbstract))
            {
                var component = (GH_Component)Activator.CreateInstance(type);
                Components[component.NickName] = type;
                Console.WriteLine($"  {component.NickName,-8} {component.Name}");
            }

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#")) continue;
                try
                {
                    Run(words);
                    Doc.NewSolution(false);
                    NameNewObjects();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + (ex.InnerException ?? ex).Message);
                }
            }

            // Removing every object closes the links, as closing a document does.
            foreach (var obj in Doc.Objects.ToArray()) Doc.RemoveObject(obj, false);
        }

        private static void Run(string[] w)
        {
            switch (w[0])
            {
                case "add":
                    if (!Components.TryGetValue(Arg(w, 1), out var type)) throw new ArgumentException("no component " + w[1]);
                    if (Ids.ContainsKey(Arg(w, 2))) throw new ArgumentException("id in use: " + w[2]);
                    var component = (GH_Component)Activator.CreateInstance(type);
                    Ids[w[2]] = component;
                    Doc.AddObject(component, false);
                    break;
                case "set":
                    var input = Input(Arg(w, 1));
                    input.Value = Arg(w, 2);
                    input.ExpireSolution(false);
                    break;
                case "value":
                    if (!Ids.TryGetValue(Arg(w, 1), out var obj))
                    {
                        obj = new GH_Param { Name = "Value", NickName = w[1] };
                        Ids[w[1]] = obj;
                        Doc.AddObject(obj, false);
                    }
                    var value = obj as GH_Param ?? throw new ArgumentException(w[1] + " is not a value");
                    value.Value = Arg(w, 2);
                    value.ExpireSolution(false);
                    break;
                case "wire":
                    var target = Input(Arg(w, 2));
                    target.AddSource(Output(w[1]));
                    target.ExpireSolution(false);
                    break;
                case "pick":
                    var list = Find(w) as GH_ValueList ?? throw new ArgumentException(w[1] + " is not a value list");
                    int index = list.ListItems.FindIndex(i => i.Name == Arg(w, 2));
                    if (index < 0) throw new ArgumentException("no item " + w[2]);
                    list.SelectItem(index);
                    list.ExpireSolution(false);
                    break;
                case "menu":
                    var menu = new ContextMenuStrip();
                    Find(w).AppendAdditionalMenuItems(menu);
                    var item = menu.Items.OfType<ToolStripMenuItem>().FirstOrDefault(i => i.Text == Arg(w, 2))
                               ?? throw new ArgumentException("no menu item " + w[2]);
                    item.PerformClick();
                    break;
                case "remove":
                    Doc.RemoveObject(Find(w), false);
                    Ids.Remove(w[1]);
                    break;
                case "list":
                    foreach (var o in Doc.Objects)
                        Console.WriteLine($"{Ids.First(p => p.Value == o).Key}: {o.NickName} ({o.Name})");
                    break;
                case "show":
                    Show(Find(w));
                    break;
                default:
                    throw new ArgumentException("unknown command " + w[0]);
            }
        }

        private static void Show(GH_DocumentObject obj)
        {
            if (obj is GH_Component component)
                foreach (var p in component.Params.Output) Console.WriteLine($"{p.Name} = {p.Data}");
            else
                Console.WriteLine($"{obj.NickName} = {((GH_Param)obj).Data}");

            foreach (var level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
                foreach (var message in obj.RuntimeMessages(level))
                    Console.WriteLine($"{level}: {message}");
        }

        /// <summary>
        /// Objects the plug-in placed itself get an id from their nickname.
        /// </summary>
        private static void NameNewObjects()
        {
            foreach (var obj in Doc.Objects.Where(o => !Ids.ContainsValue(o)).ToList())
            {
                var name = obj.NickName.Replace(" ", "").ToLowerInvariant();
                var id = name;
                for (int n = 2; Ids.ContainsKey(id); n++) id = name + n;
                Ids[id] = obj;
            }
        }

        private static string Arg(string[] w, int index)
        {
            if (index >= w.Length) throw new ArgumentException("too few words for " + w[0]);
            return w[index];
        }

        private static GH_DocumentObject Find(string[] w) => Find(Arg(w, 1));

        private static GH_DocumentObject Find(string id) =>
            Ids.TryGetValue(id, out var obj) ? obj : throw new ArgumentException("no object " + id);

        // <id>.<input>, by name or nickname.
        private static GH_Param Input(string spec) => Param(spec, c => c.Params.Input);

        // <id>.<output>, or a free-standing parameter or value list by its id.
        private static GH_Param Output(string spec) =>
            spec.Contains('.') ? Param(spec, c => c.Params.Output)
                : Find(spec) as GH_Param ?? throw new ArgumentException(spec + " needs .<output>");

        private static GH_Param Param(string spec, Func<GH_Component, List<GH_Param>> side)
        {
            int dot = spec.IndexOf('.');
            if (dot < 0) throw new ArgumentException("expected <id>.<parameter>: " + spec);
            var component = Find(spec.Substring(0, dot)) as GH_Component
                            ?? throw new ArgumentException(spec.Substring(0, dot) + " is not a component");
            var name = spec.Substring(dot + 1);
            var ps = side(component);
            return ps.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                   ?? ps.FirstOrDefault(p => p.NickName.Equals(name, StringComparison.OrdinalIgnoreCase))
                   ?? throw new ArgumentException($"{component.NickName} has no {name}");
        }
    }
}
