/*
 * Declares a command that adds nothing, inheriting all behaviour from HDMVCommand.
 */
using static Muxer.BdcCompiler.HDMVCompiler;

namespace Muxer.BdcCompiler {
	class ncPopUpMenuOff : HDMVCommand {
	}
}
