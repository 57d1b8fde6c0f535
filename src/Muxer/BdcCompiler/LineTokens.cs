using System;
using System.Text;
using System.Collections.Generic;

namespace Muxer.BdcCompiler
{
    internal class LineTokens
    {
        private List<StringToken> m_Labels = new List<StringToken>();
        private StringToken m_Command = null;
        private List<StringToken> m_Arguments = new List<StringToken>();

        public List<StringToken> Labels { get { return m_Labels; } set { m_Labels = value; } }
        public StringToken Command { get { return m_Command; } set { m_Command = value; } }
        public List<StringToken> Arguments { get { return m_Arguments; } set { m_Arguments = value; } }
        /// <summary>
        /// The parser drops entries for which this is true.
        /// </summary>
        public bool IsEmpty { get { return Labels.Count == 0 && Command == null && Arguments.Count == 0; } }

        public LineTokens()
        { }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            bool NotEmpty = false;
            if (Labels.Count > 0)
            {
                foreach (StringToken token in Labels)
                {
                    if (NotEmpty) sb.Append(" ");
                    sb.Append(token.Text);
                    sb.Append(":");
                    sb.Append("/*");
                    sb.Append(token.Line + 1);
                    sb.Append(",");
                    sb.Append(token.Column + 1);
                    sb.Append("*/");
                    NotEmpty = true;
                }
            }
            if (Command != null)
            {
                if (NotEmpty) sb.Append(" ");
                sb.Append(Command.Text);
                sb.Append("/*");
                sb.Append(Command.Line + 1);
                sb.Append(",");
                sb.Append(Command.Column + 1);
                sb.Append("*/");
                NotEmpty = true;
            }
            if (Arguments.Count > 0)
            {
                foreach (StringToken token in Arguments)
                {
                    if (NotEmpty) sb.Append(" ");
                    sb.Append(token.Text);
                    sb.Append("/*");
                    sb.Append(token.Line + 1);
                    sb.Append(",");
                    sb.Append(token.Column + 1);
                    sb.Append("*/");
                    NotEmpty = true;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Compares case-insensitively by upper-casing both sides and returns the first matching
        /// label or null. The parser uses it to find the earlier token of a repeated label for the
        /// error text.
        /// </summary>
        public StringToken GetLabel(string value)
        {
            string upper = value.ToUpper();
            foreach (StringToken label in Labels)
            {
                if (label.Text.ToUpper() == upper) return label;
            }
            return null;
        }
    }
}
