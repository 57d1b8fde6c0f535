/*
 * Declares a command that adds nothing, inheriting all behaviour from HDMVCommand.
 */
using HDMVCompiler;

namespace Muxer.BdcCompiler {
	class ncPopUpMenuOff : HDMVCommand {
	}
}
