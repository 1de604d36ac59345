// The start: a console host doing Grasshopper's and Rhino's part for one component of the plug-in.
//   EvroNo.Example.exe <model> <Component> [Input=value ...]   (answers to picks on standard input)
// Loads EvroNo.dll as Grasshopper does (GH_AssemblyInfo, GH_AssemblyPriority.PriorityLoad, component
// types), opens the model into RhinoDoc.ActiveDoc (a new document where the file doesn't exist),
// places the component (by Name or NickName) in a GH_Document, sets its inputs (by Name or NickName;
// an input named again takes one more value, so a list input takes `V=a V=b`), queues each line of
// standard input as an answer to GetObject/GetPoint/options, solves, lets the host go idle a few
// times (what expired is solved again), prints the runtime messages, what the preview draws and
// each output's items, and saves the model to the same path.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.Input.Custom;

static class Program
{
    static int Main(string[] args)
    {
        Console.OutputEncoding = Console.InputEncoding = new UTF8Encoding(false);
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: EvroNo.Example.exe <model> <Component> [Input=value ...] [< answers]");
            return 2;
        }

        // Loading, as Grasshopper loads a plug-in assembly.
        var assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvroNo.dll"));
        var types = assembly.GetTypes().Where(t => !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null).ToList();
        foreach (var info in types.Where(typeof(GH_AssemblyInfo).IsAssignableFrom).Select(t => (GH_AssemblyInfo)Activator.CreateInstance(t)))
            Console.WriteLine($"Plug-in {info.Name} {info.Version} ({info.Id}) by {info.AuthorName}");
        foreach (var priority in types.Where(typeof(GH_AssemblyPriority).IsAssignableFrom).Select(t => (GH_AssemblyPriority)Activator.CreateInstance(t)))
            if (priority.PriorityLoad() != GH_LoadingInstruction.Proceed)
            {
                Console.Error.WriteLine($"{priority.GetType().Name}.PriorityLoad stopped the loading");
                return 1;
            }
        var components = types.Where(typeof(GH_Component).IsAssignableFrom).Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();
        var component = components.FirstOrDefault(c => c.Name == args[1]) ?? components.FirstOrDefault(c => c.NickName == args[1]);
        if (component == null)
        {
            Console.Error.WriteLine($"No component {args[1]}; the plug-in has: {string.Join(", ", components.Select(c => c.Name).OrderBy(n => n))}");
            return 2;
        }

        // The model, and the component placed with its inputs set.
        var path = Path.GetFullPath(args[0]);
        var rhinoDoc = RhinoDoc.Open(path, out _);
        var ghDoc = new GH_Document();
        ghDoc.AddObject(component, false);
        foreach (var arg in args.Skip(2))
        {
            int eq = arg.IndexOf('=');
            var name = eq < 0 ? arg : arg.Substring(0, eq);
            var input = component.Params.Input.FirstOrDefault(p => p.Name == name) ?? component.Params.Input.FirstOrDefault(p => p.NickName == name);
            if (eq < 0 || input == null)
            {
                Console.Error.WriteLine($"No input {name}=...; {component.Name} has: {string.Join(", ", component.Params.Input.Select(p => $"{p.Name} ({p.NickName}, {p.TypeName} {p.Access})"))}");
                return 2;
            }
            input.AddVolatileData(new GH_Path(0), input.VolatileDataCount, arg.Substring(eq + 1));
        }
        if (Console.IsInputRedirected)
            for (string line; (line = Console.In.ReadLine()) != null;)
                InputQueue.Enqueue(line);

        // Solve, then let the host go idle.
        Console.WriteLine($"Solving {component.Name} on {path}");
        ghDoc.NewSolution(false);
        for (int i = 0; i < 3; i++)
            RhinoApp.RaiseIdle();

        foreach (var obj in component.Params.Input.Cast<IGH_ActiveObject>().Prepend(component))
            foreach (var level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
                foreach (var message in obj.RuntimeMessages(level))
                    Console.WriteLine($"{level} ({obj.Name}): {message}");
        var pipeline = new DisplayPipeline();
        component.DrawViewportWires(new GH_PreviewArgs(pipeline));
        component.DrawViewportMeshes(new GH_PreviewArgs(pipeline));
        foreach (var record in pipeline.Drawn)
            Console.WriteLine($"Drawn: {record}");
        foreach (var output in component.Params.Output)
        {
            Console.WriteLine($"{output.Name} ({output.NickName}):");
            foreach (var item in output.VolatileData.AllData(true))
                Console.WriteLine(item is IGH_GeometricGoo geometry ? $"  {item} ({geometry.Boundingbox})" : $"  {item}");
        }

        Console.WriteLine(rhinoDoc.SaveAs(path) ? $"Saved {path}" : $"Could not save {path}");
        return 0;
    }
}
