/*
 * Carries project details copied into ProjectSettings; Petal, FirstSegNum and ProjectName can be
 * set only inside this assembly.
 */
namespace EvroNo
{
    public class ProjectInfo
    {
        public string SpaceType { get; set; }
        public int Stage { get; set; }
        public int FloorNumber { get; set; }
        public int Petal { get; internal set; }
        public int FirstSegNum { get; internal set; }
        public string ProjectName { get; internal set; }
    }
}
