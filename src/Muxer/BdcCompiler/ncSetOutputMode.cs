/*
 * Compiles the output-mode command, which takes exactly one operand: a general register, or a
 * literal 0 or 1. Special registers are rejected.
 */
using System;
using System.Collections.Generic;
using static Muxer.BdcCompiler.HDMVCompiler;

namespace Muxer.BdcCompiler
{
	class ncSetOutputMode : HDMVCommand
	{
		public override bool Parse(StringToken Command, List<StringToken> Arguments, List<CompileError> errors, Dictionary<string, int> labels)
		{
			m_CommandCode = DefaultCode;
			// The expected count comes from DefaultCode, and the error names both the expected and
			// the found number.
			int opCount = HDMVCommandsAndCodes.OperandsCount(DefaultCode);
			if (Arguments.Count != opCount)
			{
				errors.Add(new CompileError(String.Format(CompileError.ceIncorrectCountOfArguments, Command.Text, opCount, Arguments.Count), Command));
				return false;
			}
			if (!IsCorrectArgument(Arguments[0].Text))
			{
				errors.Add(new CompileError(String.Format(CompileError.ceWrongArgument, Arguments[0].Text), Arguments[0]));
				return false;
			}
			if (IsSPR(Arguments[0].Text))
			{
				errors.Add(new CompileError(String.Format(CompileError.ceMustNotBeSPR, "output mode"), Arguments[0]));
				return false;
			}
			if (IsRegister(Arguments[0].Text))
			{
				m_DestinationArgument = (UInt32)StrToRegister(Arguments[0].Text);
			}
			else
			{
				m_DestinationArgument = (UInt32)StrToUint(Arguments[0].Text);
				// A literal above 1, such as 2, is an error. Literals also set command-code bit
				// 0x00800000, while registers leave it clear.
				if (m_DestinationArgument > 1)
				{
					errors.Add(new CompileError(String.Format(CompileError.ceBigValue, "1"), Arguments[0]));
					return false;
				}
				m_CommandCode |= 0x00800000;
			}
			return true;
		}

	}
}
