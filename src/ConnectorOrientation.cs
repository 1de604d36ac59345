namespace EvroNo
{
    /// <summary>
    /// Which side a connector faces; Undefine is the zero default.
    /// </summary>
    public enum ConnectorOrientation
    {
        Undefine,
        Left,
        Right,
    }
}
