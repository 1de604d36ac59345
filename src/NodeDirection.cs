namespace EvroNo
{
    /// <summary>
    /// Направление, в котором расположены две соединямые панели:
    /// основная панель слева (предыдущая) - Left,
    /// основная панель справа (предыдущая) - Right
    /// </summary>
    public enum NodeDirection
    {
        /// <summary>
        /// Undefined is the default value of a field of this type.
        /// </summary>
        Undefined,
        Left,
        Right,
    }
}
