/*
 * Compiles a stream-selection command into a command code and two 32-bit argument words, and
 * prints it back as text. Parse requires ShowPG_textST and takes Audio, PG_textST,
 * PG_textST_Alignment, IG and Angle as optional. It fetches all of them through MultyParamsParser,
 * checks kinds and ranges, then packs them. The private properties unpack the same bits: primary
 * audio and PG text from DestinationArgument, IG and angle from SourceArgument.
 */
using System;
using System.Collections.Generic;
using static Muxer.BdcCompiler.HDMVCompiler;
using static Muxer.BdcCompiler.MultyParamsParser;

namespace Muxer.BdcCompiler
{
	/// <summary>
	/// DestinationArgument: bit 31 marks audio with audio in bits 16-27; bit 15 marks PG, bit 14
	/// shows it, bits 12-13 hold alignment and bits 0-11 the PG number. SourceArgument: bit 31
	/// marks IG with IG in bits 16-27; bit 15 marks angle with the angle in the low bits.
	/// </summary>
	internal class ncSetStreamSS : HDMVCommand
	{
		private bool Audio_flag
		{
			get
			{
				return ((DestinationArgument & 0x80000000) != 0);
			}
		}
		private Byte PrimaryAudio
		{
			get
			{
				return (Byte)((DestinationArgument >> 16) & 0xff);
			}
		}
		private UInt16 GPRPrimaryAudio
		{
			get
			{
				return (UInt16)((DestinationArgument >> 16) & 0x0fff);
			}
		}
		private bool PG_textST_flag
		{
			get
			{
				return ((DestinationArgument & 0x00008000) != 0);
			}
		}
		/// <summary>
		/// Alignment 2 is stored as 0x2000 and read back as (0x2000 &amp; 0x3000) &gt;&gt; 12 = 2.
		/// </summary>
		private byte PG_textST_Alignment
		{
			get
			{
				return (byte)((DestinationArgument & 0x00003000) >> 12);
			}
		}
		/// <summary>
		/// PGTextST and GPRPGTextST read the same twelve bits, which leave out the alignment and
		/// flag bits above bit 11; only ToString's brackets differ.
		/// </summary>
		private UInt16 PGTextST
		{
			get
			{
				return (UInt16)(DestinationArgument & 0x0fff);
			}
		}
		private UInt16 GPRPGTextST
		{
			get
			{
				return (UInt16)(DestinationArgument & 0x0fff);
			}
		}
		private bool disp_s_flag
		{
			get
			{
				return ((DestinationArgument & 0x00004000) != 0);
			}
		}
		private bool IG_flag
		{
			get
			{
				return ((SourceArgument & 0x80000000) != 0);
			}
		}
		private Byte IG
		{
			get
			{
				return (Byte)((SourceArgument >> 16) & 0xff);
			}
		}
		private UInt16 GPRIG
		{
			get
			{
				return (UInt16)((SourceArgument >> 16) & 0x0fff);
			}
		}
		private bool Angle_flag
		{
			get
			{
				return ((SourceArgument & 0x00008000) != 0);
			}
		}
		/// <summary>
		/// The byte view and the twelve-bit GPRAngle overlap; ToString picks one by
		/// CommandInfo.IFlag2.
		/// </summary>
		private Byte Angle
		{
			get
			{
				return (Byte)(SourceArgument & 0xff);
			}
		}
		private UInt16 GPRAngle
		{
			get
			{
				return (UInt16)(SourceArgument & 0x0fff);
			}
		}


		public override string ToString()
		{
			// Alignment is printed only inside the PG_textST part, so an alignment given without
			// PG_textST is packed but never shown.
			string res = "SetStreamSS ShowPG_textST:" + (disp_s_flag ? "On" : "Off");
			if (Audio_flag) {
				res += " Audio:";
				// Audio and PG_textST both follow IFlag1, and IG and Angle both follow IFlag2,
				// matching the pairs Parse keeps to one kind.
				if (CommandInfo.IFlag1) {
					res += PrimaryAudio;
				} else {
					res += "[" + GPRPrimaryAudio + "]";
				}
			}
			if (PG_textST_flag) {
				res += " PG_textST_Alignment:" + PG_textST_Alignment;
				res += " PG_textST:";
				if (CommandInfo.IFlag1) {
					res += PGTextST;
				} else {
					res += "[" + GPRPGTextST + "]";
				}
			}
			if (IG_flag) {
				res += " IG:";
				if (CommandInfo.IFlag2) {
					res += IG;
				} else {
					res += "[" + GPRIG + "]";
				}
			}
			if (Angle_flag) {
				res += " Angle:";
				if (CommandInfo.IFlag2) {
					res += Angle;
				} else {
					res += "[" + GPRAngle + "]";
				}
			}
			return res;
		}
		public override bool Parse(StringToken Command, List<StringToken> Arguments, List<CompileError> errors, Dictionary<string, int> labels)
		{
			Dictionary<string, Value> parsedArguments;
			MultyParamsParser.Parse(Arguments, errors, out parsedArguments, "ShowPG_textST:", "Audio:", "PG_textST_Alignment:", "PG_textST:", "IG:", "Angle:");
			if (!parsedArguments.ContainsKey("ShowPG_textST:"))
			{
				errors.Add(new CompileError(String.Format(CompileError.ceNotContainParameter, "ShowPG_textST"), Command));
				return false;
			}
			bool disp_s_set;
			switch (parsedArguments["ShowPG_textST:"].Text.ToUpper())
			{
				case "ON":
					disp_s_set = true;
					break;
				case "OFF":
					disp_s_set = false;
					break;
				default:
					errors.Add(new CompileError(CompileError.ceOnlyOnOff, parsedArguments["ShowPG_textST:"].Position));
					return false;
			}
			bool Audio_set = parsedArguments.ContainsKey("Audio:");
			bool Audio_IsReg = false;
			UInt32 Audio_val = 0;
			bool PG_textST_Alignment_set = parsedArguments.ContainsKey("PG_textST_Alignment:");
			bool PG_textST_Alignment_IsReg = false;
			UInt32 PG_textST_Alignment_val = 0;
			bool PG_textST_set = parsedArguments.ContainsKey("PG_textST:");
			bool PG_textST_IsReg = false;
			UInt32 PG_textST_val = 0;
			bool IG_set = parsedArguments.ContainsKey("IG:");
			bool IG_IsReg = false;
			UInt32 IG_val = 0;
			bool Angle_set = parsedArguments.ContainsKey("Angle:");
			bool Angle_IsReg = false;
			UInt32 Angle_val = 0;
			if (Audio_set)
			{
				if (!MultyParamsParser.GetValue("Audio:", "Audio", out Audio_IsReg, out Audio_val, parsedArguments, errors))
					return false;
			}
			if (PG_textST_Alignment_set)
			{
				if (!MultyParamsParser.GetValue("PG_textST_Alignment:", "PG_textST_Alignment", out PG_textST_Alignment_IsReg, out PG_textST_Alignment_val, parsedArguments, errors))
					return false;
			}
			if (PG_textST_set)
			{
				if (!MultyParamsParser.GetValue("PG_textST:", "PG_textST", out PG_textST_IsReg, out PG_textST_val, parsedArguments, errors))
					return false;
			}
			if (IG_set)
			{
				if (!MultyParamsParser.GetValue("IG:", "IG", out IG_IsReg, out IG_val, parsedArguments, errors))
					return false;
			}
			if (Angle_set)
			{
				if (!MultyParamsParser.GetValue("Angle:", "Angle", out Angle_IsReg, out Angle_val, parsedArguments, errors))
					return false;
			}

			// An alignment given as a register is refused, so alignment is always packed as a plain
			// value from 0 to 3 below.
			if (PG_textST_Alignment_IsReg)
			{
				errors.Add(new CompileError(String.Format(CompileError.ceMustBeImmediateValue, "PG_textST_Alignment", this.Command), parsedArguments["PG_textST_Alignment:"].Position));
				return false;
			}
			if (Audio_set)
			{
				// ^ binds tighter than &&, so this fires only when both are given and exactly one
				// is a register; the later of the two positions is reported.
				if (PG_textST_set && Audio_IsReg ^ PG_textST_IsReg)
				{
					errors.Add(new CompileError(String.Format(CompileError.ceArgumentsMustBeOneType, "Audio", "PG_textST"), Math.Max(parsedArguments["Audio:"].Position, parsedArguments["PG_textST:"].Position)));
					return false;
				}
			}
			if (IG_set)
			{
				if (Angle_set && IG_IsReg ^ Angle_IsReg)
				{
					errors.Add(new CompileError(String.Format(CompileError.ceArgumentsMustBeOneType, "IG", "Angle"), Math.Max(parsedArguments["IG:"].Position, parsedArguments["Angle:"].Position)));
					return false;
				}
			}
			m_CommandCode = DefaultCode;
			if (disp_s_set)
			{
				m_DestinationArgument |= 0x00004000;
			}
			// Audio and PG_textST share bit 0x00800000, and IG and Angle share 0x00400000, which
			// is why each pair had to be of one kind.
			if (Audio_set && !Audio_IsReg || PG_textST_set && !PG_textST_IsReg)
				m_CommandCode |= 0x00800000;
			if (IG_set && !IG_IsReg || Angle_set && !Angle_IsReg)
				m_CommandCode |= 0x00400000;
			// Flag bits are ORed in before the range checks, so a false return here leaves the
			// words partly built.
			if (Audio_set)
			{
				m_DestinationArgument |= 0x80000000;
				if (Audio_IsReg == true)
				{
					if (Audio_val > 0x0fff)
					{
						errors.Add(new CompileError(String.Format(CompileError.ceBigValue, 0x0fff), parsedArguments["Audio:"].Position));
						return false;
					}
					else
					{
						m_DestinationArgument |= Audio_val << 16;
					}
				}
				else
				{
					if (Audio_val > 0xff)
					{
						errors.Add(new CompileError(String.Format(CompileError.ceBigValue, 0xff), parsedArguments["Audio:"].Position));
						return false;
					}
					else
					{
						m_DestinationArgument |= Audio_val << 16;
					}
				}
			}
			if (PG_textST_set)
			{
				m_DestinationArgument |= 0x00008000;
				// PG_textST is limited to 0x0fff in either kind, while audio, IG and angle as
				// literals must fit a byte.
				if (PG_textST_val > 0x0fff)
				{
					errors.Add(new CompileError(String.Format(CompileError.ceBigValue, 0x0fff), parsedArguments["PG_textST:"].Position));
					return false;
				}
				else
				{
					m_DestinationArgument |= PG_textST_val;
				}
			}
			if (PG_textST_Alignment_set)
			{
				// Values 0 to 3 fit bits 12-13 without touching the show bit 14 or the PG flag at
				// bit 15.
				if (PG_textST_Alignment_val > 3)
				{
					errors.Add(new CompileError(String.Format(CompileError.ceBigValue, 3), parsedArguments["PG_textST_Alignment:"].Position));
					return false;
				}
				else
				{
					m_DestinationArgument |= PG_textST_Alignment_val << 12;
				}
			}
			if (IG_set)
			{
				m_SourceArgument |= 0x80000000;
				if (IG_IsReg == true)
				{
					if (IG_val > 0x0fff)
					{
						errors.Add(new CompileError(String.Format(CompileError.ceBigValue, 0x0fff), parsedArguments["IG:"].Position));
						return false;
					}
					else
					{
						// IG 7 becomes 0x00070000, which IG reads back as (>> 16) & 0xff = 7.
						m_SourceArgument |= IG_val << 16;
					}
				}
				else
				{
					if (IG_val > 0xff)
					{
						errors.Add(new CompileError(String.Format(CompileError.ceBigValue, 0xff), parsedArguments["IG:"].Position));
						return false;
					}
					else
					{
						m_SourceArgument |= IG_val << 16;
					}
				}
			}
			if (Angle_set)
			{
				m_SourceArgument |= 0x00008000;
				if (Angle_IsReg == true)
				{
					if (Angle_val > 0x0fff)
					{
						errors.Add(new CompileError(String.Format(CompileError.ceBigValue, 0x0fff), parsedArguments["Angle:"].Position));
						return false;
					}
					else
					{
						m_SourceArgument |= Angle_val;
					}
				}
				else
				{
					if (Angle_val > 0xff)
					{
						errors.Add(new CompileError(String.Format(CompileError.ceBigValue, 0xff), parsedArguments["Angle:"].Position));
						return false;
					}
					else
					{
						// Angle goes into the low bits under the 0x00008000 flag: angle 4 alone
						// gives 0x00008004.
						m_SourceArgument |= Angle_val;
					}
				}
			}
			return true;
		}
	}

}
