/*
 * Declares a command that overrides nothing, so HDMVCommand supplies its behaviour.
 */
using HDMVCompiler;

namespace Muxer.BdcCompiler {
	class ncStillOff : HDMVCommand {
	}
}
