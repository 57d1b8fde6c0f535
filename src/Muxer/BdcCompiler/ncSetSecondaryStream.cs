/*
 * Compiles a secondary-stream command from named arguments into a command code and two 32-bit
 * argument words, and turns those words back into text. Parse reads the values through
 * MultyParamsParser and checks presence, On/Off spelling, kinds and ranges. It then ORs flags and
 * values into m_CommandCode, m_DestinationArgument and m_SourceArgument. The private properties
 * unpack the same bit positions from DestinationArgument and SourceArgument, so ToString prints
 * what Parse packed.
 */
using System;
using System.Collections.Generic;
using static Muxer.BdcCompiler.HDMVCompiler;
using static Muxer.BdcCompiler.MultyParamsParser;

namespace Muxer.BdcCompiler
{
	/// <summary>
	/// DestinationArgument carries video: bit 31 marks a video value, bit 30 shows it, bit 23 marks
	/// a size, bits 16-19 hold the size and the low bits hold the number. SourceArgument carries
	/// audio in bits 16-27 with flags at bits 31 and 30, and the PiP value in bits 0-11 with flags
	/// at bits 15, 14 and 13.
	/// </summary>
	internal class ncSetSecondaryStream : HDMVCommand
	{
		private bool Secondary_Video_flag
		{
			get
			{
				return ((DestinationArgument & 0x80000000) != 0);
			}
		}
		private bool disp_v_flag
		{
			get
			{
				return ((DestinationArgument & 0x40000000) != 0);
			}
		}
		private bool Secondary_Video_size_flag
		{
			get
			{
				return ((DestinationArgument & 0x00800000) != 0);
			}
		}
		/// <summary>
		/// Only four bits are read back, and Parse packs just 0 or 15 here: 15 is stored as
		/// 0x000F0000 and comes back as 15, printed "0xF".
		/// </summary>
		private byte Secondary_Video_size
		{
			get
			{
				return (byte)((DestinationArgument >> 16) & 15);
			}
		}
		/// <summary>
		/// This byte view and GPRSecondaryVideo read overlapping low bits; ToString picks one by
		/// CommandInfo.IFlag1.
		/// </summary>
		private byte SecondaryVideo
		{
			get
			{
				return (byte)(DestinationArgument & 0xff);
			}
		}
		private UInt16 GPRSecondaryVideo
		{
			get
			{
				return (UInt16)(DestinationArgument & 0x0fff);
			}
		}
		private bool Secondary_Audio_flag
		{
			get
			{
				return ((SourceArgument & 0x80000000) != 0);
			}
		}
		private bool disp_a_flag
		{
			get
			{
				return ((SourceArgument & 0x40000000) != 0);
			}
		}
		private byte SecondaryAudio
		{
			get
			{
				return (byte)((SourceArgument >> 16) & 0xff);
			}
		}
		/// <summary>
		/// Reads the same bits as SecondaryAudio but twelve wide: for 0x0ABC0000 SecondaryAudio
		/// gives 0xBC and this gives 0xABC.
		/// </summary>
		private UInt16 GPRSecondaryAudio
		{
			get
			{
				return (UInt16)((SourceArgument >> 16) & 0x0fff);
			}
		}
		private bool PiP_PG_textST_flag
		{
			get
			{
				return ((SourceArgument & 0x00008000) != 0);
			}
		}
		private bool disp_s_flag
		{
			get
			{
				return ((SourceArgument & 0x00004000) != 0);
			}
		}
		private bool PiP_PG_textST_valid_flag
		{
			get
			{
				return ((SourceArgument & 0x00002000) != 0);
			}
		}
		/// <summary>
		/// PiP_PG_textST and GPRPiP_PG_textST return the same twelve bits; only the brackets
		/// ToString adds differ.
		/// </summary>
		private UInt16 PiP_PG_textST
		{
			get
			{
				return (UInt16)(SourceArgument & 0x0fff);
			}
		}
		private UInt16 GPRPiP_PG_textST
		{
			get
			{
				return (UInt16)(SourceArgument & 0x0fff);
			}
		}
		/// <summary>
		/// The three On/Off words always appear; the other parts appear only when their flag bit is
		/// set, using the keywords Parse looks for.
		/// </summary>
		public override string ToString()
		{
			string res = "SetSecondaryStream ShowVideo:" + (disp_v_flag ? "On" : "Off") + " PlayAudio:" + (disp_a_flag ? "On" : "Off") + " ShowPiP_PG_textST:" + (disp_s_flag ? "On" : "Off");
			if (Secondary_Video_size_flag) {
				res += " VideoSize:0x" + Secondary_Video_size.ToString("X1");
			}
			if (Secondary_Video_flag) {
				res += " Video:";
				// IFlag1 set prints the plain byte; otherwise the twelve-bit value is printed in
				// brackets.
				if (CommandInfo.IFlag1) {
					res += SecondaryVideo;
				} else {
					res += "[" + GPRSecondaryVideo + "]";
				}
			}
			if (Secondary_Audio_flag) {
				res += " Audio:";
				if (CommandInfo.IFlag2) {
					res += SecondaryAudio;
				} else {
					res += "[" + GPRSecondaryAudio + "]";
				}
			}
			if (PiP_PG_textST_flag) {
				res += " PiP_PG_textST(Valid:" + (PiP_PG_textST_valid_flag ? "On" : "Off") + "):";
				// PiP follows IFlag2 like audio, in line with Parse requiring the two to be of one
				// kind.
				if (CommandInfo.IFlag2) {
					res += PiP_PG_textST;
				} else {
					res += "[" + GPRPiP_PG_textST + "]";
				}
			}
			return res;
		}
		/// <summary>
		/// Stops at the first problem, adds one CompileError and returns false; the three On/Off
		/// keys are required, the rest optional.
		/// </summary>
		public override bool Parse(StringToken Command, List<StringToken> Arguments, List<CompileError> errors, Dictionary<string, int> labels)
		{
			Dictionary<string,Value> parsedArguments;
			// PiP_PG_textST is listed under two keys, so whether Valid is On comes from which key
			// was written, not from a separate value.
			MultyParamsParser.Parse(Arguments, errors, out parsedArguments, "ShowVideo:", "PlayAudio:", "ShowPiP_PG_textST:", "VideoSize:", "Video:", "Audio:", "PiP_PG_textST(Valid:On):", "PiP_PG_textST(Valid:Off):");
			if (!parsedArguments.ContainsKey("ShowVideo:")) {
				errors.Add(new CompileError(String.Format(CompileError.ceNotContainParameter, "ShowVideo"), Command));
				return false;
			}
			if (!parsedArguments.ContainsKey("PlayAudio:")) {
				errors.Add(new CompileError(String.Format(CompileError.ceNotContainParameter, "PlayAudio"), Command));
				return false;
			}
			if (!parsedArguments.ContainsKey("ShowPiP_PG_textST:")) {
				errors.Add(new CompileError(String.Format(CompileError.ceNotContainParameter, "ShowPiP_PG_textST"), Command));
				return false;
			}
			bool disp_v_set;
			// ToUpper makes the match case-insensitive, so "on", "ON" and "On" all pass; any other
			// word is reported at the value's position.
			switch (parsedArguments["ShowVideo:"].Text.ToUpper()) {
				case "ON":
					disp_v_set = true;
					break;
				case "OFF":
					disp_v_set = false;
					break;
				default:
					errors.Add(new CompileError(CompileError.ceOnlyOnOff, parsedArguments["ShowVideo:"].Position));
					return false;
			}
			bool disp_a_set;
			switch (parsedArguments["PlayAudio:"].Text.ToUpper()) {
				case "ON":
					disp_a_set = true;
					break;
				case "OFF":
					disp_a_set = false;
					break;
				default:
					errors.Add(new CompileError(CompileError.ceOnlyOnOff, parsedArguments["PlayAudio:"].Position));
					return false;
			}
			bool disp_s_set;
			switch (parsedArguments["ShowPiP_PG_textST:"].Text.ToUpper()) {
				case "ON":
					disp_s_set = true;
					break;
				case "OFF":
					disp_s_set = false;
					break;
				default:
					errors.Add(new CompileError(CompileError.ceOnlyOnOff, parsedArguments["ShowPiP_PG_textST:"].Position));
					return false;
			}
			bool VideoSize_set = parsedArguments.ContainsKey("VideoSize:");
			bool VideoSize_IsReg = false;
			UInt32 VideoSize_val = 0;
			bool Video_set = parsedArguments.ContainsKey("Video:");
			bool Video_IsReg = false;
			UInt32 Video_val = 0;
			bool Audio_set = parsedArguments.ContainsKey("Audio:");
			bool Audio_IsReg = false;
			UInt32 Audio_val = 0;
			// If both PiP keys appear, Valid:On wins, because PiP_PG_textST_valid tests only that
			// key and GetValue then reads it.
			bool PiP_PG_textST_set = parsedArguments.ContainsKey("PiP_PG_textST(Valid:On):") || parsedArguments.ContainsKey("PiP_PG_textST(Valid:Off):");
			bool PiP_PG_textST_valid = parsedArguments.ContainsKey("PiP_PG_textST(Valid:On):");
			bool PiP_PG_textST_IsReg = false;
			UInt32 PiP_PG_textST_val = 0;
			// All values are fetched and their kinds compared before any word is written.
			if (VideoSize_set) {
				if (!MultyParamsParser.GetValue("VideoSize:", "VideoSize", out VideoSize_IsReg, out VideoSize_val, parsedArguments, errors))
					return false;
			}
			if (Video_set) {
				if (!MultyParamsParser.GetValue("Video:", "Video", out Video_IsReg, out Video_val, parsedArguments, errors))
					return false;
			}
			if (Audio_set) {
				if (!MultyParamsParser.GetValue("Audio:", "Audio", out Audio_IsReg, out Audio_val, parsedArguments, errors))
					return false;
			}
			if (PiP_PG_textST_set) {
				if (PiP_PG_textST_valid) {
					if (!MultyParamsParser.GetValue("PiP_PG_textST(Valid:On):", "PiP_PG_textST", out PiP_PG_textST_IsReg, out PiP_PG_textST_val, parsedArguments, errors))
						return false;
				} else {
					if (!MultyParamsParser.GetValue("PiP_PG_textST(Valid:Off):", "PiP_PG_textST", out PiP_PG_textST_IsReg, out PiP_PG_textST_val, parsedArguments, errors))
						return false;
				}
			}
			if (Audio_set) {
				// ^ binds tighter than &&, so this fires only when both are given and exactly one
				// is a register. Audio and PiP share command-code bit 0x00400000 below, so mixed kinds
				// could not be encoded; the later of the two positions is reported.
				if (PiP_PG_textST_set && Audio_IsReg ^ PiP_PG_textST_IsReg) {
					if (PiP_PG_textST_valid) {
						errors.Add(new CompileError(String.Format(CompileError.ceArgumentsMustBeOneType, "Audio", "PiP_PG_textST"), Math.Max(parsedArguments["Audio:"].Position, parsedArguments["PiP_PG_textST(Valid:On):"].Position)));
					} else {
						errors.Add(new CompileError(String.Format(CompileError.ceArgumentsMustBeOneType, "Audio", "PiP_PG_textST"), Math.Max(parsedArguments["Audio:"].Position, parsedArguments["PiP_PG_textST(Valid:Off):"].Position)));
					}
					return false;
				}
			}

			// Only the command code is reset here; the argument words are only ORed into from here
			// on.
			m_CommandCode = DefaultCode;
			if (Video_set && !Video_IsReg)
				m_CommandCode |= 0x00800000;
			// && binds tighter than ||, so the bit is set when audio or PiP, either one, is given
			// as a literal.
			if (Audio_set && !Audio_IsReg || PiP_PG_textST_set && !PiP_PG_textST_IsReg)
				m_CommandCode |= 0x00400000;
			if (VideoSize_set) {
				m_DestinationArgument |= 0x00800000;
				// VideoSize must be a literal of exactly 0 or 15; for 15 the word gains
				// 0x00800000 | 0x000F0000.
				if (VideoSize_IsReg == false && (VideoSize_val == 0 || VideoSize_val == 15)) {
					m_DestinationArgument |= VideoSize_val << 16;
				} else {
					errors.Add(new CompileError(String.Format(CompileError.ceValueCanBeOnly, "\"0\" or \"15\""), parsedArguments["VideoSize:"].Position));
					return false;
				}
			}
			if (disp_v_set) {
				m_DestinationArgument |= 0x40000000;
			}
			if (Video_set) {
				if (disp_v_set) {
					m_DestinationArgument |= 0x40000000;
				}
				m_DestinationArgument |= 0x80000000;
				// A register index may reach 0x0fff; a literal must fit in a byte.
				if (Video_IsReg == true) {
					if (Video_val > 0x0fff) {
						errors.Add(new CompileError(String.Format(CompileError.ceBigValue, 0x0fff), parsedArguments["Video:"].Position));
						return false;
					} else {
						m_DestinationArgument |= Video_val;
					}
				} else {
					if (Video_val > 0xff) {
						errors.Add(new CompileError(String.Format(CompileError.ceBigValue, 0xff), parsedArguments["Video:"].Position));
						return false;
					} else {
						m_DestinationArgument |= Video_val;
					}
				}
			}
			if (disp_a_set) {
				m_SourceArgument |= 0x40000000;
			}
			if (Audio_set) {
				m_SourceArgument |= 0x80000000;
				if (Audio_IsReg == true) {
					if (Audio_val > 0x0fff) {
						errors.Add(new CompileError(String.Format(CompileError.ceBigValue, 0x0fff), parsedArguments["Audio:"].Position));
						return false;
					} else {
						// Audio sits in bits 16-27: value 3 becomes 0x00030000, and SecondaryAudio
						// reads back 3.
						m_SourceArgument |= Audio_val << 16;
					}
				} else {
					if (Audio_val > 0xff) {
						errors.Add(new CompileError(String.Format(CompileError.ceBigValue, 0xff), parsedArguments["Audio:"].Position));
						return false;
					} else {
						m_SourceArgument |= Audio_val << 16;
					}
				}
			}
			if (disp_s_set) {
				m_SourceArgument |= 0x00004000;
			}
			// The PiP value lands in bits 0-11, below the flags at bits 13-15, so a value up to
			// 0x0fff never overlaps them.
			if (PiP_PG_textST_set) {
				if (PiP_PG_textST_valid) {
					m_SourceArgument |= 0x00002000;
				}
				m_SourceArgument |= 0x00008000;
				if (PiP_PG_textST_val > 0x0fff) {
					errors.Add(new CompileError(String.Format(CompileError.ceBigValue, 0x0fff), PiP_PG_textST_valid_flag ? parsedArguments["PiP_PG_textST(Valid:On):"].Position : parsedArguments["PiP_PG_textST(Valid:Off):"].Position));
					return false;
				} else {
					m_SourceArgument |= PiP_PG_textST_val;
				}
			}
			return true;
		}
	}
}
