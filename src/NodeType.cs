namespace EvroNo
{
    /// <summary>
    /// Тип соединения панелей в прямой линии Coaxil
    /// |   I   |
    /// | A |   |
    /// |   | B |
    /// |   |   |
    /// 
    /// NodeDirection.Left
    /// OuterRightCorner - A  Внешний угол
    /// InnerRightCorner - B  Внутренний угол
    /// End              -    Угла нет
    /// 
    /// NodeDirection.Right
    /// InnerRightCorner - A
    /// OuterRightCorner - B
    /// unit[(a.X,o.X), (o.Y,b.Y), (0,0,1)] векторы a,o,b правее
    /// 
    /// unit[(o.X,a.X), (b.Y,o.Y), (0,0,1)] векторы a,o,b левее
    /// </summary>
    public enum NodeType
    {
        /// <summary>
        /// Zero is the default value, so a node that was never classified reads as Undefined.
        /// </summary>
        Undefined, //0 ERROR ТИП НЕ ИЗВЕСТЕН

        Coaxial, // 1  ПРЯМЫЕ       |---|
        OuterRightCorner, // 2  ВНЕШНИЙ УГОЛ |---
                          //                       |
        InnerRightCorner, // 3  ВНУТРЕННИЙ УГОЛ    |
                          //                    ---|
        End, // 4  КОНЦОМ                       |--
        /// <summary>
        /// Values 5 to 8 cover angled corners, while 2 and 3 are right-angled corners.
        /// </summary>
        InnerAcuteCorner, // 5 |
                          //   \    ВНУТРЕННИЙ 
                          //    \     ОСТРЫЙ 
                          //    |
                          //    /  УГОЛ  
                          //   /
                          //  |
        InnerObtuseCorner, // 6  |
                           //   /    ВНУТРЕННИЙ 
                           //  /      ТУПОЙ 
                           // /    
                           //|     УГОЛ
        OuterAcuteCorner, // 7        /
                          //         /
                          //        /
                          //       /
                          //      /  
                          //     /     ВНЕШНИЙ 
                          //    /        ОСТРЫЙ
                          //   /
                          //  /
                          // /
                          // |    УГОЛ

        OuterObtuseCorner, // 8         /
                           //          /
                           //         /
                           //        /
                           //       /
                           //      /  
                           //     /     ВНЕШНИЙ 
                           //    /        ТУПОЙ
                           //   /
                           //  /
                           // /
                           //  \     УГОЛ
                           //   |
    }
}
