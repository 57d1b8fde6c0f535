/*
 * The 4-bit frame_rate codes that VideoDescriptor reads; codes without a member are not accepted.
 */
using System.ComponentModel;

namespace IesEditor
{
    public enum FrameRate
    {
        [Description("23.976")]
        fr23_97 = 1,
        [Description("24")]
        fr24 = 2,
        [Description("25")]
        fr25 = 3,
        [Description("29.97")]
        fr29_97 = 4,
        [Description("50")]
        fr50 = 6,
        [Description("59.94")]
        fr59_94 = 7
    }
}
