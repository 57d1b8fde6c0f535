/*
 * Holds one token's text with its zero-based line and column and its character offset in the whole
 * source; errors are sorted and reported by that offset.
 */
namespace Muxer.BdcCompiler
{
    public class StringToken
    {
        private string m_Text;
        private int m_Line;
        private int m_Column;
        private int m_Position;

        public string Text { get { return m_Text; } }
        public int Line { get { return m_Line; } }
        public int Column { get { return m_Column; } }
        public int Position { get { return m_Position; } }

        public StringToken(string Text, int Line, int Column, int Position)
        {
            m_Text = Text;
            m_Line = Line;
            m_Column = Column;
            m_Position = Position;
        }
    }
}
