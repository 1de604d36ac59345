namespace EvroNo.GH
{
    using Grasshopper.Kernel;
    using Rhino;
    using Rhino.DocObjects;
    using Rhino.Geometry;
    using Rhino.Input.Custom;
    using System;
    using System.Drawing;

    /// <summary>
    /// Компонент для выбора узлов (Nodes) кривой.
    /// </summary>
    public class NodeSelector : GH_Component
    {
        /// <summary>
        /// Конструктор компонента NodeSelector.
        /// </summary>
        public NodeSelector()
          : base("NodeSelector", "NSel", "Выбор углов (Nodes).", "EvroNo", "Utils")
        {
        }

        /// <summary>
        /// Регистрирует входные параметры компонента.
        /// </summary>
        /// <param name="pManager">Менеджер параметров входа.</param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Go", "Go", "Запускает команду выбора вершин.", GH_ParamAccess.item);
        }

        /// <summary>
        /// Регистрирует выходные параметры компонента.
        /// </summary>
        /// <param name="pManager">Менеджер параметров выхода.</param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("", "", "", GH_ParamAccess.item);
        }

        /// <summary>
        /// Основной метод выполнения компонента.
        /// </summary>
        /// <param name="DA">Объект для доступа к данным.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool go = false;
            if (!DA.GetData(0, ref go))
            {
                return;
            }
            if (!go)
            {
                return;
            }

            GetObject gs = new GetObject()
            { 
                // Выбор кривой
            };
            gs.SetCommandPrompt("Выберите кривую");
            gs.GeometryFilter = ObjectType.Curve;
            gs.SubObjectSelect = false;
            // The current selection is kept, and objects that are already selected are accepted
            // one at a time without a prompt.
            gs.DeselectAllBeforePostSelect = false;
            gs.OneByOnePostSelect = true;
            gs.Get();
            if (gs.CommandResult() != Rhino.Commands.Result.Success)
            {
                return;
            }
            ObjRef objRef = gs.Object(0);
            // The Rhino object is fetched, but only the curve is used.
            RhinoObject rhinoObject = objRef.Object();
            Curve curve = objRef.Curve();

            // The output is the curve's type text, not its nodes.
            DA.SetData(0, curve.ToString());
        }

        /// <summary>
        /// Возвращает иконку компонента.
        /// </summary>
        protected override Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("70810601-A7EE-4C5E-9C5F-B88386EDD358");
    }
}
