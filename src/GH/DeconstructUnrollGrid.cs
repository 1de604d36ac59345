/*
 * Breaks a tree of elevations into thirteen output trees. Each elevation's data is placed under
 * the path P of the input branch it came from. Per-elevation values go directly at P: axis
 * indices, height, and the floor and ceiling lines. Subsystem elements go under P;e, using the
 * axis with the same index e, and each element's curves go under P;e;a. Cells go under P;k. If one
 * input branch holds several elevations, they share the same paths, so their values are appended
 * into the same output branches. All trees are filled first and then written to the outputs
 * together at the end.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Types.Grid;
using Grasshopper.Rhinoceros.Model;
using Rhino.Geometry;
using System;
using System.Linq;
using System.Security.Principal;
using EvroNo.Hooks;
using EvroNo.Profiles;

namespace EvroNo.GH
{
    public class DeconstructUnrollGrid : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the DeconstructUnrollGrid class.
        /// </summary>
        public DeconstructUnrollGrid()
          : base("DeconstructElevation", "DE",
              "Description",
              "EvroNo", "Deconstruct")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Tree access lets the solve see the whole input structure at once, so it can build
            // output paths from the input paths.
            pManager.AddParameter(new ElevationParameter(), "Elevations", "Es", "", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddRectangleParameter("Boundary", "B", "Description", GH_ParamAccess.tree);
            pManager.AddTextParameter("Material", "M", "Description", GH_ParamAccess.tree);
            pManager.AddPlaneParameter("AxisPlanes", "AxisPl", "", GH_ParamAccess.tree);
            pManager.AddTextParameter("AxisID", "AxisID", "Text", GH_ParamAccess.tree);
            pManager.AddNumberParameter("AxisIndices", "AxisIndices", "Indices", GH_ParamAccess.tree);
            pManager.AddTextParameter("SSElementName", "SSElement", "Имя элемента подсистемы", GH_ParamAccess.tree);
            pManager.AddPointParameter("SSElementPosition", "SSElementPosition", "Позиция элемента подсистемы относитльно основания оси", GH_ParamAccess.tree);
            pManager.AddCurveParameter("SSElementGeometry", "SSElementGeometry", "Геометрия", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Height", "H", "Description", GH_ParamAccess.tree);
            pManager.AddPlaneParameter("TextPlane", "P", "Description", GH_ParamAccess.tree);
            pManager.AddTextParameter("Text", "T", "Text", GH_ParamAccess.tree);
            pManager.AddLineParameter("Floor", "F", "Floor", GH_ParamAccess.tree);
            pManager.AddLineParameter("Ceiling", "C", "Ceiling", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<ElevationGoo> elevations = new GH_Structure<ElevationGoo>();

            // With no input tree the solve returns early, and none of the outputs are set.
            if (!DA.GetDataTree(0, out elevations))
                return;

            // There is one structure per output, in registration order, and each is written once
            // after both loops finish.
            var rectangle_tree = new GH_Structure<GH_Rectangle>();
            var material_tree = new GH_Structure<GH_String>();
            var plane_tree = new GH_Structure<GH_Plane>();
            var id_tree = new GH_Structure<GH_String>();
            var index_tree = new GH_Structure<GH_Number>();
            var ssElements_tree = new GH_Structure<GH_String>();
            var point_tree = new GH_Structure<GH_Point>();
            var curve_tree = new GH_Structure<GH_Curve>();
            var height_tree = new GH_Structure<GH_Number>();
            var textPlane_tree = new GH_Structure<GH_Plane>();
            var text_tree = new GH_Structure<GH_String>();
            var floor_tree = new GH_Structure<GH_Line>();
            var ceiling_tree = new GH_Structure<GH_Line>();

            for (int i = 0; i < elevations.Branches.Count; i++)
            {
                var branch = elevations.Branches[i];
                // Paths and Branches share an index, so path is the address of this branch in the
                // input tree.
                var path = elevations.Paths[i];

                for (int j = 0; j < branch.Count; j++)
                {
                    var elevation = branch[j].Value;

                    var cells = elevation.Cells;

                    // This picks one axis per ID prefix, where the prefix is the text before the
                    // first ';'. For each prefix it keeps the index of the axis with the smallest
                    // plane origin X. For example, "A;1" at x=5, "A;2" at x=2 and "B;1" at x=0
                    // give [1, 2]. Groups come out in the order their prefix first appears.
                    var indices = elevation.Axis
                        // сопоставляем ось с индексом
                        .Select((axis, index) => (axis, index))
                        // группируем по всему тексту до первого символа ';'
                        .GroupBy(x => x.axis.ID.Split(';').First())
                        // берём для каждой группы индекс с минимальным Plane.OriginX
                        .Select(g => g.OrderBy(x => x.axis.Plane.OriginX).First().index)
                        .ToList();

                    // The loop runs over SSElements and reads Axis at the same index, so Axis
                    // needs at least as many entries as SSElements; otherwise ElementAt throws.
                    for (int e = 0; e < elevation.SSElements.Count; e++)
                    {
                        var subPath = path.AppendElement(e);
                        var axis = elevation.Axis.ElementAt(e);
                        plane_tree.Append(new GH_Plane(axis.Plane), subPath);
                        id_tree.Append(new GH_String(axis.ID), subPath);

                        var ssElem = elevation.SSElements.ElementAt(e);

                        // Names and points are appended in the same element order, so they line up
                        // item by item under P;e.
                        ssElements_tree.AppendRange(ssElem.Value.Select(vp => new GH_String(vp.Name)), subPath);
                        // Element positions are output as 2D points in the axis' own coordinates,
                        // with Z set to 0, not moved onto the axis plane.
                        point_tree.AppendRange(ssElem.Value.Select(vp => new GH_Point(new Point3d(vp.Position2D.X, vp.Position2D.Y, 0))), subPath);
                        for (int a =0; a < ssElem.Value.Count; a++)
                        {
                            var el = ssElem.Value[a];

                            // The move is only a translation from the world origin to the point at
                            // (X, Y) on the axis plane, so the curves keep their orientation. For
                            // example, a plane at (1000,0,0) with world axes and position (50,200)
                            // gives the vector (1050,200,0).
                            var transform = Rhino.Geometry.Transform.Translation(axis.Plane.PointAt(el.Position2D.X, el.Position2D.Y) - Plane.WorldXY.Origin);
                            var curves = el.Model2DF;
                            for (int i3 = 0; i3 < curves.Count; i3++)
                            {
                                var item = curves[i3];
                                // The curves are transformed in place inside the list that
                                // Model2DF builds anew on each read, so the elevation's profiles
                                // are not moved and a new solve starts from the same curves.
                                item.Transform(transform);
                                curves[i3] = item;
                            }

                            // Each element's curves get their own branch P;e;a, so curves from
                            // different elements stay apart.
                            var subElemPath = subPath.AppendElement(a);
                            curve_tree.AppendRange(curves.Select(g => new GH_Curve(g)), subElemPath);
                        }
                    }

                    // Axis indices and the height go at P itself, one set per elevation.
                    index_tree.AppendRange(indices.Select(ix => new GH_Number(ix)), path);
                    height_tree.Append(new GH_Number(elevation.Height), path);

                    for (int k = 0; k < cells.Count; k++)
                    {
                        var cell = cells[k];
                        var subPath = path.AppendElement(k);
                        rectangle_tree.Append(new GH_Rectangle(cell.Boundary), subPath);

                        // A null entry is added when a cell has no material. This keeps the
                        // material branch the same length as the rectangle branch, so the items
                        // stay index-aligned.
                        if (cell.Material != null)
                            material_tree.Append(new GH_String(cell.Material.Name), subPath);
                        else
                            material_tree.Append(null, subPath);

                        textPlane_tree.Append(new GH_Plane(Utils.GetTextPlane(cell)), subPath);
                        // The label is the cell ID followed by the material name in parentheses,
                        // for example "C1 (Steel)", or "C1 ()" when there is no material.
                        if (cell.Material != null)
                            text_tree.Append(new GH_String($"{cell.ID} ({cell.Material.Name})"), subPath);
                        else
                            text_tree.Append(new GH_String($"{cell.ID} ()"), subPath);
                    }

                    // The floor and ceiling are drawn in the elevation's local 2D frame, from x=0
                    // to x=Length. The floor is at y=0 and the ceiling at y=Height, so Length 6000
                    // and Height 3000 give a ceiling from (0,3000) to (6000,3000).
                    var floor = new Line(new Point3d(0, 0, 0), new Point3d(elevation.Length, 0, 0));
                    var ceiling = new Line(new Point3d(0, elevation.Height, 0), new Point3d(elevation.Length, elevation.Height, 0));

                    floor_tree.Append(new GH_Line(floor), path);
                    ceiling_tree.Append(new GH_Line(ceiling), path);
                }
            }

            // Each output index must match the order in which the outputs were registered.
            DA.SetDataTree(0, rectangle_tree);
            DA.SetDataTree(1, material_tree);
            DA.SetDataTree(2, plane_tree);
            DA.SetDataTree(3, id_tree);
            DA.SetDataTree(4, index_tree);
            DA.SetDataTree(5, ssElements_tree);
            DA.SetDataTree(6, point_tree);
            DA.SetDataTree(7, curve_tree);
            DA.SetDataTree(8, height_tree);
            DA.SetDataTree(9, textPlane_tree);
            DA.SetDataTree(10, text_tree);
            DA.SetDataTree(11, floor_tree);
            DA.SetDataTree(12, ceiling_tree);

        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("4E0F0390-75FA-4139-BFC8-B73F20C99564"); }
        }
    }
}
