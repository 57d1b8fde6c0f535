/*
 * Declares a command with no members of its own, relying wholly on HDMVCommand.
 */
using static Muxer.BdcCompiler.HDMVCompiler;

namespace Muxer.BdcCompiler {
	class ncStillOn : HDMVCommand {
	}
}
