using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace Muxer.BdcCompiler
{
    public static class HDMVCompiler
    {
        /// <summary>
        /// Built before the first use of HDMVCompiler and shared by the tokenizer and the command
        /// parser.
        /// </summary>
        internal static KeyWordsTree KeyWords = new KeyWordsTree();

        /// <summary>
        /// Case-insensitive keyword classifier. It is a trie of the words in InitialKeyWords whose
        /// child slots are reached through a char map rather than by raw char, so the upper-case
        /// and lower-case forms of a letter share a slot. KeyWordType reports which group of
        /// InitialKeyWords a whole token belongs to, or Number for a number.
        /// </summary>
        internal class KeyWordsTree
        {
            /// <summary>
            /// One entry of the char map: correct marks a char that occurs in some keyword in
            /// either case, and index is its trie slot or -1.
            /// </summary>
            internal struct CharIndex
            {
                public bool correct;
                public int index;
            }

            /// <summary>
            /// Number of distinct slots handed out by BuildCharIndexes; every trie node gets a
            /// child array of this length.
            /// </summary>
            private int CorrectCharCount;
            private CharTreeNode CharTree;

            internal class CharTreeNode
            {
                /// <summary>
                /// Values 0 to 6 equal the position of each group in InitialKeyWords, because
                /// BuildCharTree casts the group index to this type. Number is what
                /// KeyWordsTree.KeyWordType returns for numbers; BuildCharTree only stores groups 0
                /// to 6.
                /// </summary>
                internal enum KeyWordType { None = -1, Command = 0, IfCommand = 1, Comparison = 2, SystemRegister = 3, SetOn = 4, SetOff = 5, SetKeyWord = 6, Number = 10 };

                private bool m_Final;
                /// <summary>
                /// Keyword spelling exactly as listed in InitialKeyWords, so a match in any case
                /// yields the listed name, e.g. goto yields GoTo.
                /// </summary>
                private string m_Value;
                private CharTreeNode[] m_Chars;
                private CharIndex[] CharIndexes;
                private int CorrectCharCount;
                private KeyWordType m_Type = KeyWordType.None;

                public KeyWordType Type { get { return m_Type; } }
                public bool Final { get { return m_Final; } }
                public string Value { get { return m_Value; } }
                public CharTreeNode[] Chars { get { return m_Chars; } }

                /// <summary>
                /// Every node gets CorrectCharCount child slots and shares the one char map.
                /// </summary>
                public CharTreeNode(CharIndex[] CharIndexes, int CorrectCharCount)
                {
                    this.CharIndexes = CharIndexes;
                    this.CorrectCharCount = CorrectCharCount;
                    m_Chars = new CharTreeNode[CorrectCharCount];
                }

                /// <summary>
                /// Walks one char per level and creates child nodes as needed; the node reached
                /// after the last char is marked final with the word and its group. The slot lookup
                /// is not checked for -1 because BuildCharIndexes marks every char of every
                /// keyword. Adding the same word twice, in any case, keeps the later group.
                /// </summary>
                public void Add(String value, int startIndex, KeyWordType type)
                {
                    if (value.Length == startIndex)
                    {
                        m_Final = true;
                        m_Value = value;
                        m_Type = type;
                        return;
                    }
                    int index = CharIndexes[value[startIndex]].index;
                    if (m_Chars[index] == null)
                    {
                        m_Chars[index] = new CharTreeNode(CharIndexes, CorrectCharCount);
                    }
                    m_Chars[index].Add(value, startIndex + 1, type);
                }

                public void Add(String value, KeyWordType type)
                {
                    Add(value, 0, type);
                }

                /// <summary>
                /// Follows the token one char per level and succeeds only if exactly length chars
                /// lead to a final node, so prefixes such as Play or PlayPLat do not match. A char
                /// whose slot is -1 or a missing child ends the search with null.
                /// </summary>
                public CharTreeNode Test(string value, int startIndex, int length)
                {
                    if (length == 0)
                        if (Final)
                            return this;
                        else
                            return null;
                    int index = CharIndexes[value[startIndex]].index;
                    if (index == -1) return null;
                    if (m_Chars[index] == null) return null;
                    return m_Chars[index].Test(value, startIndex + 1, length - 1);
                }

                public CharTreeNode Test(string value)
                {
                    return Test(value, 0, value.Length);
                }
            }

            /// <summary>
            /// Covers all 65536 UTF-16 values; only chars below 256 can be marked as keyword chars,
            /// and every other char gets -1.
            /// </summary>
            private CharIndex[] CharIndexes = new CharIndex[65536];

            /// <summary>
            /// Field initializers run before this body, so InitialKeyWords and CharIndexes already
            /// exist. The map must be built before the trie, which needs CorrectCharCount and the
            /// slots.
            /// </summary>
            public KeyWordsTree()
            {
                BuildCharIndexes();
                BuildCharTree();
            }

            /// <summary>
            /// The first pass marks each char below 256 that appears in any keyword as written,
            /// upper-cased or lower-cased, so both cases of every keyword letter are marked; the
            /// goto leaves the keyword scan once the char is found. The second pass walks all 65536
            /// chars in ascending order until ch wraps back to 0. A marked char that is its own
            /// upper case gets the next slot, and any other marked char reuses the slot of its
            /// upper case.
            /// </summary>
            private void BuildCharIndexes()
            {
                char ch = (char)0;
                do
                {
                    foreach (string[] kws in InitialKeyWords)
                    {
                        foreach (String kw in kws)
                        {
                            if (kw.Contains(ch.ToString()) ||
                                kw.ToUpper().Contains(ch.ToString()) ||
                                kw.ToLower().Contains(ch.ToString()))
                            {
                                CharIndexes[ch].correct = true;
                                goto m_break;
                            }
                        }
                    }

                m_break:
                    ch++;
                } while (ch < 256);

                ch = (char)0;

                do
                {
                    if (CharIndexes[ch].correct)
                    {
                        char chupper = Char.Parse(ch.ToString().ToUpperInvariant());
                        if (chupper == ch)
                        {
                            CharIndexes[ch].index = CorrectCharCount++;
                        }
                        else
                        {
                            // For the ASCII letters the keywords use, the upper case sorts first,
                            // so its slot is already set; e.g. 'O' (79) gets a slot before 'o'
                            // (111) copies it.
                            CharIndexes[ch].index = CharIndexes[chupper].index;
                        }
                    }
                    else
                    {
                        CharIndexes[ch].index = -1;
                    }
                    ch++;
                } while (ch != 0);
            }

            /// <summary>
            /// Inserts each group's words tagged with the group's position, which is what defines a
            /// word's KeyWordType.
            /// </summary>
            private void BuildCharTree()
            {
                CharTree = new CharTreeNode(CharIndexes, CorrectCharCount);
                for (int i = 0; i < InitialKeyWords.Length; i++)
                {
                    foreach (String keyword in InitialKeyWords[i])
                    {
                        CharTree.Add(keyword, (CharTreeNode.KeyWordType)i);
                    }
                }
            }

            /// <summary>
            /// Accepts a non-empty run of decimal digits. When the token is at least three chars
            /// long, it also accepts 0b or 0B followed by binary digits, and 0x or 0X followed by
            /// hex digits. No sign is allowed. Examples: 0x1F is true; 0x is false because its
            /// length of 2 sends it to the decimal check; 0b12 is false; 007 is true through the
            /// decimal check because its second char is not a prefix letter.
            /// </summary>
            private bool IsNumber(string value, int startIndex, int length)
            {
                if (length <= 0) return false;
                if (length > 2 && value[startIndex] == '0')
                {
                    switch (value[startIndex + 1])
                    {
                        case 'B':
                        case 'b':
                            for (int i = 2; i < length; i++)
                            {
                                switch (value[startIndex + i])
                                {
                                    case '0':
                                    case '1':
                                        continue;
                                    default:
                                        return false;
                                }
                            }
                            return true;
                        case 'X':
                        case 'x':
                            for (int i = 2; i < length; i++)
                            {
                                switch (value[startIndex + i])
                                {
                                    case '0':
                                    case '1':
                                    case '2':
                                    case '3':
                                    case '4':
                                    case '5':
                                    case '6':
                                    case '7':
                                    case '8':
                                    case '9':
                                    case 'A':
                                    case 'B':
                                    case 'C':
                                    case 'D':
                                    case 'E':
                                    case 'F':
                                    case 'a':
                                    case 'b':
                                    case 'c':
                                    case 'd':
                                    case 'e':
                                    case 'f':
                                        continue;
                                    default:
                                        return false;
                                }
                            }
                            return true;
                    }
                }
                for (int i = 0; i < length; i++)
                {
                    switch (value[startIndex + i])
                    {
                        case '0':
                        case '1':
                        case '2':
                        case '3':
                        case '4':
                        case '5':
                        case '6':
                        case '7':
                        case '8':
                        case '9':
                            continue;
                        default:
                            return false;
                    }
                }
                return true;
            }

            public bool IsNumber(string value)
            {
                return IsNumber(value, 0, value.Length);
            }

            /// <summary>
            /// Group order matters, because the index of each inner array becomes the KeyWordType
            /// value of its words. Register names appear both bare and with a number in
            /// parentheses, so both spellings are recognized.
            /// </summary>
            string[][] InitialKeyWords = new string[][]
            { 
                new string[] { "Nop", "GoTo", "Break", "JumpObject", "JumpTitle", "CallObject", "CallTitle", "Resume", "PlayPL", "PlayPLatPI", "PlayPLatMK", "TerminatePL", "LinkPI", "LinkMK", "BC", "EQ", "NE", "GE", "GT", "LE", "LT", "Move", "Swap", "Add", "Sub", "Mul", "Div", "Mod", "Rnd", "And", "Or", "Xor", "BitSet", "BitClear", "ShiftLeft", "ShiftRight", "SetStream", "SetNVTimer", "SetButtonPage", "EnableButton", "DisableButton", "SetSecondaryStream", "PopUpMenuOff", "StillOn", "StillOff", "SetOutputMode", "SetStreamSS" },
                new string[] { "If" },
                new string[] { "&", "==", "!=", "<", "<=", ">", ">=" },
                new string[] { "InteractiveGraphics", "InteractiveGraphics(0)", "PrimaryAudio", "PrimaryAudio(1)", "PGPiPPGTextST", "PGPiPPGTextST(2)", "Angle", "Angle(3)", "Title", "Title(4)", "Chapter", "Chapter(5)", "PlayList", "PlayList(6)", "PlayItem", "PlayItem(7)", "PresentationTime", "PresentationTime(8)", "Timer", "Timer(9)", "SelectedButton", "SelectedButton(10)", "MenuPage", "MenuPage(11)", "SelectedStyle", "SelectedStyle(12)", "Parental", "Parental(13)", "SecondaryAudioVideo", "SecondaryAudioVideo(14)", "AudioCapability", "AudioCapability(15)", "AudioLanguage", "AudioLanguage(16)", "PGTSLanguage", "PGTSLanguage(17)", "MenuLanguage", "MenuLanguage(18)", "Country", "Country(19)", "Region", "Region(20)", "VideoCapability", "VideoCapability(29)", "TextCapability", "TextCapability(30)", "PlayerProfileVersion", "PlayerProfileVersion(31)", "BackupTitle", "BackupTitle(36)", "BackupChapter", "BackupChapter(37)", "BackupPlayList", "BackupPlayList(38)", "BackupPlayItem", "BackupPlayItem(39)", "BackupPresentationTime", "BackupPresentationTime(40)", "BackupSelectedButton", "BackupSelectedButton(42)", "BackupMenuPage", "BackupMenuPage(43)", "BackupSelectedStyle", "BackupSelectedStyle(44)", "CharacteristicTextCapability(48)", "CharacteristicTextCapability(49)", "CharacteristicTextCapability(50)", "CharacteristicTextCapability(51)", "CharacteristicTextCapability(52)", "CharacteristicTextCapability(53)", "CharacteristicTextCapability(54)", "CharacteristicTextCapability(55)", "CharacteristicTextCapability(56)", "CharacteristicTextCapability(57)", "CharacteristicTextCapability(58)", "CharacteristicTextCapability(59)", "CharacteristicTextCapability(60)", "CharacteristicTextCapability(61)" },
                new string[] { "On" },
                new string[] { "Off" },
                new string[] { "ShowPG_textST:", "Audio:", "PG_textST:", "IG:", "Angle:", "Button:", "Page(Effect:On):", "Page(Effect:Off):", "ShowVideo:", "PlayAudio:", "ShowPiP_PG_textST:", "VideoSize:", "Video:", "PiP_PG_textST(Valid:On):", "PiP_PG_textST(Valid:Off):" },
            };

            /// <summary>
            /// Numbers are tested before the trie, so a numeric token returns Number and leaves
            /// originalValue null. A keyword returns its group index and listed spelling, and
            /// anything else returns -1.
            /// </summary>
            public int KeyWordType(string value, int startIndex, int length, out string originalValue)
            {
                originalValue = null;
                if (IsNumber(value, startIndex, length))
                {
                    return (int)CharTreeNode.KeyWordType.Number;
                }
                CharTreeNode node = CharTree.Test(value, startIndex, length);
                if (node == null)
                    return -1;
                originalValue = node.Value;
                return (int)node.Type;
            }

            public int KeyWordType(string value, out string originalValue)
            {
                return KeyWordType(value, 0, value.Length, out originalValue);
            }
        }

        /// <summary>
        /// Writes one line per error, in list order, and trims the trailing line break; Compile
        /// sorts the list first, so the listing follows source order.
        /// </summary>
        private static string ErrorsToString(List<CompileError> errors, string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (CompileError err in errors)
            {
                sb.AppendLine(err.ToString(value));
            }
            return sb.ToString().TrimEnd(new char[] { '\r', '\n', ' ' });
        }

        /// <summary>
        /// Pairs a message with the zero-based character offset in the source that it refers to.
        /// The ce strings are templates that the parsers fill with String.Format.
        /// </summary>
        public class CompileError : IComparable
        {
            public static readonly string ceRepeatingLabels = "Repeating labels \"{0}\". Previously, the label referred to in the position: Ln={1}, Col={2}.";
            public static readonly string ceLabelsAfterEnd = "Labels after the end of the program.";
            public static readonly string ceNumberAsLabel = "Number can't be a label: \"{0}\".";
            public static readonly string ceUnknownCommand = "Unknown command \"{0}\".";
            public static readonly string ceIncorrectCountOfArguments = "Incorrect count of arguments. Command \"{0}\" have {1} argument(s). But there use {2} argument(s).";
            public static readonly string ceWrongArgument = "Wrong value \"{0}\" of argument.";
            public static readonly string ceNotFoundLabel = "Not found label \"{0}\" in program code.";
            public static readonly string ceWrongComparationOperator = "Wrong comparation operator \"{0}\". Comparation operator can be one of the listening values: \"&\", \"==\", \"!=\", \"<\", \"<=\", \">\", \">=\".";
            public static readonly string ceCommandCanNotBeUsed = "Command \"{0}\" can't be used in {1}.";
            public static readonly string ceMustBeGPR = "Argument {0} of \"{1}\" must be only GPR.";
            public static readonly string ceMustBeImmediateValue = "Argument {0} of \"{1}\" must be only Immediate value.";
            public static readonly string ceRepeatingParameter = "Repeating parameter \"{0}\". Previously, the parameter referred to in the position: Ln={1}, Col={2}.";
            public static readonly string ceNotContainParameter = "Not contain mandatory parameter \"{0}\".";
            public static readonly string ceUnnecessaryParameter = "Unnecessary parameter \"{0}\".";
            public static readonly string ceOnlyOnOff = "Value of argument can be only \"On\" or \"Off\" (Case insentive).";
            public static readonly string ceMustNotBeSPR = "Value of argument \"{0}\" can't be SPR.";
            public static readonly string ceArgumentsMustBeOneType = "\"{0}\" and \"{1}\" values must be the same type (GPR or Immediate value). ";
            public static readonly string ceBigValue = "Value must be less then or equals {0}.";
            public static readonly string ceSmallValue = "Value must be greater then or equals {0}.";
            public static readonly string ceValueCanBeOnly = "Value can be only {0}.";
            public static readonly string ceButtonOrPageMustBe = "In commang \"SetButtonPage\" must be defined \"Button\" or/and \"Page\".";

            private string m_Message;
            private int m_Position;

            /// <summary>
            /// Orders errors by source offset so that List.Sort in Compile yields them in text
            /// order; comparing with anything other than a CompileError throws ArgumentException.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (obj is CompileError)
                {
                    return Position - ((CompileError)obj).Position;
                }
                else
                {
                    throw new ArgumentException("Object is not a \"CompileError\"");
                }
            }

            public string Message { get { return m_Message; } }
            public int Position { get { return m_Position; } }

            public CompileError(string Message, int Position)
            {
                m_Message = Message;
                m_Position = Position;
            }

            public CompileError(string Message, StringToken Token)
                : this(Message, Token.Position)
            { }

            /// <summary>
            /// Converts the stored offset to a line and column of value and prints them 1-based;
            /// e.g. offset 4 in the text ab, newline, cd gives Ln=2, Col=2.
            /// </summary>
            public string ToString(string value)
            {
                Point p = PosToLnCol(value, Position);
                return "Ln=" + (p.X + 1) + ", Col=" + (p.Y + 1) + ": " + Message;
            }
        }

        /// <summary>
        /// Selects which commands Compile rejects, since movie objects and interactive composition
        /// segments each forbid a different set.
        /// </summary>
        public enum CompilationType { MovieObject, ICS };

        public static uint[] Compile(string value, CompilationType compilationType, out List<CompileError> errors, out string debugText)
        {
            errors = new List<CompileError>();
            Dictionary<string, int> Labels;
            LineTokens[] tokens = SourceToTokensParser.Parse(value, errors, out Labels);
            HDMVCommand[] allcommands = CommandsParser.ParseCommands(tokens, Labels, errors);
            // allcommands has one entry per tokens entry, so tokens[i].Command is the source token
            // for allcommands[i]. A null entry has already failed or holds no command, so it is
            // skipped.
            for (int i = 0; i < allcommands.Length; i++)
            {
                if (allcommands[i] != null)
                {
                    // In a movie object the playlist-termination, link, button, pop-up and still
                    // commands are rejected. In the other context the three PlayPL variants are
                    // rejected. Each error points at the command token.
                    if (compilationType == CompilationType.MovieObject)
                    {
                        switch (allcommands[i].Command)
                        {
                            case "TerminatePL":
                            case "LinkPI":
                            case "LinkMK":
                            case "EnableButton":
                            case "DisableButton":
                            case "PopUpMenuOff":
                            case "StillOn":
                            case "StillOff":
                                errors.Add(new CompileError(String.Format(CompileError.ceCommandCanNotBeUsed, allcommands[i].Command, "Movie Object"), tokens[i].Command));
                                break;
                        }
                    }
                    else
                    {
                        switch (allcommands[i].Command)
                        {
                            case "PlayPL":
                            case "PlayPLatPI":
                            case "PlayPLatMK":
                                errors.Add(new CompileError(String.Format(CompileError.ceCommandCanNotBeUsed, allcommands[i].Command, "Interactive Composition Segments"), tokens[i].Command));
                                break;
                        }
                    }
                }
            }
            uint[] code = null;
            // Errors reach the list out of order, with context errors added last, so they are
            // sorted here into source order.
            errors.Sort();
            if (errors.Count > 0)
            {
                debugText = ErrorsToString(errors, value);
            }
            else
            {
                code = HDMVCommandsToCode(allcommands);
                debugText = HDMVDecompiler.Decompile(code);
            }
            return code;
        }

        /// <summary>
        /// Packs each entry into three consecutive words: command code, destination argument and
        /// source argument. A null entry leaves its three words zero. E.g. two commands give six
        /// words, with the second command at indexes 3 to 5.
        /// </summary>
        private static uint[] HDMVCommandsToCode(HDMVCommand[] commands)
        {
            uint[] code = new uint[commands.Length * 3];
            for (int i = 0; i < commands.Length; i++)
            {
                if (commands[i] != null)
                {
                    code[i * 3] = commands[i].CommandCode;
                    code[i * 3 + 1] = (uint)commands[i].DestinationArgument;
                    code[i * 3 + 2] = (uint)commands[i].SourceArgument;
                }
            }
            return code;
        }

        /// <summary>
        /// Counts the newlines before position: X is the 0-based line and Y the 0-based column.
        /// Only '\n' starts a new line, so a '\r' counts as a column, and position must not exceed
        /// value.Length. E.g. for position 4 in ab, newline, cd: 'a' and 'b' give Y=2, the newline
        /// gives X=1 and Y=0, and 'c' gives Y=1, so the result is (1,1).
        /// </summary>
        public static Point PosToLnCol(string value, int position)
        {
            Point p = new Point(0, 0);
            for (int i = 0; i < position; i++)
            {
                if (value[i] == '\n')
                {
                    p.X++;
                    p.Y = 0;
                }
                else
                {
                    p.Y++;
                }
            }
            return p;
        }

        /// <summary>
        /// Inverse of PosToLnCol for a 0-based ln and col: it skips ln newlines and then adds col.
        /// It returns -1 for empty text, when there are fewer than ln newlines, or when the result
        /// is not an index inside value. E.g. for ln 1, col 1 in ab, newline, cd: the first newline
        /// is at 2, so the line starts at 3 and the result is 4.
        /// </summary>
        public static int LnColToPos(string value, int ln, int col)
        {
            if (value == "") return -1;
            int lastind = 0;
            for (; ln > 0; ln--)
            {
                lastind = value.IndexOf('\n', lastind) + 1;
                // IndexOf returned -1, which made lastind 0, so there are not enough lines.
                if (lastind == 0) return -1;
            }
            lastind += col;
            if (lastind < value.Length) return lastind;
            return -1;
        }
    }
}
