/*
 * Declares a command that overrides nothing, so HDMVCommand supplies its behaviour.
 */
using static Muxer.BdcCompiler.HDMVCompiler;

namespace Muxer.BdcCompiler {
	class ncStillOff : HDMVCommand {
	}
}
