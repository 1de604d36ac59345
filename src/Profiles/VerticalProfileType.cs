using Newtonsoft.Json;

namespace EvroNo.Profiles
{
    /// <summary>
    /// VerticalProfiles пока определен только плоский тип
    /// </summary>
    public enum VerticalProfileType
    {
        /// <summary>
        /// Default is the only value and is what every profile holds.
        /// </summary>
        Default,
    }
}
