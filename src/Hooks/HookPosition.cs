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
            // Y is written before X, so A with S yields "AS"; hole names are built on
            // this string.
            return $"{Y}{X}";
        }
    }
    /// <summary>
    /// Конкретная позиция на хуке по оси X
    /// Ось -1;1 -> Xaxis
    /// S - 1  0, Очень левых вариант
    /// T - 1 -1, Левый вариант
    /// U   -1, Близкий к левому крайнему варианту
    /// U    1, Близкий к правому крайнему варианту
    /// T   -1, Правый вариант
    /// S    1, Очень правый вариант
    /// </summary>
    public enum XaxisHookPosition
    {
        /// <summary>
        /// S is zero, so a position that was never set reads as S, not as an unknown value.
        /// </summary>
        S,
        T,
        U
    }

    /// <summary>
    /// Конкретная позиция на хуке по оси Y
    /// Ось -1;1 -> Yaxis
    /// A   -1, Очень нижний вариант
    /// B   -1, Противоположность левому нижнему
    /// C   -1, Округление потока отверстий в пределах хука
    /// Центр  A - Z
    /// D    1, Противоположность правому верхнему
    /// E    1, Очень верхний вариант
    /// F   -1, Левый нижний 
    /// G   -1, Правый нижний
    /// H    1, Левый верхний
    /// I    1, Правый верхний
    /// </summary>
    public enum YaxisHookPosition
    {
        /// <summary>
        /// A is zero and so is the default; the signs in the summary are not stored in the values.
        /// </summary>
        A,
        B,
        C,
        D,
        E,
        F,
        G,
        H,
        I
    }
}
