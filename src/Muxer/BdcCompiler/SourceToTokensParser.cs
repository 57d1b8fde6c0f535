using System;
using System.Text;
using System.Collections.Generic;
using System.Drawing;

namespace Muxer.BdcCompiler
{
    internal static class SourceToTokensParser
    {
        /// <summary>
        /// Classifies one token and appends it to tokens. While canBeLabel holds, a token ending in
        /// ':' is a label and anything else becomes the command and clears canBeLabel; after that
        /// every token is an argument. The token's line and column are computed from its offset
        /// with PosToLnCol.
        /// </summary>
        private static void AddToken(string source, int startIndex, int length, int LineNumber, int LineStartPosition, List<LineTokens> tokensList, LineTokens tokens, ref bool canBeLabel, List<HDMVCompiler.CompileError> errors, Dictionary<string, int> labels)
        {
            Point pos = HDMVCompiler.PosToLnCol(source, startIndex);
            if (canBeLabel)
            {
                if (source[startIndex + length - 1] == ':')
                {
                    string str = source.Substring(startIndex, length - 1);
                    string upperstr = str.ToUpper();
                    // A numeric label is reported but still stored on the line; it is not entered
                    // in the dictionary.
                    if (HDMVCompiler.KeyWords.IsNumber(str))
                    {
                        errors.Add(new HDMVCompiler.CompileError(String.Format(HDMVCompiler.CompileError.ceNumberAsLabel, str), startIndex));
                    }
                    else
                    {
                        int ln;
                        // Names are compared upper-cased, so Start: and START: clash. The first
                        // one stays in the dictionary, and the error cites its 1-based line and
                        // column, found through the entry that the dictionary points at.
                        if (labels.TryGetValue(upperstr, out ln))
                        {
                            StringToken stringtoken = tokensList[ln].GetLabel(str);
                            if (stringtoken != null)
                            {
                                errors.Add(new HDMVCompiler.CompileError(String.Format(HDMVCompiler.CompileError.ceRepeatingLabels, str, stringtoken.Line + 1, stringtoken.Column + 1), startIndex));
                            }
                        }
                        else
                        {
                            // LineNumber equals the index of tokens in tokensList, so the label
                            // maps to the entry of the command it precedes.
                            labels.Add(upperstr, LineNumber);
                        }
                    }
                    tokens.Labels.Add(new StringToken(str, pos.X, pos.Y, startIndex));
                }
                else
                {
                    tokens.Command = new StringToken(source.Substring(startIndex, length), pos.X, pos.Y, startIndex);
                    canBeLabel = false;
                }
            }
            else
            {
                tokens.Arguments.Add(new StringToken(source.Substring(startIndex, length), pos.X, pos.Y, startIndex));
            }
        }


        /// <summary>
        /// Writes one text line per entry through LineTokens.ToString and trims trailing line
        /// breaks and spaces.
        /// </summary>
        internal static string TokensToString(LineTokens[] tokens)
        {
            StringBuilder str = new StringBuilder();
            foreach (LineTokens token in tokens)
            {
                str.AppendLine(token.ToString());
            }
            return str.ToString().TrimEnd(new char[] { '\r', '\n', ' ' });
        }

        /// <summary>
        /// lastIndex marks where the pending token starts and currIndex scans ahead. Each delimiter
        /// emits value[lastIndex..currIndex) when that range is non-empty, then moves lastIndex
        /// past the delimiter.
        /// </summary>
        internal static LineTokens[] Parse(string value, List<HDMVCompiler.CompileError> errors, out Dictionary<string, int> labels)
        {
            labels = new Dictionary<string, int>();
            List<LineTokens> tokensList = new List<LineTokens>();
            LineTokens tokens = new LineTokens();
            // The current entry is in the list from the start, so LineNumber 0 is its index.
            tokensList.Add(tokens);
            int lastIndex = 0;
            int currIndex = 0;
            int LineNumber = 0;
            int LineStartPosition = 0;
            bool canBeLabel = true;
            for (currIndex = 0; currIndex < value.Length; )
            {
                switch (value[currIndex])
                {
                    case '/':
                        if (currIndex < value.Length - 1)
                        {
                            switch (value[currIndex + 1])
                            {
                                case '*':
                                    if (currIndex != lastIndex)
                                    {
                                        AddToken(value, lastIndex, currIndex - lastIndex, LineNumber, LineStartPosition, tokensList, tokens, ref canBeLabel, errors, labels);
                                        lastIndex = currIndex;
                                        // The token before the comment cannot end in a colon here,
                                        // because a colon would already have split it. It is
                                        // therefore a command or argument, and no label may follow
                                        // it on this line.
                                        canBeLabel = false;
                                    }
                                    if (currIndex < value.Length - 3)
                                    {
                                        currIndex = value.IndexOf("*/", currIndex + 2);
                                        if (currIndex == -1)
                                        {
                                            currIndex = value.Length - 1;
                                        }
                                        else
                                        {
                                            currIndex++;
                                        }
                                    }
                                    else
                                    {
                                        currIndex = value.Length - 1;
                                    }
                                    currIndex++;
                                    lastIndex = currIndex;
                                    break;
                                case '/':
                                    if (currIndex != lastIndex)
                                    {
                                        AddToken(value, lastIndex, currIndex - lastIndex, LineNumber, LineStartPosition, tokensList, tokens, ref canBeLabel, errors, labels);
                                        lastIndex = currIndex;
                                        canBeLabel = false;
                                    }
                                    // The newline after // is not consumed. currIndex stops just
                                    // before it, the increment lands on it, and the next pass
                                    // handles it as a line end; without a newline the comment runs
                                    // to the end of the text.
                                    if (currIndex < value.Length - 2)
                                    {
                                        currIndex = value.IndexOf('\n', currIndex + 2);
                                        if (currIndex == -1)
                                        {
                                            currIndex = value.Length - 1;
                                        }
                                        else
                                        {
                                            currIndex--;
                                        }
                                    }
                                    else
                                    {
                                        currIndex = value.Length - 1;
                                    }
                                    currIndex++;
                                    lastIndex = currIndex;
                                    break;
                                default:
                                    currIndex++;
                                    break;
                            }
                        }
                        else
                        {
                            currIndex++;
                        }
                        break;
                    case ' ':
                    case '\n':
                        if (currIndex != lastIndex)
                        {
                            AddToken(value, lastIndex, currIndex - lastIndex, LineNumber, LineStartPosition, tokensList, tokens, ref canBeLabel, errors, labels);
                            canBeLabel = false;
                        }
                        // A newline closes the entry only once a command or argument has been
                        // seen. Lines holding only labels, comments or nothing leave the same
                        // entry open, so their labels attach to the next command and LineNumber
                        // keeps matching the entry's index.
                        if (value[currIndex] == '\n')
                        {
                            if (!canBeLabel)
                            {
                                if (tokens.IsEmpty)
                                {
                                    tokensList.Remove(tokens);
                                }
                                tokens = new LineTokens();
                                tokensList.Add(tokens);
                                LineNumber++;
                                LineStartPosition = currIndex + 1;
                            }
                            canBeLabel = true;
                        }
                        currIndex++;
                        lastIndex = currIndex;
                        break;
                    // A colon ends a label only while canBeLabel holds. Later on the line it stays
                    // inside the token, so an argument such as Audio:1 is kept whole.
                    case ':':
                        if (canBeLabel)
                        {
                            // The length includes the colon, which AddToken uses to recognize the
                            // label and then strips.
                            AddToken(value, lastIndex, currIndex - lastIndex + 1, LineNumber, LineStartPosition, tokensList, tokens, ref canBeLabel, errors, labels);
                            currIndex++;
                            lastIndex = currIndex;
                        }
                        else
                        {
                            currIndex++;
                        }
                        break;
                    default:
                        currIndex++;
                        break;
                }
            }
            // Emits the last token when the text does not end in a delimiter.
            if (currIndex != lastIndex)
            {
                AddToken(value, lastIndex, currIndex - lastIndex, LineNumber, LineStartPosition, tokensList, tokens, ref canBeLabel, errors, labels);
                canBeLabel = false;
            }
            // Text ending in a newline after a command leaves a fresh empty entry, which is
            // removed here.
            if (tokens.IsEmpty)
            {
                tokensList.Remove(tokens);
            }
            LineTokens[] tokensArray = tokensList.ToArray();
            // Labels still waiting for a command at the end of the text are reported at the first
            // of them, and the entry stays in the result.
            if (tokensArray.Length > 0 && tokensArray[tokensArray.Length - 1].Command == null && tokensArray[tokensArray.Length - 1].Labels.Count > 0)
            {
                StringToken st = tokensArray[tokensArray.Length - 1].Labels[0];
                errors.Add(new HDMVCompiler.CompileError(HDMVCompiler.CompileError.ceLabelsAfterEnd, st));
            }
            return tokensArray;
        }
    }
}
