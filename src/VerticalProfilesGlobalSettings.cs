using System.Collections.Generic;

namespace EvroNo
{
    /// <summary>
    /// Параметры вертикального профиля
    /// </summary>
    public struct VerticalProfilesGlobalSettings
    {
        public string Name;
        public string Description;
        /// <summary>
        /// Profile sizes in millimetres: the bottom margin, first body, repeating body and gap, and
        /// the end piece.
        /// </summary>
        public double MarginBottom, BodyStart, Gap, Body, MinEnd;

        public VerticalProfilesGlobalSettings(string name, string description, double marginBottom, double bodyStart, double body, double gap, double minEnd)
        {
            Name = name;
            Description = description;
            MarginBottom = marginBottom;
            BodyStart = bodyStart;
            Body = body;
            Gap = gap;
            MinEnd = minEnd;
        }

        // Получение списка всех уровней иклей вертикального профиля в нашей системе координат (ноль - ровно под низом профиля)
        /// <summary>
        /// Получить возможные уровни иклей вертикального профиля в его координатах
        /// </summary>
        public List<double> GetPossibleVerticalHoleLavels()
        {
            // Hundred gaps are produced, so the list of levels covers far more height than one
            // panel needs.
            var values = GetProfileGapPattern(BodyStart, MinEnd, Body, Gap, 100);
            var result = new List<double>();
            double localAxis = MarginBottom;
            for (int i = 0; i < values.Count; i++)
            {
                localAxis += values[i];
                // Even entries end the start piece or a body, so each level sits at the bottom of
                // a gap (the last entry, the end piece, has none above it); with the defaults
                // this gives 25.5+88=113.5, then 177.5, 241.5, a step of 64.
                if (i % 2 == 0 && i < values.Count - 1) result.Add(localAxis);
            }
            return result;
        }

        /// <summary>
        /// Получить массив размеров прорезей вертикального профиля
        /// </summary>
        public static List<double> GetProfileGapPattern(double start, double end, double body, double gap, int gapCount)
        {
            var profileStruct = new List<double> { };
            for (int i = 0; i < gapCount; i++)
            {
                profileStruct.Add(gap);
                if (i != gapCount - 1) profileStruct.Add(body);
            }
            // The result is start, gap, then body and gap pairs, and finally end, with no body
            // after the last gap.
            profileStruct.Insert(0, start);
            profileStruct.Add(end);
            return profileStruct;
        }

    }
}
