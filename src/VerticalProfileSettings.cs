/*
 * Holds a named vertical profile layout: the constructor turns start, body, gap and end sizes into
 * an ordered list of segment heights, and GetPossibleVerticalHoleLavels walks that list up from
 * MarginBottom to derive candidate hole heights, which stay null until that method runs.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace EvroNo
{
    public class VerticalProfileSettings
    {

        public string Name { get; set; }
        public string Description { get; set; }
        public double MarginBottom { get; set; }
        public List<double> BodyGapList { get; set; }
        public double Step { get; set; }
        public List<double> VerticalHoleLevels { get; private set; }

        public VerticalProfileSettings(
            string name,
            string description,
            double marginBottom,
            double bodyStart,
            double body,
            double gap,
            double bodyEnd,
            int gapCount)
        {
            this.Name = name;
            this.Description = description;
            this.MarginBottom = marginBottom;
            this.BodyGapList = GetProfileGapPattern(bodyStart, bodyEnd, body, gap, gapCount);
            this.Step = gap + body;
        }

        /// <summary>
        /// Yields start, then gapCount gaps with a body between each pair, then end; gapCount 3
        /// gives [start, gap, body, gap, body, gap, end], and zero or less gives [start, end].
        /// </summary>
        public static List<double> GetProfileGapPattern(double start, double end, double body, double gap, int gapCount)
        {
            var profileList = new List<Double>();

            for (int i = 0; i < gapCount; i++)
            {

                profileList.Add(gap);
                if (i != gapCount - 1)
                    profileList.Add(body);

            }
            profileList.Insert(0, start);
            profileList.Add(end);

            return profileList;
        }

        /// <summary>
        /// Even indices are start, each body and end, and the running level after each is stored
        /// minus tenonHookDistance. Example: MarginBottom 10, list [20, 5, 30, 5, 15] and distance
        /// 4 give 26, 61, 81. Each call replaces the previous list.
        /// </summary>
        public void GetPossibleVerticalHoleLavels(double tenonHookDistance)
        {
            var possibleHolesListLevels = new List<double>();

            var currentLevel = MarginBottom;
            for (int i = 0; i < BodyGapList.Count; i++)
            {
                currentLevel += BodyGapList[i];

                if (i % 2 == 0)
                {
                    possibleHolesListLevels.Add(currentLevel - tenonHookDistance);
                }

            }
            this.VerticalHoleLevels = possibleHolesListLevels;
        }
    }
}
