namespace EvroNo
{
    /// <summary>
    /// Declared in ConnectorType.cs; Undefine is the zero default.
    /// </summary>
    public enum ConnectorOrientation
    {
        Undefine,
        Left,
        Right,
    }
}
