/*
 * The 2-bit composition_state codes that CompositionDescriptor reads.
 */
using System.ComponentModel;

namespace IesEditor
{
    /// <summary>
    /// Each member's value is its 2-bit code, so all four codes 0 to 3 have a member, and each
    /// Description pairs the number with its name.
    /// </summary>
    public enum CompositionState
    {
        [Description("0 (Normal)")]
        Normal = 0,
        [Description("1 (Acquisition Point)")]
        AcquisitionPoint = 1,
        [Description("2 (Epoch Start)")]
        EpochStart = 2,
        [Description("3 (Epoch Continue)")]
        EpochContinue = 3
    }
}
