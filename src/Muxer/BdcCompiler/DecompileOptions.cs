/*
 * Text choices of HDMVDecompiler.Decompile.
 */
namespace Muxer.BdcCompiler
{
    /// <summary>
    /// Text choices of HDMVDecompiler; the defaults give text that compiles back to the same codes.
    /// </summary>
    public class DecompileOptions
    {
        public bool MakeLabels { get; set; } = false;
        public bool SortLabels { get; set; } = true;
        public bool PlayerStatusRegisterAsString { get; set; } = false;
        public bool NumberInStringPlayerStatusRegister { get; set; } = true;
        public bool AddElseNumeralSystemAsComment { get; set; } = false;
        public bool HexValues { get; set; } = false;
        public bool HexUnknownCommand { get; set; } = true;
        public bool ComparationByIf { get; set; } = true;
    }
}
