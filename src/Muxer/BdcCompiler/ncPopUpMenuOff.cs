/*
 * Declares a command that adds nothing, inheriting all behaviour from HDMVCommand.
 */
namespace Muxer.BdcCompiler {
	class ncPopUpMenuOff : HDMVCommand {
	}
}
