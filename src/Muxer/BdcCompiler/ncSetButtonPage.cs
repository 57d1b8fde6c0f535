/*
 * Parses and prints SetButtonPage, which selects a button, a page or both, and whether the page
 * change plays its effect. The button goes in the destination word and the page in the source
 * word, each with a present flag in bit 31, and bit 30 of the source word records Effect:Off.
 * Literal values set 0x00800000 (button) or 0x00400000 (page) in the command word. The flag
 * properties let ToString rebuild the text.
 */
using System;
using System.Collections.Generic;
using static Muxer.BdcCompiler.HDMVCompiler;

namespace Muxer.BdcCompiler
{
    class ncSetButtonPage : HDMVCommand
    {
        bool Button_flag
        {
            get { return !((m_DestinationArgument & 0x80000000U) == 0); }
        }

        bool Page_flag
        {
            get { return !((m_SourceArgument & 0x80000000U) == 0); }
        }

        bool Effect_off_flag
        {
            get { return !((m_SourceArgument & 0x40000000U) == 0); }
        }

        public override string ToString()
        {
            string ret = "SetButtonPage";
            if (Button_flag)
                ret += " Button:" + ArgumentToString((UInt32)(m_DestinationArgument & (CommandInfo.IFlag1 ? 0xFFFF : 0xFFF)), CommandInfo.IFlag1);
            if (Page_flag)
                ret += " Page(Effect:" + (Effect_off_flag ? "Off" : "On") + "):"
                    + ArgumentToString((UInt32)(m_SourceArgument & (CommandInfo.IFlag2 ? 0xFF : 0xFFF)), CommandInfo.IFlag2);
            return ret;
        }

        public override bool Parse(StringToken Command, List<StringToken> Arguments, List<CompileError> errors, Dictionary<string, int> labels)
        {
            Dictionary<string, MultyParamsParser.Value> ResultParams;
            // The page keyword carries the effect choice, so two separate page keys are accepted;
            // an empty number_args is reported as ceButtonOrPageMustBe.
            Dictionary<string,int> number_args = MultyParamsParser.Parse(Arguments, errors, out ResultParams,
                new string[] {
                    "Button:",
                    "Page(Effect:On):",
                    "Page(Effect:Off):" });
            if (number_args.Count == 0) errors.Add(new CompileError(CompileError.ceButtonOrPageMustBe, Command));

            //defining parameters
            bool ButtonPresent = ResultParams.ContainsKey("Button:");
            bool Button_IsReg = false;
            UInt32 Button_value = 0;
            bool PagePresent = ResultParams.ContainsKey("Page(Effect:On):") || ResultParams.ContainsKey("Page(Effect:Off):");
            // Effect:Off is decided by key presence alone, so if both page keys are given, the Off
            // key and its value are used.
            bool PageEffectOff = ResultParams.ContainsKey("Page(Effect:Off):");
            bool Page_IsReg = false;
            UInt32 Page_value = 0;
            if (ButtonPresent)
                if (!MultyParamsParser.GetValue("Button:", "Button", out Button_IsReg, out Button_value, ResultParams, errors))
                    return false;
            if (PagePresent)
                if (!PageEffectOff) { if (!MultyParamsParser.GetValue("Page(Effect:On):", "Page", out Page_IsReg, out Page_value, ResultParams, errors)) return false; }
                else { if (!MultyParamsParser.GetValue("Page(Effect:Off):", "Page", out Page_IsReg, out Page_value, ResultParams, errors)) return false; }

            //compile parameters
            m_CommandCode = this.DefaultCode;
            if (ButtonPresent)
            {
                m_DestinationArgument |= 0x80000000;
                // Register indexes are limited to 0xFFF, while a literal button number may use 16
                // bits, up to 0xFFFF.
                if (Button_IsReg)
                {
                    if (Button_value > 0xFFF) { errors.Add(new CompileError(string.Format(CompileError.ceBigValue, 0xFFF), ResultParams["Button:"].Position)); return false; }
                    m_DestinationArgument |= Button_value;
                }
                else
                {
                    if (Button_value > 0xFFFF) { errors.Add(new CompileError(string.Format(CompileError.ceBigValue, 0xFFFF), ResultParams["Button:"].Position)); return false; }
                    m_CommandCode |= 0x00800000;
                    m_DestinationArgument |= Button_value;
                }
            }
            if (PagePresent)
            {
                m_SourceArgument |= 0x80000000;
                // Example: literal Button:3 and Page(Effect:Off):2 give destination 0x80000003,
                // source 0xC0000002 and 0x00C00000 ORed into the command word.
                if (PageEffectOff) m_SourceArgument |= 0x40000000;
                if (Page_IsReg)
                {
                    if (Page_value > 0xFFF) { errors.Add(new CompileError(string.Format(CompileError.ceBigValue, 0xFFF), ResultParams[PageEffectOff ? "Page(Effect:Off):" : "Page(Effect:On):"].Position)); return false; }
                    m_SourceArgument |= Page_value;
                }
                else
                {
                    // A literal page number is limited to 0xFF and a register index to 0xFFF;
                    // either error points at whichever page key was used.
                    if (Page_value > 0xFF) { errors.Add(new CompileError(string.Format(CompileError.ceBigValue, 0xFF), ResultParams[PageEffectOff ? "Page(Effect:Off):" : "Page(Effect:On):"].Position)); return false; }
                    m_CommandCode |= 0x00400000;
                    m_SourceArgument |= Page_value;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// ncEnableButton and ncDisableButton add nothing to HDMVCommand, so their parsing and text
    /// output come entirely from the base class.
    /// </summary>
    class ncEnableButton : HDMVCommand
    {
    }

    class ncDisableButton : HDMVCommand
    {
    }
}
