using System;
using System.Collections.Generic;

namespace Muxer.BdcCompiler
{
    class NCLabels
    {
        SortedDictionary<UInt32, string> LineToLabelDictionary = new SortedDictionary<uint, string>();
        Dictionary<string, UInt32> LabelToLineDictionary = new Dictionary<string, uint>();
        
        internal NCLabels()
        {
        }
        
        internal NCLabels( HDMVCommand[] commands, bool sortLabels )
        {
            // Keeps each target once, in order of first appearance; a repeat would make the
            // Dictionary.Add calls below throw.
            List<UInt32> Lines = new List<UInt32>();
            // GoTo with an immediate destination
            foreach( HDMVCommand c in commands )
                if( ( c.CommandCode == 0x20810000 ) && !Lines.Contains( c.DestinationArgument ) )
                    Lines.Add( c.DestinationArgument );

            // Targets 5 then 2 give 5→Label_0 and 2→Label_1 unsorted, but 2→Label_0 and 5→Label_1
            // sorted.
            if (sortLabels) Lines.Sort();

            for (int i = 0; i < Lines.Count; i++)
            {
                string Label = "Label_" + i;
                LineToLabelDictionary.Add(Lines[i], Label);
                LabelToLineDictionary.Add( Label, Lines[i] );
            }
        }

        internal bool TryGetLabel( uint Line, out string Label )
        {
            return LineToLabelDictionary.TryGetValue( Line, out Label );
        }

        internal bool TryGetLine( string Label, out uint Line )
        {
            return LabelToLineDictionary.TryGetValue( Label, out Line );
        }

        internal string GetLabelString( uint Line )
        {
            string Labelstring = "";
            // TryGetValue sets Labelstring to null on a miss, so an unlabelled line returns null,
            // which the caller's concatenation treats as empty.
            if( TryGetLabel( Line, out Labelstring ) ) Labelstring += ":\n"; 
            return Labelstring;
        }
    }
}
