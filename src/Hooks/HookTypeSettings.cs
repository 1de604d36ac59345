using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;

namespace EvroNo.Hooks
{
    /// <summary>
    /// Defines elements and offsets related to a <see cref="HookInProfile"/> in configurator.
    /// </summary>
    public struct HookTypeSettings
    {
        /// <summary>
        /// Name of the hook type, ex: HK065-30
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Description of hook component, ex: corresponding to an height of 65mm.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Hole lengths from x principal hook axis.
        /// </summary>
        public List<HoleSettings> Points { get; set; }
        /// <summary>
        /// When connecting 2 hooks, wood offset of hook tip corresponding to tenon hook to insert in mortise. 
        /// </summary>
        public double TenonHook { get; set; }
        /// <summary>
        /// indicates if the hook can be flipped
        /// </summary>
        public bool IsFlippable { get; set; }

        /// <summary>
        /// Initializes new instance of type <see cref="HookTypeSettings"/>
        /// </summary>
        /// <param name="name">the name of the hook</param>
        /// <param name="description">the description of the hook</param>
        /// <param name="points">the hooks points</param>
        /// <param name="tenonHook">the tenon hook position</param>
        /// <param name="isFlippable">indicates if the hook can be flipped</param>
        public HookTypeSettings(string name, string description, List<HoleSettings> points, double tenonHook, bool isFlippable)
        {
            Name = name;
            Description = description;
            // The list is stored by reference; callers that later change it also change these
            // settings.
            Points = points;
            TenonHook = tenonHook;
            IsFlippable = isFlippable;
        }
    }
}
