/*
 * Wraps either a fixed command code or a live HDMVCommand and exposes flag bits and an operand
 * count from whichever one it holds. When built from a command, every read goes back to that
 * command, so bits that a later Parse ORs into the code show up here.
 */
using System;
using Muxer.BdcCompiler;

namespace Muxer.BdcCompiler
{
    class CommandCodeInfo
    {

        private UInt32 m_CommandCode;

        public UInt32 CommandCode
        {
            get
            {
                // The linked command wins, so the value does not go stale when that command's code
                // changes after this object was made.
                if( m_HDMVCommand == null )
                    return m_CommandCode;
                else
                    return m_HDMVCommand.CommandCode;
            }
        }

        internal CommandCodeInfo( UInt32 CommandCode )
        {
            m_CommandCode = CommandCode;
        }

        HDMVCommand m_HDMVCommand = null;

        internal CommandCodeInfo( HDMVCommand HDMVCommand )
        {
            m_HDMVCommand = HDMVCommand;
        }

        /// <summary>
        /// Returns the flag which indicates the operand 1 is a register or not.
        /// </summary>
        internal bool IFlag1
        {
            get {
                return ((CommandCode & 0x00800000) != 0);
                    }
        }

        /// <summary>
        /// Returns the flag which indicates the operand 2 is a register or not.
        /// </summary>
	    internal bool IFlag2
	    {
		    get { 
                return ((CommandCode & 0x00400000) != 0); 
             }
	    }

        /// <summary>
        /// Return operand count for the command with specified code.
        /// </summary>
        internal byte OperandCount
        { get {
            // Delegates to HDMVCommandsAndCodes instead of reading the top bits directly as
            // CommandInfo.GetOperandCount does.
            return HDMVCommandsAndCodes.OperandsCount( CommandCode );
        }
        }
    }

}
