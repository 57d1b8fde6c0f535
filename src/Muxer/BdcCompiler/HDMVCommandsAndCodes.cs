/*
 * Table of the HDMV navigation commands: mnemonic, default code word and nc<Mnemonic> class.
 * The code word carries the operand count in bits 31-29, the group in 28-27, the sub-group in
 * 26-24 and the option in 19-16, 11-8 or 3-0; lookups ignore the immediate flags 0x00C00000.
 */
using System;
using System.Collections.Generic;

namespace Muxer.BdcCompiler
{
    /// <summary>
    /// m_Codes maps each mnemonic to its code with both immediate flags clear. The static
    /// constructor derives the reverse map from it.
    /// </summary>
    static class HDMVCommandsAndCodes
    {
        /// <summary>
        /// Bit 23 marks the first operand as immediate and bit 22 the second. For example, GoTo
        /// 0x20010000 with an immediate target becomes 0x20810000.
        /// </summary>
        private const uint ImmediateFlags = 0x00C00000;

        private static readonly Dictionary<string, uint> m_Codes = new Dictionary<string, uint>
        {
            { "Nop", 0x00000000 }, { "GoTo", 0x20010000 }, { "Break", 0x00020000 },
            { "JumpObject", 0x21000000 }, { "JumpTitle", 0x21010000 }, { "CallObject", 0x21020000 },
            { "CallTitle", 0x21030000 }, { "Resume", 0x01040000 },
            { "PlayPL", 0x22000000 }, { "PlayPLatPI", 0x42010000 }, { "PlayPLatMK", 0x42020000 },
            { "TerminatePL", 0x02030000 }, { "LinkPI", 0x22040000 }, { "LinkMK", 0x22050000 },
            { "BC", 0x48000100 }, { "EQ", 0x48000200 }, { "NE", 0x48000300 }, { "GE", 0x48000400 },
            { "GT", 0x48000500 }, { "LE", 0x48000600 }, { "LT", 0x48000700 },
            { "Move", 0x50000001 }, { "Swap", 0x50000002 }, { "Add", 0x50000003 }, { "Sub", 0x50000004 },
            { "Mul", 0x50000005 }, { "Div", 0x50000006 }, { "Mod", 0x50000007 }, { "Rnd", 0x50000008 },
            { "And", 0x50000009 }, { "Or", 0x5000000A }, { "Xor", 0x5000000B }, { "BitSet", 0x5000000C },
            { "BitClear", 0x5000000D }, { "ShiftLeft", 0x5000000E }, { "ShiftRight", 0x5000000F },
            { "SetStream", 0x51000001 }, { "SetNVTimer", 0x51000002 }, { "SetButtonPage", 0x51000003 },
            { "EnableButton", 0x31000004 }, { "DisableButton", 0x31000005 }, { "SetSecondaryStream", 0x51000006 },
            { "PopUpMenuOff", 0x11000007 }, { "StillOn", 0x11000008 }, { "StillOff", 0x11000009 },
            { "SetOutputMode", 0x3100000A }, { "SetStreamSS", 0x5100000B }
        };

        private static readonly Dictionary<uint, string> m_Commands = new Dictionary<uint, string>();

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so two mnemonics sharing one code would make
        /// type initialization fail.
        /// </summary>
        static HDMVCommandsAndCodes()
        {
            foreach (KeyValuePair<string, uint> pair in m_Codes)
                m_Commands.Add(pair.Value, pair.Key);
        }

        /// <summary>
        /// An unknown or null mnemonic returns 0, which is also the code of Nop.
        /// </summary>
        internal static uint GetHDMVNavigationCode(string mnemonic)
        {
            uint code;
            return mnemonic != null && m_Codes.TryGetValue(mnemonic, out code) ? code : 0;
        }

        /// <summary>
        /// The flags are masked off before the lookup. For example, 0x21810000 becomes 0x21010000,
        /// which maps to "JumpTitle". An unknown code gives "".
        /// </summary>
        internal static string GetHDMVNavigationCommand(uint code)
        {
            string mnemonic;
            return m_Commands.TryGetValue(code & ~ImmediateFlags, out mnemonic) ? mnemonic : "";
        }

        /// <summary>
        /// The class is found by name, "nc" plus the mnemonic in this namespace. The result is null
        /// when no such class exists.
        /// </summary>
        internal static Type GetHDMVNavigationCommandType(string mnemonic)
        {
            return mnemonic == null ? null : Type.GetType("Muxer.BdcCompiler.nc" + mnemonic);
        }

        internal static Type GetHDMVNavigationCommandType(uint code)
        {
            // An unknown code still gets a creatable type, which prints it as a number.
            return GetHDMVNavigationCommandType(GetHDMVNavigationCommand(code)) ?? typeof(HDMVCommand);
        }

        /// <summary>
        /// This takes the top 3 bits. For example, 0x50000001 gives 2, 0x42010000 gives 2 and
        /// 0x21010000 gives 1.
        /// </summary>
        internal static byte OperandsCount(uint code)
        {
            return (byte)(code >> 29);
        }
    }
}
