/*
 * Static helpers that read fields packed into a 32-bit navigation command code: two operand flag
 * bits and a three-bit operand count.
 */
namespace Muxer.BdcCompiler
{
    static class CommandInfo
    {
        /// <summary>
        /// Returns the flag which indicates the operand 1 is a register or not.
        /// </summary>
        /// <param name="Code">Command code.</param>
        /// <returns>"true" if the operand 1 is a register.</returns>
        internal static bool GetIFlag1(uint Code)
        {
            // Tests bit 23 (0x00800000); for the code 0x20810000 this gives true.
            return ((Code & 0x00800000) != 0);
        }

        /// <summary>
        /// Returns the flag which indicates the operand 2 is a register or not.
        /// </summary>
        /// <param name="Code">Command code.</param>
        /// <returns>"true" if the operand 2 is a register.</returns>
        internal static bool GetIFlag2(uint Code)
        {
            // Tests bit 22 (0x00400000), the matching flag for the second operand.
            return ((Code & 0x00400000) != 0);
        }

        /// <summary>
        /// Return operand count for the command with specified code.
        /// </summary>
        /// <param name="Code">Command code.</param>
        /// <returns>Operand count.</returns>
        internal static byte GetOperandCount(uint Code)
        {
            // The top three bits hold the count, so the result is 0 to 7; 0x20810000 >> 29 gives
            // 1.
            return (byte)(Code >> 29);
        }
    }
}
