/*
 * Turns each LineTokens entry into a command object and keeps exactly one result per entry, null
 * where none was built, so indexes line up with the token array that Compile uses for error
 * positions. The command word is classified through HDMVCompiler.KeyWords. Words from the command
 * group are mapped by their listed spelling to a command class, which is created through its
 * parameterless constructor and then parses its own arguments. If lines go to ncCompare.ParseIf,
 * and any other word, including numbers and register names, is reported as unknown.
 */
using System;
using System.Collections.Generic;

namespace Muxer.BdcCompiler
{
    internal static class CommandsParser
    {
        internal static HDMVCommand[] ParseCommands(LineTokens[] tokens, Dictionary<string, int> Labels, List<HDMVCompiler.CompileError> errors)
        {
            List<HDMVCommand> AllCommands = new List<HDMVCommand>();
            foreach (LineTokens LineToken in tokens)
            {
                if (LineToken.Command == null)
                {
                    AllCommands.Add(null);
                    continue;
                }
                string OriginalValue;
                // The lookup is case-insensitive, and OriginalValue carries the spelling as
                // listed, so goto finds the same class as GoTo.
                int type = HDMVCompiler.KeyWords.KeyWordType(LineToken.Command.Text, out OriginalValue);
                if (type == (int)HDMVCompiler.KeyWordsTree.CharTreeNode.KeyWordType.Command)
                {
                    Type HDMVCommandType = HDMVCommandsAndCodes.GetHDMVNavigationCommandType(OriginalValue);
                    if (HDMVCommandType == null)
                    {
                        AllCommands.Add(null);
                        continue;
                    }
                    HDMVCommand cmd = (HDMVCommand)Activator.CreateInstance(HDMVCommandType);
                    if (cmd.Parse(LineToken.Command, LineToken.Arguments, errors, Labels))
                    {
                        AllCommands.Add(cmd);
                    }
                    else
                    {
                        AllCommands.Add(null);
                    }
                }
                else if (type == (int)HDMVCompiler.KeyWordsTree.CharTreeNode.KeyWordType.IfCommand)
                {
                    AllCommands.Add(ncCompare.ParseIf(LineToken.Command, LineToken.Arguments, errors, Labels));
                }
                else
                {
                    errors.Add(new HDMVCompiler.CompileError(String.Format(HDMVCompiler.CompileError.ceUnknownCommand, LineToken.Command.Text), LineToken.Command));
                    AllCommands.Add(null);
                }
            }
            return AllCommands.ToArray();
        }
    }
}
