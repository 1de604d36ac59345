using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using EvroNo.Profiles;
using EvroNo.GH.Utilities;
using Rhino.DocObjects;
using Rhino.Commands;
using System.Windows.Forms;
using Rhino.Render.ChangeQueue;
using GH_IO.Serialization;
using EvroNo.Systems;
using EvroNo.Hooks;
using EvroNo.Kernel.Segments;

namespace EvroNo.Hooks
{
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
