/*
 * Parses the operands of the move, arithmetic, bitwise and shift commands into a command word plus
 * a destination and a source operand word. Each Parse resets the command word to the class's
 * DefaultCode and checks the argument count against HDMVCommandsAndCodes.OperandsCount. It then
 * fills the operand fields, and a literal source sets bit 0x00400000 of the command word. The
 * first failure adds a CompileError positioned on the offending token and returns false. Most
 * classes here inherit ncSetGroup.Parse unchanged, while ncSwap and ncRnd override it with
 * stricter operand rules.
 */
using System;
using System.Collections.Generic;

using static Muxer.BdcCompiler.HDMVCompiler;

namespace Muxer.BdcCompiler
{
    /// <summary>
    /// Shared parser for commands written as a destination followed by a source: the destination
    /// may not be a special-purpose register or a number, and the source may be a register or a
    /// literal.
    /// </summary>
    class ncSetGroup : HDMVCommand
    {
        public override bool Parse(StringToken Command, List<StringToken> Arguments, List<CompileError> errors, Dictionary<string, int> labels)
        {
            // Assigned rather than ORed, so flag bits set by an earlier Parse on this instance do
            // not survive.
            m_CommandCode = this.DefaultCode;
            // The expected operand count comes from the opcode table, so this one parser also
            // serves commands needing fewer than two operands; a mismatch is reported on the
            // command token itself.
            int ReqArgs = HDMVCommandsAndCodes.OperandsCount(DefaultCode);
            if (Arguments.Count != ReqArgs) { errors.Add(new CompileError(string.Format(CompileError.ceIncorrectCountOfArguments, Command.Text, ReqArgs, Arguments.Count), Command)); return false; }
            if (ReqArgs > 0)
            {
                if (!IsCorrectArgument(Arguments[0].Text)) { errors.Add(new CompileError(string.Format(CompileError.ceWrongArgument, Arguments[0].Text), Arguments[0])); return false; }
                // The 1 passed to the message is the operand position, letting the error name
                // which argument had to be a general-purpose register.
                if (IsSPR(Arguments[0].Text) || IsNumber(Arguments[0].Text)) { errors.Add(new CompileError(string.Format(CompileError.ceMustBeGPR, 1, this.Command), Arguments[0])); return false; }
                if (IsRegister(Arguments[0].Text))
                {
                    m_DestinationArgument = (UInt32)StrToRegister(Arguments[0].Text);
                }
                else
                {
                    m_DestinationArgument = (UInt32)StrToUint(Arguments[0].Text);
                    m_CommandCode |= 0x00800000U;
                }
                if (ReqArgs > 1)
                {
                    if (!IsCorrectArgument(Arguments[1].Text)) { errors.Add(new CompileError(string.Format(CompileError.ceWrongArgument, Arguments[1].Text), Arguments[1])); return false; }
                    // A register source is stored as its index; a literal is stored as its value
                    // and flagged in the command word, so a literal 10 leaves source = 10 and ORs
                    // 0x00400000 into DefaultCode.
                    if (IsRegister(Arguments[1].Text))
                    {
                        m_SourceArgument = (UInt32)StrToRegister(Arguments[1].Text);
                    }
                    else
                    {
                        m_SourceArgument = (UInt32)StrToUint(Arguments[1].Text);
                        m_CommandCode |= 0x00400000U;
                    }
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Inherits the destination and register-or-literal source rules of ncSetGroup.Parse unchanged,
    /// as do the other empty subclasses below.
    /// </summary>
    class ncMove : ncSetGroup
    {
    }

    /// <summary>
    /// Same steps as ncSetGroup.Parse, except that the second operand is held to the same rule as
    /// the first.
    /// </summary>
    class ncSwap : ncSetGroup
    {
        public override bool Parse(StringToken Command, List<StringToken> Arguments, List<CompileError> errors, Dictionary<string, int> labels)
        {
            m_CommandCode = this.DefaultCode;
            int ReqArgs = HDMVCommandsAndCodes.OperandsCount(DefaultCode);
            if (Arguments.Count != ReqArgs) { errors.Add(new CompileError(string.Format(CompileError.ceIncorrectCountOfArguments, Command.Text, ReqArgs, Arguments.Count), Command)); return false; }
            if (ReqArgs > 0)
            {
                if (!IsCorrectArgument(Arguments[0].Text)) { errors.Add(new CompileError(string.Format(CompileError.ceWrongArgument, Arguments[0].Text), Arguments[0])); return false; }
                if (IsSPR(Arguments[0].Text) || IsNumber(Arguments[0].Text)) { errors.Add(new CompileError(string.Format(CompileError.ceMustBeGPR, 1, this.Command), Arguments[0])); return false; }
                if (IsRegister(Arguments[0].Text))
                {
                    m_DestinationArgument = (UInt32)StrToRegister(Arguments[0].Text);
                }
                else
                {
                    m_DestinationArgument = (UInt32)StrToUint(Arguments[0].Text);
                    m_CommandCode |= 0x00800000U;
                }
                if (ReqArgs > 1)
                {
                    if (!IsCorrectArgument(Arguments[1].Text)) { errors.Add(new CompileError(string.Format(CompileError.ceWrongArgument, Arguments[1].Text), Arguments[1])); return false; }
                    // Numbers and special-purpose registers are also refused as the source, and
                    // the message names operand 2.
                    if (IsSPR(Arguments[1].Text) || IsNumber(Arguments[1].Text)) { errors.Add(new CompileError(string.Format(CompileError.ceMustBeGPR, 2, this.Command), Arguments[1])); return false; }
                    if (IsRegister(Arguments[1].Text))
                    {
                        m_SourceArgument = (UInt32)StrToRegister(Arguments[1].Text);
                    }
                    else
                    {
                        m_SourceArgument = (UInt32)StrToUint(Arguments[1].Text);
                        m_CommandCode |= 0x00400000U;
                    }
                }
            }

            return true;
        }
    }

    class ncAdd : ncSetGroup
    {
    }

    class ncSub : ncSetGroup
    {
    }

    class ncMul : ncSetGroup
    {
    }

    class ncDiv : ncSetGroup
    {
    }

    class ncMod : ncSetGroup
    {
    }

    /// <summary>
    /// Same operand rules as ncSetGroup.Parse, plus a lower bound on a literal source.
    /// </summary>
    class ncRnd : ncSetGroup
    {
        public override bool Parse(StringToken Command, List<StringToken> Arguments, List<CompileError> errors, Dictionary<string, int> labels)
        {
            m_CommandCode = this.DefaultCode;
            int ReqArgs = HDMVCommandsAndCodes.OperandsCount(DefaultCode);
            if (Arguments.Count != ReqArgs) { errors.Add(new CompileError(string.Format(CompileError.ceIncorrectCountOfArguments, Command.Text, ReqArgs, Arguments.Count), Command)); return false; }

            if (!IsCorrectArgument(Arguments[0].Text)) { errors.Add(new CompileError(string.Format(CompileError.ceWrongArgument, Arguments[0].Text), Arguments[0])); return false; }
            if (IsSPR(Arguments[0].Text) || IsNumber(Arguments[0].Text)) { errors.Add(new CompileError(string.Format(CompileError.ceMustBeGPR, 1, this.Command), Arguments[0])); return false; }
            if (IsRegister(Arguments[0].Text))
            {
                m_DestinationArgument = (UInt32)StrToRegister(Arguments[0].Text);
            }
            else
            {
                m_DestinationArgument = (UInt32)StrToUint(Arguments[0].Text);
                m_CommandCode |= 0x00800000U;
            }

            if (!IsCorrectArgument(Arguments[1].Text)) { errors.Add(new CompileError(string.Format(CompileError.ceWrongArgument, Arguments[1].Text), Arguments[1])); return false; }
            if (IsRegister(Arguments[1].Text))
            {
                m_SourceArgument = (UInt32)StrToRegister(Arguments[1].Text);
            }
            else
            {
                m_SourceArgument = (UInt32)StrToUint(Arguments[1].Text);
                // A literal source of 0 is refused with a stated minimum of 1, before the
                // immediate flag is set; a register source gets no such check.
                if (m_SourceArgument == 0) { errors.Add(new CompileError(string.Format(CompileError.ceSmallValue, "1"), Arguments[1])); return false; }
                m_CommandCode |= 0x00400000U;
            }

            return true;
        }
    }

    class ncAnd : ncSetGroup
    {
    }

    class ncOr : ncSetGroup
    {
    }

    class ncXor : ncSetGroup
    {
    }

    class ncBitSet : ncSetGroup
    {
    }

    class ncBitClear : ncSetGroup
    {
    }

    class ncShiftLeft : ncSetGroup
    {
    }

    class ncShiftRight : ncSetGroup
    {
    }
}
