/*
 * Supplies Grasshopper with the plugin's identity (name, icon, description, author details and a
 * fixed Id). Before components load, it registers the icon and a one-letter symbol for the EvroNo
 * ribbon category.
 */
using Grasshopper;
using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace EvroNo
{
    public class EvroNoInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get { return "EvroNo"; }
        }

        public override Bitmap Icon
        {
            get { return EvroNo.Properties.Resources.sgLogo; }
        }

        public override string Description
        {
            get { return "Конфигуратор Системы Стеновых панелей от Contoso Works"; }
        }

        public override Guid Id
        {
            // A new Guid is built from the same literal on every call, so the Id never changes;
            // Grasshopper uses it to tell assemblies apart.
            get { return new Guid("4ab93041-4cd7-4dcc-a130-5261b1fff7fd"); }
        }

        public override string AuthorName
        {
            get { return "Contoso Works"; }
        }

        public override string AuthorContact
        {
            get { return "contact@contoso-works.example"; }
        }

    }
    
    /// <summary> 
    /// Handles registration of custom Panel Category
    /// </summary> 
    public class CategoryIcon : GH_AssemblyPriority
    {

        public override GH_LoadingInstruction PriorityLoad()
        {
            Instances.ComponentServer.AddCategoryIcon("EvroNo", EvroNo.Properties.Resources.sgLogo);
            Instances.ComponentServer.AddCategorySymbolName("EvroNo", 'W');
            // Proceed lets Grasshopper go on loading the assembly after the category is
            // registered.
            return GH_LoadingInstruction.Proceed;
        }
    }
}
