/*
 * Reads named arguments written as a prefix followed by a value, such as Audio:1, where the
 * calling command supplies the allowed prefixes. Parse matches each argument case-insensitively to
 * a prefix, reports repeats and arguments that match none, and returns the text after each prefix
 * with its source offset. GetValue then checks one such text and converts it to a register number
 * or an immediate value.
 */
using System;
using System.Collections.Generic;

namespace Muxer.BdcCompiler
{
    internal static class MultyParamsParser
    {
        public class Value
        {
            private string m_Text;
            private int m_Position;

            public string Text { get { return m_Text; } }
            public int Position { get { return m_Position; } }

            public Value(string Text, int Position)
            {
                m_Text = Text;
                m_Position = Position;
            }
        }

        /// <summary>
        /// Returns null after the first repeated prefix, leaving values empty. Otherwise it returns
        /// a map from upper-cased prefix to argument index, even when unmatched arguments were
        /// reported. values is keyed by the prefix as passed in. E.g. template Audio: with argument
        /// audio:5 at offset 20 gives the value 5 at offset 26.
        /// </summary>
        internal static Dictionary<string, int> Parse(List<StringToken> Arguments,
            List<HDMVCompiler.CompileError> errors,
            out Dictionary<string, Value> values, params string[] templates)
        {
            values = new Dictionary<string, Value>();
            string[] templateUppers = new string[templates.Length];
            for (int k = 0; k < templates.Length; k++)
            {
                templateUppers[k] = templates[k].ToUpper();
            }
            Dictionary<string, int> locations = new Dictionary<string, int>();
            for (int i = 0; i < Arguments.Count; i++)
            {
                foreach (string template in templateUppers)
                {
                    if (Arguments[i].Text.ToUpper().StartsWith(template))
                    {
                        int oldLocation;
                        if (locations.TryGetValue(template, out oldLocation))
                        {
                            errors.Add(new HDMVCompiler.CompileError(String.Format(HDMVCompiler.CompileError.ceRepeatingParameter,
                                Arguments[i].Text, Arguments[oldLocation].Line + 1, Arguments[oldLocation].Column + 1), Arguments[i]));
                            return null;
                        }
                        locations.Add(template, i);
                    }
                }
            }
            // When the counts differ, every argument whose index is not a value in locations is
            // reported as unnecessary.
            if (Arguments.Count != locations.Count)
            {
                for (int i = 0; i < Arguments.Count; i++)
                {
                    if (!locations.ContainsValue(i))
                    {
                        errors.Add(new HDMVCompiler.CompileError(String.Format(HDMVCompiler.CompileError.ceUnnecessaryParameter, Arguments[i].Text),Arguments[i]));
                    }
                }
            }
            foreach (string template in templates)
            {
                if (locations.ContainsKey(template.ToUpper()))
                {
                    values.Add(template, new Value(Arguments[locations[template.ToUpper()]].Text.Substring(template.Length), Arguments[locations[template.ToUpper()]].Position + template.Length));
                }
            }
            return locations;
        }

        /// <summary>
        /// values must contain argument, because the indexer is read without a check. On failure an
        /// error is added at the value's offset and the method returns false with IsGPR false and
        /// Value 0. Otherwise IsGPR tells whether Value came from GPRValue or, for an immediate
        /// value, from StrToUint. prettyArgument only names the argument in the SPR error.
        /// </summary>
        internal static bool GetValue(string argument, string prettyArgument, out bool IsGPR, 
            out uint Value, Dictionary<string, Value> values, List<HDMVCompiler.CompileError> errors)
        {
            IsGPR = false;
            Value = 0;
            
            string str = values[argument].Text;
            if (!HDMVCommand.IsCorrectArgument(str))
            {
                errors.Add(new HDMVCompiler.CompileError(String.Format(HDMVCompiler.CompileError.ceWrongArgument, str), values[argument].Position));
                return false;
            }
            if (HDMVCommand.IsSPR(str))
            {
                errors.Add(new HDMVCompiler.CompileError(String.Format(HDMVCompiler.CompileError.ceMustNotBeSPR, prettyArgument), values[argument].Position));
                return false;
            }
            IsGPR = HDMVCommand.IsGPR(str);
            Value =  (uint)(IsGPR ? HDMVCommand.GPRValue(str) : HDMVCommand.StrToUint(str));
            return true;
        }

    }
}
