namespace EvroNo.Kernel.Segments
{
    /// <summary>
    /// Класс MainGeometry содержит в себе список объектов SegmentInfo,
    /// тип определяет, что в данном сегменте будет находиться:
    /// - список панелей
    /// - дверь
    /// - встроенная тумба
    /// - отдельная тумба
    /// - стеклянная перегородка
    /// 
    /// </summary>
    public enum SegmentType
    {
        /// <summary>
        /// None is zero, the default for a segment whose content is not chosen.
        /// </summary>
        None,
        Panels,
        Door,
        Closet,
        Glass,
    }
}
