namespace EvroNo.Hooks
{
    /// <summary>
    /// Определение сторон установки хуков
    /// </summary>
    public enum HookSide
    {
        /// <summary>
        /// Undefined is zero and is the default side.
        /// </summary>
        Undefined,
        Left,
        Right,
    }
}
