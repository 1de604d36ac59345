/*
 * When the Go input is true, asks the user to pick one curve in Rhino and outputs the picked
 * curve's ToString text. A cancelled or empty pick returns before SetData, so the output then has
 * no value.
 */
using Grasshopper.Kernel;
using Rhino.Commands;
using Rhino.Input.Custom;
using System;
using System.Drawing;

namespace EvroNo.Grasshopper
{
    public class NodeSelector : GH_Component
    {
        public NodeSelector()
          : base("NodeSelector", "NSel",
              "Выбор углов (Nodes).",
              "EvroNo", "Utils")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Go", "Go", "Запускает команду выбора вершин.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The single output has an empty name, nickname and description and carries one text
            // item.
            pManager.AddTextParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool inputGo = false;
            if (!DA.GetData(0, ref inputGo)) return;
            if (!inputGo) return;

            // Prompt the user to pick a curve object
            GetObject go = new GetObject();
            go.SetCommandPrompt("Выберите кривую");
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Curve;
            go.SubObjectSelect = false;
            // The existing selection is not cleared. Post-selection takes one object per click, so
            // Get finishes with the first curve clicked.
            go.DeselectAllBeforePostSelect = false;
            go.OneByOnePostSelect = true;
            go.Get();
            if (go.CommandResult() != Result.Success || go.ObjectCount == 0)
                return;

            // Get the selected object
            var objref = go.Object(0);
            var rhinoObject = objref.Object();
            var crv = objref.Curve();

            // Only the text form of the curve is output, not the geometry.
            DA.SetData(0, crv.ToString());
        }

        protected override Bitmap Icon => null;

        public override Guid ComponentGuid =>
            new Guid("70810601-A7EE-4C5E-9C5F-B88386EDD358");
    }
}
