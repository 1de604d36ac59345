namespace EvroNo.Hooks
{
    /// <summary>
    /// Определение типов хуков. 
    /// </summary>
    public enum HookType
    {
        /// <summary>
        /// Default is the only value and so every hook has it.
        /// </summary>
        Default,
    }
}
