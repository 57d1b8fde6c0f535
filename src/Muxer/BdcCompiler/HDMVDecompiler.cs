/*
 * Splits a flat code array into three-word commands, builds labels if asked, and joins the
 * commands' text one per line, with any label line first.
 */
using System.Collections.Generic;
using System.Text;

namespace Muxer.BdcCompiler
{
    public static class HDMVDecompiler
    {
        public static string Decompile(uint[] Codes, DecompileOptions Options)
        {
            if (Codes.Length % 3 != 0)
                throw new System.Exception("Length of codes array ar not divisible on 3.");

            DecompileData decompileData = new DecompileData();

            decompileData.Options = Options;

            List<HDMVCommand> commands = new List<HDMVCommand>();

            for (int i = 0; i < Codes.Length / 3; i++)
                commands.Add(HDMVCommand.New(Codes[3 * i], Codes[3 * i + 1], Codes[3 * i + 2], decompileData));

            HDMVCommand[] Commands = commands.ToArray();

            // Labels are set after all commands exist; the commands see them through the shared
            // instance when ToString runs below.
            if (Options.MakeLabels) decompileData.Labels = new NCLabels(Commands, Options.SortLabels );

            StringBuilder sb = new StringBuilder();
            
            for (int i = 0; i < Commands.Length; i++)
            {
                sb.Append(decompileData.Labels.GetLabelString( (uint)i ) + 
                    Commands[i].ToString() + '\n');
            }

            // Removes the newline left after the last command.
            return sb.ToString().TrimEnd( new char[] { '\r', '\n', ' ' });
        }

        public static string Decompile(uint[] Codes)
        {
            return Decompile( Codes, new DecompileOptions() );
        }  
    }
}
