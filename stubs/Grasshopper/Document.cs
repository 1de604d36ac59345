// Stand-in for Grasshopper (the Grasshopper SDK), written for this project: GH_Document (places
// objects, solves the expired ones, and solves again on RhinoApp.Idle after ExpireSolution(true)),
// plug-in loading types (GH_AssemblyInfo, GH_AssemblyPriority), Instances.ComponentServer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino;

namespace Grasshopper.Kernel
{
    public class GH_Document
    {
        readonly List<IGH_DocumentObject> m_objects = new List<IGH_DocumentObject>();
        bool m_solving, m_scheduled;

        public IList<IGH_DocumentObject> Objects => m_objects.AsReadOnly();
        public int ObjectCount => m_objects.Count;

        public bool AddObject(IGH_DocumentObject obj, bool update)
        {
            if (obj == null || m_objects.Contains(obj)) return false;
            m_objects.Add(obj);
            if (obj is GH_DocumentObject d) d.m_document = this;
            return true;
        }
        public bool RemoveObject(IGH_DocumentObject obj, bool update)
        {
            if (!m_objects.Remove(obj)) return false;
            if (obj is GH_DocumentObject d) { d.m_document = null; d.RemovedFromDocument(this); }
            return true;
        }

        // Solves, in the order they were added, the active objects that are expired (Phase Blank).
        // Ignored while a solution runs; objects expired meanwhile wait for the next solution.
        public void NewSolution(bool expireAllObjects)
        {
            if (m_solving) return;
            m_solving = true;
            try
            {
                foreach (var obj in m_objects.OfType<IGH_ActiveObject>().ToList())
                {
                    if (expireAllObjects) obj.Phase = GH_SolutionPhase.Blank;
                    if (obj.Phase == GH_SolutionPhase.Blank) obj.ComputeData();
                }
            }
            finally { m_solving = false; }
        }

        // The delay is not waited for: the solution runs when the host raises RhinoApp.Idle.
        public void ScheduleSolution(int delay)
        {
            if (m_scheduled) return;
            m_scheduled = true;
            RhinoApp.Idle += OnIdle;
        }
        void OnIdle(object sender, EventArgs e)
        {
            RhinoApp.Idle -= OnIdle;
            m_scheduled = false;
            NewSolution(false);
        }
    }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => GetType().Assembly.GetName().Name;
        public virtual Bitmap Icon => null;
        public virtual string Description => "";
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual string Version => GetType().Assembly.GetName().Version.ToString();
    }

    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    // Keeps what plug-ins register, readable back through CategoryIcons and CategorySymbolNames.
    public class GH_ComponentServer
    {
        readonly Dictionary<string, Bitmap> m_icons = new Dictionary<string, Bitmap>();
        readonly Dictionary<string, char> m_symbols = new Dictionary<string, char>();
        public IReadOnlyDictionary<string, Bitmap> CategoryIcons => m_icons;
        public IReadOnlyDictionary<string, char> CategorySymbolNames => m_symbols;
        public void AddCategoryIcon(string category, Bitmap icon) { if (!m_icons.ContainsKey(category)) m_icons[category] = icon; }
        public void AddCategorySymbolName(string category, char symbol) { if (!m_symbols.ContainsKey(category)) m_symbols[category] = symbol; }
    }
}

namespace Grasshopper
{
    public static class Instances
    {
        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();
    }
}
