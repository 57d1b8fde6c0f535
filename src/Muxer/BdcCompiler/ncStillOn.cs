/*
 * Declares a command with no members of its own, relying wholly on HDMVCommand.
 */
namespace Muxer.BdcCompiler {
	class ncStillOn : HDMVCommand {
	}
}
