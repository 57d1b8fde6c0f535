/*
 * Declares a command that overrides nothing, so HDMVCommand supplies its behaviour.
 */
namespace Muxer.BdcCompiler {
	class ncStillOff : HDMVCommand {
	}
}
