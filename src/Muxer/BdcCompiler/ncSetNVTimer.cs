/*
 * Parses and prints SetNVTimer, whose first operand is a movie object id and second a timer value,
 * each either a register or a literal. Parse fills the destination and source words and marks
 * literals with bits 0x00800000 and 0x00400000 of the command word, and ToString turns the words
 * back into text.
 */
using System;
using System.Collections.Generic;
using static Muxer.BdcCompiler.HDMVCompiler;

namespace Muxer.BdcCompiler
{
    class ncSetNVTimer : HDMVCommand
    {
        public override string ToString()
        {
            // Each operand is masked to 16 bits when its IFlag is set and to 12 bits otherwise
            // before formatting.
            return "SetNVTimer " + ArgumentToString((UInt32)(this.DestinationArgument &
                (CommandInfo.IFlag1 ? 0xFFFF : 0xFFF)), CommandInfo.IFlag1)
                + " " + ArgumentToString((UInt32)(this.SourceArgument & (CommandInfo.IFlag2 ? 0xFFFF : 0xFFF)), CommandInfo.IFlag2);
        }

        public override bool Parse(StringToken Command, List<StringToken> Arguments, List<CompileError> errors, Dictionary<string, int> labels)
        {
            m_CommandCode = this.DefaultCode;
            int ReqArgs = HDMVCommandsAndCodes.OperandsCount(DefaultCode);
            if (Arguments.Count != ReqArgs) { errors.Add(new CompileError(string.Format(CompileError.ceIncorrectCountOfArguments, Command.Text, ReqArgs, Arguments.Count), Command)); return false; }

            if (!IsCorrectArgument(Arguments[0].Text)) { errors.Add(new CompileError(string.Format(CompileError.ceWrongArgument, Arguments[0].Text), Arguments[0])); return false; }
            // Special-purpose registers are refused for both operands, named in the messages as
            // mobj id and Timer Value.
            if (IsSPR(Arguments[0].Text)) { errors.Add(new CompileError(string.Format(CompileError.ceMustNotBeSPR, "mobj id"), Arguments[0])); return false; }
            if (IsRegister(Arguments[0].Text))
            {
                m_DestinationArgument = (UInt32)StrToRegister(Arguments[0].Text);
            }
            else
            {
                m_DestinationArgument = (UInt32)StrToUint(Arguments[0].Text);
                // A literal movie object id must lie in 1..300, so 5 is stored as destination 5
                // and flags the command word, while 0 or 301 is rejected; a register id is not
                // range-checked.
                if (m_DestinationArgument < 1 || m_DestinationArgument > 300) { errors.Add(new CompileError(string.Format(CompileError.ceValueCanBeOnly, "from 1 to 300"), Arguments[0])); return false; }
                m_CommandCode |= 0x00800000U;
            }

            if (!IsCorrectArgument(Arguments[1].Text)) { errors.Add(new CompileError(string.Format(CompileError.ceWrongArgument, Arguments[1].Text), Arguments[1])); return false; }
            if (IsSPR(Arguments[1].Text)) { errors.Add(new CompileError(string.Format(CompileError.ceMustNotBeSPR, "Timer Value"), Arguments[1])); return false; }
            if (IsRegister(Arguments[1].Text))
            {
                m_SourceArgument = (UInt32)StrToRegister(Arguments[1].Text);
            }
            else
            {
                // A literal timer value gets no range check here.
                m_SourceArgument = (UInt32)StrToUint(Arguments[1].Text);
                m_CommandCode |= 0x00400000U;
            }

            return true;
        }
    }
}
