using Newtonsoft.Json;

namespace EvroNo.Kernel.Segments
{
    /// <summary>
    /// Тип угла перегиба панелей
    /// </summary>
    public enum BendType
    {
        /// <summary>
        /// Udefined is zero and is the default value.
        /// </summary>
        Udefined,
        Straight,
        RoundCorner,
        UType,
    }
}
