using Newtonsoft.Json;

namespace EvroNo
{
    /// <summary>
    /// Тип панели 
    /// - плоская,
    /// - угловая,
    /// - U-образная
    /// </summary>
    public enum PanelType
    {
        /// <summary>
        /// Undefined is zero, so a panel that was never typed shows as Undefined.
        /// </summary>
        Undefined,
        Flat,
        Corner,
        UType,
    }
}
