/*
 * Tests of the HDMV navigation-command compiler and decompiler: codes of the command table,
 * compile -> decompile -> compile round trip, error positions and decompile options.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Muxer.BdcCompiler;
using Xunit;

namespace IesEditor.Tests
{
    public class BdcCompilerTests
    {
        /// <summary>
        /// This drops the error list and returns the code, which is null when compilation fails.
        /// </summary>
        private static uint[] Compile(string source, HDMVCompiler.CompilationType type, out string debugText)
        {
            List<HDMVCompiler.CompileError> errors;
            return HDMVCompiler.Compile(source, type, out errors, out debugText);
        }

        [Fact]
        public void CompileDecompileRoundTrip()
        {
            // The label "Loop" is reached by "goto loop", so labels match without regard to case.
            // The "// comment" text must compile to nothing.
            string source =
                "Start: Move [1] 0\n" +
                "Loop:\n" +
                "  Add [1] {Title} // comment\n" +
                "If [1] < 10\n" +
                "goto loop\n" +
                "SetButtonPage Button:5000 Page(Effect:Off):[300]\n" +
                "SetStream ShowPG_textST:On Audio:2 PG_textST:1\n" +
                "SetStreamSS ShowPG_textST:Off IG:[3] Angle:[4]\n" +
                "GoTo Start";
            List<HDMVCompiler.CompileError> errors;
            string debugText;
            uint[] code = HDMVCompiler.Compile(source, HDMVCompiler.CompilationType.MovieObject, out errors, out debugText);

            Assert.Empty(errors);
            // There are three words per command: the code word, then two operands. "Add [1]
            // {Title}" shows a PSR operand as 0x80000004, that is bit 31 plus PSR 4. "goto loop"
            // becomes 0x20810000 with target 1, the index of Loop's command. In "If [1] < 10" the
            // immediate 10 sets bit 22 on LT. The button and page numbers 5000 and 300 appear as
            // 0x1388 and 0x12C in the low bits.
            Assert.Equal(new uint[] {
                0x50400001, 1, 0,
                0x50000003, 1, 0x80000004,
                0x48400700, 1, 10,
                0x20810000, 1, 0,
                0x51800003, 0x80001388, 0xC000012C,
                0x51800001, 0x8002C001, 0,
                0x5100000B, 0, 0x80038004,
                0x20810000, 0, 0 }, code);
            Assert.Equal(HDMVDecompiler.Decompile(code), debugText);
            Assert.Contains("SetStreamSS ShowPG_textST:Off IG:[3] Angle:[4]", debugText);

            string again;
            // Both the default text and the labelled text must compile back to the same words.
            Assert.Equal(code, Compile(debugText, HDMVCompiler.CompilationType.MovieObject, out again));
            string labelled = HDMVDecompiler.Decompile(code, new DecompileOptions { MakeLabels = true });
            Assert.Equal(code, Compile(labelled, HDMVCompiler.CompilationType.MovieObject, out again));
        }

        [Fact]
        public void LowerCaseKeywordsUnderTurkishCulture()
        {
            // The keyword table is built once per process, so it is rebuilt here under tr-TR, where
            // 'i' upper-cases to a char above 255.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // This reads the private static KeyWords field by name. If it were renamed, field
            // would be null and the test would throw.
            FieldInfo field = typeof(HDMVCompiler).GetField("KeyWords", BindingFlags.NonPublic | BindingFlags.Static);
            object keyWords = field.GetValue(null);
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
                // Passing true lets Activator use a non-public parameterless constructor, so the
                // table is rebuilt under tr-TR.
                field.SetValue(null, Activator.CreateInstance(field.FieldType, true));
                string debugText;
                // "if" must still be found even though Turkish upper-casing gives a dotted capital
                // I. The result is LT with immediate 10, then Nop as three zero words.
                Assert.Equal(new uint[] { 0x48400700, 1, 10, 0, 0, 0 }, Compile("if [1] < 10\nnop", HDMVCompiler.CompilationType.MovieObject, out debugText));
            }
            finally
            {
                // The culture and the original table are restored whether or not the assertion
                // fails, so later tests see the usual keywords.
                Thread.CurrentThread.CurrentCulture = culture;
                field.SetValue(null, keyWords);
            }
        }

        // Code words follow the HDMV layout: operand count, group, sub-group, immediate flags, option.
        [Theory]
        [InlineData("Nop", 0x00000000u)]
        [InlineData("Break", 0x00020000u)]
        [InlineData("JumpTitle 1", 0x21810000u)]
        [InlineData("Resume", 0x01040000u)]
        [InlineData("PlayPLatMK 1 [2]", 0x42820000u)]
        [InlineData("If [1] & 2", 0x48400100u)]
        [InlineData("ShiftRight [1] [2]", 0x5000000Fu)]
        [InlineData("SetNVTimer 5 60", 0x51C00002u)]
        [InlineData("SetSecondaryStream ShowVideo:On PlayAudio:Off ShowPiP_PG_textST:Off", 0x51000006u)]
        [InlineData("SetOutputMode 1", 0x3180000Au)]
        public void CommandCodes(string source, uint expected)
        {
            // Only the first word is checked. For example, "PlayPLatMK 1 [2]" adds bit 23 to
            // 0x42020000 for the immediate 1, while the register [2] adds no flag.
            string debugText;
            uint[] code = Compile(source, HDMVCompiler.CompilationType.MovieObject, out debugText);
            Assert.NotNull(code);
            Assert.Equal(expected, code[0]);
        }

        /// <summary>
        /// Errors give a one-based line and column: the command's column, or the argument's as with
        /// "Nowhere" at column 6. Several errors are joined by new lines, and a command not allowed
        /// for the compilation type is also an error.
        /// </summary>
        [Theory]
        [InlineData("Nop\n  Foo 1\n", HDMVCompiler.CompilationType.ICS,
            "Ln=2, Col=3: Unknown command \"Foo\".")]
        [InlineData("Move [1]", HDMVCompiler.CompilationType.ICS,
            "Ln=1, Col=1: Incorrect count of arguments. Command \"Move\" have 2 argument(s). But there use 1 argument(s).")]
        [InlineData("L: Nop\nGoTo Nowhere\nGoTo L 2", HDMVCompiler.CompilationType.ICS,
            "Ln=2, Col=6: Not found label \"Nowhere\" in program code.\r\n" +
            "Ln=3, Col=1: Incorrect count of arguments. Command \"GoTo\" have 1 argument(s). But there use 2 argument(s).")]
        [InlineData("Nop\nStillOn", HDMVCompiler.CompilationType.MovieObject,
            "Ln=2, Col=1: Command \"StillOn\" can't be used in Movie Object.")]
        [InlineData("PlayPL 1", HDMVCompiler.CompilationType.ICS,
            "Ln=1, Col=1: Command \"PlayPL\" can't be used in Interactive Composition Segments.")]
        public void CompileErrors(string source, HDMVCompiler.CompilationType type, string expected)
        {
            string debugText;
            Assert.Null(Compile(source, type, out debugText));
            // The expected "\r\n" is mapped to Environment.NewLine, so the comparison holds on
            // every platform.
            Assert.Equal(expected.Replace("\r\n", System.Environment.NewLine), debugText);
        }

        [Theory]
        [InlineData(false, false, false, true, true, true, "Move [1] 31\nIf {4} == [2]\nGoTo 0\n0x12345678")]
        [InlineData(true, false, false, true, true, true, "Label_0:\nMove [1] 31\nIf {4} == [2]\nGoTo Label_0\n0x12345678")]
        [InlineData(false, true, false, true, true, false, "Move [1] 0x1f/*31*/\nIf {4} == [2]\nGoTo 0x0\n305419896")]
        [InlineData(false, false, true, true, false, true, "Move [1] 31\nEQ {Title(4)} [2]\nGoTo 0\n0x12345678")]
        [InlineData(false, false, true, false, true, true, "Move [1] 31\nIf {Title} == [2]\nGoTo 0\n0x12345678")]
        public void DecompileOptionsShapeText(bool labels, bool hex, bool psrNames, bool psrNumber, bool byIf, bool hexUnknown, string expected)
        {
            // There are four commands: Move [1] 31, EQ {4} [2] with the PSR flag 0x80000004, GoTo
            // 0, and the unknown word 0x12345678, which is 305419896 in decimal. MakeLabels names
            // GoTo's target 0 "Label_0".
            uint[] code = { 0x50400001, 1, 31, 0x48000200, 0x80000004, 2, 0x20810000, 0, 0, 0x12345678, 0, 0 };
            DecompileOptions options = new DecompileOptions
            {
                MakeLabels = labels,
                HexValues = hex,
                AddElseNumeralSystemAsComment = hex,
                PlayerStatusRegisterAsString = psrNames,
                NumberInStringPlayerStatusRegister = psrNumber,
                ComparationByIf = byIf,
                HexUnknownCommand = hexUnknown
            };
            Assert.Equal(expected, HDMVDecompiler.Decompile(code, options));
        }
    }
}
