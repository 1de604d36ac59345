using EvroNo.Hooks;

namespace EvroNo.Kernel.Panels
{
    /// <summary>
    /// A hook axis named A, B or C. Its offset is a manual correction, zero by default.
    /// </summary>
    public class YAxis
    {
        public YaxisHookPosition Name { get; set; } // "A/B/C"
        public double Offset { get; set; } // Offset - should be manual regulated as a correction coeffitien (=0 by default) <0 - offset to right/left; >0 - offset to right/bot
        // 0 - left/top ; 1 - right/bot

        public YAxis(YaxisHookPosition name, double position)
        {
            Name = name;
            Offset = position;
        }
    }
}
