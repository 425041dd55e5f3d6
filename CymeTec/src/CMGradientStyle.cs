using System.ComponentModel;

namespace CymeTec
{
    /// <summary>
    /// Values are explicit, so members must keep their numbers; stored or serialized styles map
    /// back by value. Obsolete members 0 to 4 stay so old values still parse, and only members 5 to
    /// 8 carry a Description for display.
    /// </summary>
    public enum CMGradientStyle
    {
        /// <summary>
        /// No gradient. 
        /// </summary>
        [System.Obsolete]
        kGradientStyleNone =      0,
        /// <summary>
        /// Legacy downwards gradient. 
        /// </summary>
        [System.Obsolete]
        kLegacyGradientStyleDownwards =      1,
        /// <summary>
        /// Legacy upwards gradient. 
        /// </summary>
        [System.Obsolete]
        kLegacyGradientStyleUpwards =      2,
        /// <summary>
        /// Legacy inwards gradient. 
        /// </summary>
        [System.Obsolete]
        kLegacyGradientStyleInwards =      3,
        /// <summary>
        /// Legacy outwards gradient. 
        /// </summary>
        [System.Obsolete]
        kLegacyGradientStyleOutwards =      4,
        /// <summary>
        /// The linear gradient. 
        /// </summary>
        [Description("Linear")]
        kGradientStyleLinear =      5,
        /// <summary>
        /// The reflected gradient. 
        /// </summary>
        [Description("Reflected")]
        kGradientStyleReflected =      6,
        /// <summary>
        /// The radial gradient. 
        /// </summary>
        [Description("Radial")]
        kGradientStyleRadial =      7,
        /// <summary>
        /// The diamond gradient. 
        /// </summary>
        [Description("Diamond")]
        kGradientStyleDiamond =      8,
    }
}
