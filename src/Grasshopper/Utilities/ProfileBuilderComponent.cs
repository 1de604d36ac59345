/*
 * Builds extruded mesh profiles, one per input length, from a quad profile mesh whose vertex
 * colours mark faces as open (white) or closed (black). SolveInstance first splits the profile
 * into open and closed face sets. For each length it then lays out a stack of heights: offset,
 * alternating gap and solid parts, a closing gap and a remainder. It merges the parts listed in
 * the voids input through RemoveGaps and turns each height into geometry with ExtrudeMesh. Solid
 * heights extrude the whole profile, and gap heights extrude only the open faces and cap them with
 * the closed faces. Each result is shifted along Y by a growing step and written under the same
 * tree path as its length.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;


namespace EvroNo.GH.Utilities
{
    public class ProfileBuilderComponent : GH_Component
    {
        public ProfileBuilderComponent()
            : base("ProfileBuilder", "PB", "Description", "EvroNo", "Utils")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The colour check reads one vertex colour per face corner, so every vertex needs a
            // colour; with unwelded faces each face can carry its own uniform colour.
            pManager.AddMeshParameter(
                "ProfileMesh",
                "pM",
                "Unweld Mesh геометрия профиля " +
                "с дифференциацией цветов вершин " +
                "полигонов по приницпу пустота / заполнение",
                GH_ParamAccess.item);
            pManager.AddPointParameter("BasePoint", "pB", "Base point", GH_ParamAccess.item);
            // Tree access keeps the branch structure, since each output item is appended under the
            // path of the length it came from.
            pManager.AddNumberParameter("Length", "L", "Length", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Offset", "O", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("Bottom", "B", "", GH_ParamAccess.item, 88);
            pManager.AddNumberParameter("GapsPartSize", "G", "", GH_ParamAccess.item, 32);
            pManager.AddNumberParameter("SolidPArtSize", "S", "", GH_ParamAccess.item, 32);
            pManager.AddNumberParameter("maxTopSize", "mT", "", GH_ParamAccess.item, 32);
            pManager.AddIntegerParameter("VoidsList", "vL", "", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Profile", "P", "Профиль в Mesh", GH_ParamAccess.tree);
            pManager.AddPointParameter("BasePoints", "pBs", "", GH_ParamAccess.tree);
            pManager.AddBooleanParameter("IsClosed", "C", "Замкнутая или нет", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double rackStep = 150;
            var openMesh = new Mesh();
            var closerMeshV = new Mesh();
            GH_Mesh profileMeshGH = new GH_Mesh();
            GH_Point basePoint = null;
            GH_Structure<GH_Number> lengthList;
            double offset = 0;
            double gapPartSize = 0;
            double solidPartSize = 0;
            double topBorderSize = 0;
            List<int> voidsIndexs = new List<int>();

            // Only the mesh is required; the other reads leave their initial values when they get
            // nothing, which is why basePoint can stay null and is checked before use.
            if (!DA.GetData(0, ref profileMeshGH)) return;
            DA.GetData(1, ref basePoint);
            DA.GetDataTree(2, out lengthList);
            // Input 3 feeds rackStep, the Y spacing between successive copies, and input 4
            // (Bottom) feeds offset, the height of the first part.
            DA.GetData(3, ref rackStep);
            DA.GetData(4, ref offset);
            DA.GetData(5, ref gapPartSize);
            DA.GetData(6, ref solidPartSize);
            DA.GetData(7, ref topBorderSize);
            DA.GetDataList(8, voidsIndexs);

            var profileMesh = profileMeshGH.Value;

            ///
            /// Если  нужно будет перевести профиль из одной оси В другую, то это супер мега сложно геометроически, работаем только по одной оси
            ///
            var profilePlane = new Plane(profileMesh.GetBoundingBox(true).PointAt(0.5, 0, 0), Vector3d.XAxis, Vector3d.YAxis);



            var profileList = new GH_Structure<GH_Mesh>();
            var basePointList = new GH_Structure<GH_Point>();
            var isClosedList = new GH_Structure<GH_Boolean>();

            // currentStep is never reset per branch, so the first item overall sits one rackStep
            // along Y, the next two, and so on across every branch.
            var currentStep = rackStep;

            // Both halves keep the full vertex list so face indices copied from the source stay
            // valid; Compact below drops the vertices no face uses.
            openMesh.Vertices.AddVertices(profileMesh.Vertices);
            closerMeshV.Vertices.AddVertices(profileMesh.Vertices);
            var FacesColors = profileMesh.VertexColors.ToList();
            for (int index = 0; index < profileMesh.Faces.Count; index++)
            {

                var currFace = profileMesh.Faces[index];

                // Indexing currFace[3] also works for triangles, whose fourth index repeats the
                // third. Mixed colours on one face abort the solve before any output is set, while
                // a uniform colour other than white or black only logs and leaves that face out of
                // both halves.
                var listFaceColors = new List<Color>()
                {
                    FacesColors[currFace[0]],
                    FacesColors[currFace[1]],
                    FacesColors[currFace[2]],
                    FacesColors[currFace[3]]
                };
                if (listFaceColors.Distinct().Count() != 1)
                {
                    RhinoApp.WriteLine($"Полигон {index} имеет некорректный цвет");

                    return;
                }
                var faceColor = listFaceColors.Distinct().First();
                // ToArgb compares packed values including alpha, so a face must be opaque white or
                // opaque black to match.
                if (faceColor.ToArgb().Equals(Color.White.ToArgb()))
                {
                    openMesh.Faces.AddFace(currFace);

                }
                else if (faceColor.ToArgb().Equals(Color.Black.ToArgb()))
                {
                    closerMeshV.Faces.AddFace(currFace);
                }
                else
                {
                    RhinoApp.WriteLine($"Полигон {index} имеет некорректный цвет");
                }
            }
            openMesh.Compact();
            closerMeshV.Compact();
            openMesh.Normals.ComputeNormals();
            closerMeshV.Normals.ComputeNormals();

            for (int listIndex = 0; listIndex < lengthList.Branches.Count; listIndex++)
            {
                var numberList = lengthList.Branches[listIndex];
                var path = lengthList.Paths[listIndex];
                foreach (var length in numberList)
                {
                var duplicatedMesh = profileMesh.DuplicateMesh();
                var duplicatedOpenMesh = openMesh.DuplicateMesh();
                var duplicatedCloseMesh = closerMeshV.DuplicateMesh();
                // One translation is shared by the three copies and the base point, so each item's
                // geometry and point move by the same currentStep.
                var currentTransform = Transform.Translation(Vector3d.YAxis * currentStep);
                duplicatedMesh.Transform(currentTransform);
                duplicatedOpenMesh.Transform(currentTransform);
                duplicatedCloseMesh.Transform(currentTransform);
                    var requaredLength = length.Value;
                
                // topBorderSize is subtracted only to decide how many pairs fit and never becomes
                // a part itself, so the remainder computed below is always at least topBorderSize.
                var withoutOffset = requaredLength - offset - topBorderSize;
                    var resultingProfileHeight = withoutOffset - gapPartSize;

                    


                // A length too short for one gap part between the bottom and the top ends the whole
                // solve, not just this item, so no outputs are set.
                if (resultingProfileHeight <= 0) return;

                // Only whole pairs count and the leftover fraction goes into the remainder, e.g.
                // 848 / 64 = 13.25 gives 13 pairs.
                int countWholes = (int)Math.Floor(resultingProfileHeight / (gapPartSize + solidPartSize));

                // The layout is offset, then gap/solid pairs, then a closing gap, then the
                // remainder. Its sum always equals the required length. In the example the
                // remainder is 1000 - 88 - 832 - 32 = 48, across 29 parts.
                var allParts = new List<double>() { offset };
                for (int k = 0; k < countWholes; k++)
                {

                    allParts.Add(gapPartSize);
                    allParts.Add(solidPartSize);

                }

                allParts.Add(gapPartSize);

                var reminder = requaredLength - offset - ((gapPartSize + solidPartSize) * countWholes) - gapPartSize;
                allParts.Add(reminder);
                // After merging, even indices are still solid sections and odd ones gap sections,
                // because each merge swaps three entries for one and keeps the parity of
                // everything after it.
                RemoveGaps(allParts, voidsIndexs);
                var outputMesh = new Mesh();

                var thisProfileScratch = duplicatedMesh.DuplicateMesh();
                // The flipped full profile at height zero is the bottom cap, facing downward.
                thisProfileScratch.Flip(true, true, true);

                outputMesh.Append(thisProfileScratch);

                var lvl = 0.0;
                // lvl is the running base height, so each section starts where the previous one
                // ended and the loop finishes with lvl equal to the required length.
                for (int vertical = 0; vertical < allParts.Count; vertical++)
                {
                    double height = allParts[vertical];
                    if (vertical % 2 == 0)
                    {
                        // Even index: a solid section, the whole profile walled from lvl to lvl +
                        // height.
                        outputMesh.Append(ExtrudeMesh(duplicatedMesh, lvl, height));
                    }
                    else
                    {
                        // Odd index: a gap section, where only open faces get walls, and closed
                        // faces cap it at lvl and, flipped, at lvl + height.
                        var singleProfileMesh = ExtrudeMesh(duplicatedOpenMesh, lvl, height);

                        var closedPart = duplicatedCloseMesh.DuplicateMesh();
                        closedPart.Transform(Transform.Translation(Vector3d.ZAxis * lvl));

                        singleProfileMesh.Append(closedPart);

                        var closedPart1 = closedPart.DuplicateMesh();
                        closedPart1.Flip(true, true, true);
                        closedPart1.Transform(Transform.Translation(Vector3d.ZAxis * (height)));
                        singleProfileMesh.Append(closedPart1);

                        outputMesh.Append(singleProfileMesh);
                    }

                    lvl += allParts[vertical];
                }


                // The top cap sits at requaredLength, which matches the final lvl because the
                // parts sum to the length.
                var remainderProfile = duplicatedMesh.DuplicateMesh();
                remainderProfile.Transform(Transform.Translation(Vector3d.ZAxis * requaredLength));
                outputMesh.Append(remainderProfile);

                // Align snaps vertices within 0.001 to one position so separately appended
                // sections meet exactly; after a full unweld, welding at π/6 (30 degrees) keeps
                // sharper creases split and joins smoother ones.
                outputMesh.Vertices.Align(0.001); //способ оптимизации



                outputMesh.Unweld(0, true);
                outputMesh.Weld(Math.PI / 6);
                outputMesh.Compact();
                outputMesh.Normals.ComputeNormals();
                profileList.Append(new GH_Mesh(outputMesh), path);
                if (basePoint != null)
                {
                    var np = basePoint.Value;
                    np.Transform(currentTransform);
                    basePointList.Append(new GH_Point(np), path);
                }
                // IsClosed reports whether the welded result forms a closed mesh, so false flags
                // an opening between sections or caps.
                isClosedList.Append(new GH_Boolean(outputMesh.IsClosed), path);





                currentStep += rackStep;
                }
            }
            





            DA.SetDataTree(0, profileList);
            DA.SetDataTree(1, basePointList);
            DA.SetDataTree(2, isClosedList);

        }


        /// <summary>
        /// Merges, for each position p, the gap at index 2p - 1 with the entries before and after
        /// it into one entry at 2p - 2. Example: p = 1 on [88, 32, 32, ...] replaces the first
        /// three entries with 152, joining offset, first gap and first solid. Each p must be at
        /// least 1, and 2p must be a valid index when its merge runs.
        /// </summary>
        private void RemoveGaps(List<double> allParts, List<int> positions)
        {
            // The caller's list is copied, so sorting here does not reorder the input.
            var gapsToRemove = new List<int>(positions);
            gapsToRemove.Sort();
            // Highest positions go first so a merge never shifts the indices of merges still
            // pending below it.
            gapsToRemove.Reverse();
            for (int i = 0; i < gapsToRemove.Count; i++)
            {
                int target = (gapsToRemove[i] * 2 - 1 - 1);
                int removedIdx = (gapsToRemove[i] * 2 - 1);
                int targetIdx = (gapsToRemove[i] * 2 + 1 - 1);
                double combinedValue = allParts[target] + allParts[removedIdx] + allParts[targetIdx];

                allParts.RemoveAt(target);
                allParts.RemoveAt(target);
                allParts.RemoveAt(target);

                allParts.Insert(target, combinedValue);
            }
        }


        /// <summary>
        /// Walls a mesh's faces vertically between lvl and lvl + height without caps: vertex i at
        /// the bottom pairs with vertex i + n at the top, n being the source vertex count. Source Z
        /// is kept and only shifted, so a profile at z = 0 maps exactly to those levels.
        /// </summary>
        private static Mesh ExtrudeMesh(Mesh mesh, double lvl, double height)
        {
            var extrudedMesh = new Mesh();

            // Добавляем вершины сеток нижний и верхний
            foreach (var vertex in mesh.Vertices)
            {
                var coordinateVertexScratch = vertex;
                coordinateVertexScratch.Transform(Transform.Translation(Vector3d.ZAxis * lvl));
                extrudedMesh.Vertices.Add(coordinateVertexScratch);
            }
            foreach (var vertex in mesh.Vertices)
            {
                var coordinateVertexScratch = vertex;
                coordinateVertexScratch.Transform(Transform.Translation(Vector3d.ZAxis * (lvl + height)));
                extrudedMesh.Vertices.Add(coordinateVertexScratch);
            }



            for (int index = 0; index < mesh.Faces.Count; index++)
            {

                var currFace = mesh.Faces[index];



                // Each count includes the vertex itself, so 1 means no other vertex lies within
                // 0.1; every corner scans all vertices, so cost grows with faces times vertices.
                var overlapsA = mesh.Vertices
                .Where(v => mesh.Vertices[currFace.A].DistanceTo(v) < 0.1)
                .Count();
                var overlapsB = mesh.Vertices
                .Where(v => mesh.Vertices[currFace.B].DistanceTo(v) < 0.1)
                .Count();
                var overlapsC = mesh.Vertices
                .Where(v => mesh.Vertices[currFace.C].DistanceTo(v) < 0.1)
                .Count();
                var overlapsD = mesh.Vertices
                .Where(v => mesh.Vertices[currFace.D].DistanceTo(v) < 0.1)
                .Count();

                // Edges AB and CD always get a wall, while DA and BC get one only when both their
                // corners are unshared, so each face's corner order decides which of its edges
                // become walls.
                if (overlapsA == 1 && overlapsD == 1)
                {
                    extrudedMesh.Faces.AddFace(
                  currFace.D,
                  currFace.A,
                  currFace.A + mesh.Vertices.Count,
                  currFace.D + mesh.Vertices.Count);
                }



                extrudedMesh.Faces.AddFace(
                  currFace.A,
                  currFace.B,
                  currFace.B + mesh.Vertices.Count,
                  currFace.A + mesh.Vertices.Count);

                extrudedMesh.Faces.AddFace(
                  currFace.C,
                  currFace.D,
                  currFace.D + mesh.Vertices.Count,
                  currFace.C + mesh.Vertices.Count);

                if (overlapsB == 1 && overlapsC == 1)
                {
                    extrudedMesh.Faces.AddFace(
                  currFace.B,
                  currFace.C,
                  currFace.C + mesh.Vertices.Count,
                  currFace.B + mesh.Vertices.Count);
                }
            }
            return extrudedMesh;
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => null;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("284E827C-402D-49D7-B24D-AE26C5F607F8"); }
        }
    }
}
