using EvroNo.Hooks;

namespace EvroNo.Kernel.Panels
{
    /// <summary>
    /// A hook axis across the panel, named U, S or T. Its offset is measured from the baseplane
    /// corner at X = 0, on the given side.
    /// </summary>
    public class XAxis
    {
        public XAxis(XaxisHookPosition name, double position, HookSide side)
        {
            Name = name;
            Offset = position;
            Side = side;
        }

        public XaxisHookPosition Name { get; set; } // "U", "S" или "T"
        public double Offset { get; set; } // relative offset from baseplane corner X = 0
        public HookSide Side { get; set; } // 0 - top or left; 1 - bot or right
    }
}
