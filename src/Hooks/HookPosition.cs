namespace EvroNo.Hooks
{
    /// <summary>
    /// Set of a <see cref="XaxisHookPosition"/> and a <see cref="YaxisHookPosition"/>
    /// </summary>
    public struct HookPosition
    {
        /// <summary>
        /// Gets or sets the x-axis position
        /// </summary>
        public XaxisHookPosition X { get; set; }
        /// <summary>
        /// Gets or sets the y-axis position
        /// </summary>
        public YaxisHookPosition Y { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HookPosition"/> struct.
        /// </summary>
        /// <param name="xPos">the x-axis position</param>
        /// <param name="yPos">the y-axis position</param>
        public HookPosition(XaxisHookPosition xPos, YaxisHookPosition yPos)
        {
            X = xPos;
            Y = yPos;
        }

        public override string ToString()
        {
            // Y is written before X, so Top with Outer yields "TopOuter"; hole names are built on
            // this string.
            return $"{Y}{X}";
        }
    }
    public enum YaxisHookPosition { Top, Bottom };
    public enum XaxisHookPosition { Outer, Inner };
}
