/*
 * Encodes and decodes the SetStream command, which selects audio, PG/text subtitle, IG and angle
 * numbers and whether subtitles are shown. Parse reads keyword parameters through
 * MultyParamsParser, checks ranges and packs them into two operand words. The destination holds
 * audio (bits 16 and up, present flag bit 31), the subtitle stream (low 12 bits, flag bit 15) and
 * the display flag (bit 14). The source holds IG (bits 16 and up, flag bit 31) and angle (low
 * bits, flag bit 15). The read-only properties unpack the same bits, and ToString uses them to
 * rebuild the command text.
 */
using System;
using System.Collections.Generic;
using static Muxer.BdcCompiler.HDMVCompiler;

namespace Muxer.BdcCompiler
{
    /// <summary>
    /// Each stream field has its own present flag, so an omitted parameter leaves its flag clear
    /// and ToString leaves it out.
    /// </summary>
    class ncSetStream : HDMVCommand
    {
        bool Audio_flag
        {
            get { return !((m_DestinationArgument & 0x80000000U) == 0); }
        }

        /// <summary>
        /// PrimaryAudio and GPRPrimaryAudio are 8-bit and 12-bit views of the same bits, matching
        /// Parse's 0xFF limit for literals and 0xFFF for register indexes.
        /// </summary>
        Byte PrimaryAudio
        {
            get { return (Byte)((m_DestinationArgument >> 16) & 0xFF); }
        }

        UInt16 GPRPrimaryAudio
        {
            get { return (UInt16)((m_DestinationArgument >> 16) & 0xFFF); }
        }

        bool PG_textST_flag
        {
            get { return !((m_DestinationArgument & 0x00008000U) == 0); }
        }

        /// <summary>
        /// PGTextST and GPRPGTextST both read the low 12 bits, matching Parse, which checks this
        /// field against 0xFFF for literals and registers alike.
        /// </summary>
        UInt16 PGTextST
        {
            get { return (UInt16)(m_DestinationArgument & 0xFFF); }
        }

        UInt16 GPRPGTextST
        {
            get { return (UInt16)(m_DestinationArgument & 0xFFF); }
        }

        bool disp_s_flag
        {
            get { return !((m_DestinationArgument & 0x00004000U) == 0); }
        }

        bool IG_flag
        {
            get { return !((m_SourceArgument & 0x80000000U) == 0); }
        }

        Byte IG
        {
            get { return (Byte)((m_SourceArgument >> 16) & 0xFF); }
        }

        UInt16 GPRIG
        {
            get { return (UInt16)((m_SourceArgument >> 16) & 0xFFF); }
        }

        bool Angle_flag
        {
            get { return !((m_SourceArgument & 0x00008000U) == 0); }
        }

        Byte Angle
        {
            get { return (Byte)(m_SourceArgument & 0xFF); }
        }

        UInt16 GPRAngle
        {
            get { return (UInt16)(m_SourceArgument & 0xFFF); }
        }

        public override string ToString()
        {
            // ShowPG_textST is always printed; the other fields appear only when their present
            // flag is set. IFlag1 selects the format for the audio and PG_textST pair and IFlag2
            // for the IG and Angle pair; when the flag is false the number is printed in brackets.
            string ret = "SetStream ShowPG_textST:" + (this.disp_s_flag ? "On" : "Off");
            if (this.Audio_flag)
            {
                ret += " Audio:";
                if (CommandInfo.IFlag1) ret += this.PrimaryAudio;
                else ret += "[" + this.GPRPrimaryAudio + "]";
            }
            if (this.PG_textST_flag)
            {
                ret += " PG_textST:";
                if (CommandInfo.IFlag1) ret += this.PGTextST;
                else ret += "[" + this.GPRPGTextST + "]";
            }
            if (this.IG_flag)
            {
                ret += " IG:";
                if (CommandInfo.IFlag2) ret += this.IG;
                else ret += "[" + this.GPRIG + "]";
            }
            if (this.Angle_flag)
            {
                ret += " Angle:";
                if (CommandInfo.IFlag2) ret += this.Angle;
                else ret += "[" + this.GPRAngle + "]";
            }
            return ret;
        }

        public override bool Parse(StringToken Command, List<StringToken> Arguments, List<CompileError> errors, Dictionary<string, int> labels)
        {
            Dictionary<string, MultyParamsParser.Value> ResultParams;

            // Keys are matched with the trailing colon included, and a parameter left out of the
            // command is absent from ResultParams.
            MultyParamsParser.Parse(Arguments, errors, out ResultParams, new string[] { "ShowPG_textST:", "Audio:",
                "PG_textST:", "IG:", "Angle:" });

            // ShowPG_textST is the only mandatory parameter; its value is matched
            // case-insensitively against ON and OFF, and anything else is an error at the value's
            // position.
            if (!ResultParams.ContainsKey("ShowPG_textST:")) { errors.Add(new CompileError(string.Format(CompileError.ceNotContainParameter, "ShowPG_textST"), Command)); return false; }
            bool ShowPG_textST;
            switch (ResultParams["ShowPG_textST:"].Text.ToUpper())
            {
                case "ON": ShowPG_textST = true; break;
                case "OFF": ShowPG_textST = false; break;
                default: errors.Add(new CompileError(CompileError.ceOnlyOnOff, ResultParams["ShowPG_textST:"].Position)); return false;
            }

            //defining parameters
            bool AudioPresent = ResultParams.ContainsKey("Audio:");
            bool Audio_IsReg = false;
            UInt32 Audio_value = 0;
            bool PG_textSTPresent = ResultParams.ContainsKey("PG_textST:");
            bool PG_textST_IsReg = false;
            UInt32 PG_textST_value = 0;
            bool IGPresent = ResultParams.ContainsKey("IG:");
            bool IG_IsReg = false;
            UInt32 IG_value = 0;
            bool AnglePresent = ResultParams.ContainsKey("Angle:");
            bool Angle_IsReg = false;
            UInt32 Angle_value = 0;
            // Each present parameter is resolved into a register-or-literal flag and a number;
            // GetValue receives the error list, so on failure this method only returns false.
            if (AudioPresent)
                if (!MultyParamsParser.GetValue("Audio:", "Audio", out Audio_IsReg, out Audio_value, ResultParams, errors))
                    return false;
            if (PG_textSTPresent)
                if (!MultyParamsParser.GetValue("PG_textST:", "PG_textST", out PG_textST_IsReg, out PG_textST_value, ResultParams, errors))
                    return false;
            if (IGPresent)
                if (!MultyParamsParser.GetValue("IG:", "IG", out IG_IsReg, out IG_value, ResultParams, errors))
                    return false;
            if (AnglePresent)
                if (!MultyParamsParser.GetValue("Angle:", "Angle", out Angle_IsReg, out Angle_value, ResultParams, errors))
                    return false;

            //checking
            if (AudioPresent)
                if (PG_textSTPresent && (Audio_IsReg ^ PG_textST_IsReg))
                    { errors.Add(new CompileError(string.Format(CompileError.ceArgumentsMustBeOneType, "Audio", "PG_textST"),
                        Math.Max(ResultParams["Audio:"].Position, ResultParams["PG_textST:"].Position))); return false; }
            // Audio and PG_textST share one immediate flag in the command word, as do IG and
            // Angle, so each pair must be both registers or both literals; a mixed pair is
            // reported at whichever of the two parameters comes later.
            if (IGPresent)
                if (AnglePresent && (IG_IsReg ^ Angle_IsReg)) 
                    { errors.Add(new CompileError(string.Format(CompileError.ceArgumentsMustBeOneType, "IG", "Angle"),
                        Math.Max(ResultParams["IG:"].Position, ResultParams["Angle:"].Position))); return false; }

            //compile parameters
            m_CommandCode = this.DefaultCode;
            // Example: ShowPG_textST:On Audio:3 PG_textST:1 gives destination 0x00004000 |
            // 0x80000000 | (3 << 16) | 0x00008000 | 1 = 0x8003C001, with 0x00800000 ORed into the
            // command word.
            if (ShowPG_textST)
                m_DestinationArgument |= 0x00004000;
            // 0x00800000 marks the destination pair as literals and 0x00400000 the source pair;
            // after the type check above, one literal in a pair means the whole pair is literal.
            if ((AudioPresent && !Audio_IsReg) || (PG_textSTPresent && !PG_textST_IsReg)) m_CommandCode |= 0x00800000;
            if ((IGPresent && !IG_IsReg) || (AnglePresent && !Angle_IsReg)) m_CommandCode |= 0x00400000;
            if (AudioPresent)
            {
                m_DestinationArgument |= 0x80000000;
                if (Audio_IsReg)
                {
                    // Register indexes may use 12 bits and literal stream numbers only 8, so the
                    // limits are 0xFFF and 0xFF; both are shifted into bits 16 and up.
                    if (Audio_value > 0xFFF) { errors.Add(new CompileError(string.Format(CompileError.ceBigValue, 0xFFF), ResultParams["Audio:"].Position)); return false; }
                    m_DestinationArgument |= Audio_value << 16;
                }
                else
                {
                    if (Audio_value > 0xFF) { errors.Add(new CompileError(string.Format(CompileError.ceBigValue, 0xFF), ResultParams["Audio:"].Position)); return false; }
                    m_DestinationArgument |= Audio_value << 16;
                }
            }
            if (PG_textSTPresent)
            {
                m_DestinationArgument |= 0x00008000;
                // Unlike the other fields, PG_textST is limited to 0xFFF whether it is a register
                // or a literal.
                if (PG_textST_value > 0xFFF) { errors.Add(new CompileError(string.Format(CompileError.ceBigValue, 0xFFF), ResultParams["PG_textST:"].Position)); return false; }
                m_DestinationArgument |= PG_textST_value;
            }
            if (IGPresent)
            {
                m_SourceArgument |= 0x80000000;
                if (IG_IsReg)
                {
                    if (IG_value > 0xFFF) { errors.Add(new CompileError(string.Format(CompileError.ceBigValue, 0xFFF), ResultParams["IG:"].Position)); return false; }
                    m_SourceArgument |= IG_value << 16;
                }
                else
                {
                    if (IG_value > 0xFF) { errors.Add(new CompileError(string.Format(CompileError.ceBigValue, 0xFF), ResultParams["IG:"].Position)); return false; }
                    m_SourceArgument |= IG_value << 16;
                }
            }
            // Angle goes into the low bits of the source word, with the same 0xFFF register and
            // 0xFF literal limits as IG.
            if (AnglePresent)
            {
                m_SourceArgument |= 0x00008000;
                if (Angle_IsReg)
                {
                    if (Angle_value > 0xFFF) { errors.Add(new CompileError(string.Format(CompileError.ceBigValue, 0xFFF), ResultParams["Angle:"].Position)); return false; }
                    m_SourceArgument |= Angle_value;
                }
                else
                {
                    if (Angle_value > 0xFF) { errors.Add(new CompileError(string.Format(CompileError.ceBigValue, 0xFF), ResultParams["Angle:"].Position)); return false; }
                    m_SourceArgument |= Angle_value;
                }
            }

            return true;
        }
    }
}
