using System;
using System.Collections.Generic;
using Muxer.BdcCompiler;

namespace Muxer.BdcCompiler
{
    class HDMVCommand
    {
        #region Private Declarations

        /// <summary>
        /// Raw 32-bit code; protected so that subclass Parse methods can set it and OR flag bits
        /// into it directly.
        /// </summary>
        protected UInt32 m_CommandCode;
        /// <summary>
        /// Created in New and tied to this command, so its flags and count always read the current
        /// m_CommandCode.
        /// </summary>
        private CommandCodeInfo m_CommandInfo;
        /// <summary>
        /// First operand: a register reference, with bit 31 set for a player status register, or an
        /// immediate value, told apart by bit 23 of the code.
        /// </summary>
        protected UInt32 m_DestinationArgument;
        /// <summary>
        /// Second operand, told apart the same way by bit 22 of the code.
        /// </summary>
        protected UInt32 m_SourceArgument;
        /// <summary>
        /// Starts as a fresh default instance so a command made without New still has options for
        /// ToString; New replaces it with the run's shared instance.
        /// </summary>
        private DecompileData m_decompileData = new DecompileData();
        #endregion

        #region Public Properties

        // Command code
        public UInt32 CommandCode
        {
            get
            {
                return m_CommandCode;
            }
            private set
            {
                m_CommandCode = value;
            }
        }

        // Command info
        public CommandCodeInfo CommandInfo
        {
            get
            {
                return m_CommandInfo;
            }
        }

        // Destination argument
        public UInt32 DestinationArgument
        {
            get
            {
                return m_DestinationArgument;
            }
            private set
            {
                m_DestinationArgument = value;
            }
        }

        // Source argument
        public UInt32 SourceArgument
        {
            get
            {
                return m_SourceArgument;
            }
            private set
            {
                m_SourceArgument = value;
            }
        }

        // Decompile options and labels
        public DecompileData decompileData
        {
            get
            {
                return m_decompileData;
            }
            // Replacing this changes the options and labels that every later ToString call of this
            // command reads.
            set
            {
                m_decompileData = value;
            }
        }
        #endregion

        #region Methods

        // Command creator
        internal static HDMVCommand New(UInt32 CommandCode, UInt32 DestinationArgument, UInt32 SourceArgument, DecompileData decompileData )
        {

            // The type comes from the code, so that subclass's overrides (GoTo labels, If form)
            // apply; Activator needs each such type to have a parameterless constructor.
            HDMVCommand Command = (HDMVCommand)
                        Activator.CreateInstance( HDMVCommandsAndCodes.GetHDMVNavigationCommandType( CommandCode ) );

            // Linked before CommandCode is set; the order does not matter because CommandCodeInfo
            // reads the code on each access.
            Command.m_CommandInfo = new CommandCodeInfo(Command);
            Command.CommandCode = CommandCode;
            Command.DestinationArgument = DestinationArgument;
            Command.SourceArgument = SourceArgument;
            Command.decompileData = decompileData;
            return Command;
        }

        // Command creator
        internal static HDMVCommand New(UInt32 CommandCode, UInt32 DestinationArgument, UInt32 SourceArgument)
        {
            return New(CommandCode, DestinationArgument, SourceArgument, new DecompileData() );
        }

        // Command creator
        internal static HDMVCommand New(UInt32 CommandCode, UInt32 DestinationArgument)
        {
            // Missing operands default to zero.
            return New( CommandCode, DestinationArgument, default(UInt32));
        }

        // Command creator
        internal static HDMVCommand New(UInt32 CommandCode)
        {
            return New(CommandCode, default(UInt32), default(UInt32));
        }

        // PSR -> string
        protected string PlayerStatusRegisterToString( UInt16 value ) 
        {

            // With string names off, every status register number prints as plain decimal.
            if (decompileData.Options.PlayerStatusRegisterAsString)
            {
                switch (value)
                {
                    // Each named case optionally appends its number in parentheses, so 4 prints as
                    // Title or Title(4).
                    case 0: return "InteractiveGraphics" + ( decompileData.Options.NumberInStringPlayerStatusRegister ? "(0)" : "" );
                    case 1: return "PrimaryAudio" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(1)" : "");
                    case 2: return "PGPiPPGTextST" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(2)" : "");
                    case 3: return "Angle" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(3)" : "");
                    case 4: return "Title" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(4)" : "");
                    case 5: return "Chapter" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(5)" : "");
                    case 6: return "PlayList" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(6)" : "");
                    case 7: return "PlayItem" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(7)" : "");
                    case 8: return "PresentationTime" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(8)" : "");
                    case 9: return "Timer" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(9)" : "");
                    case 10: return "SelectedButton" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(10)" : "");
                    case 11: return "MenuPage" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(11)" : "");
                    case 12: return "SelectedStyle" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(12)" : "");
                    case 13: return "Parental" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(13)" : "");
                    case 14: return "SecondaryAudioVideo" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(14)" : "");
                    case 15: return "AudioCapability" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(15)" : "");
                    case 16: return "AudioLanguage" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(16)" : "");
                    case 17: return "PGTSLanguage" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(17)" : "");
                    case 18: return "MenuLanguage" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(18)" : "");
                    case 19: return "Country" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(19)" : "");
                    case 20: return "Region" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(20)" : "");
                    case 21: return "OutputModePreference" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(21)" : "");
                    case 22: return "StereoscopicStatus" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(22)" : "");
                    case 23: return "DisplayCapability" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(23)" : "");
                    case 24: return "3DCapability" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(24)" : "");
                    case 29: return "VideoCapability" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(29)" : "");
                    case 30: return "TextCapability" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(30)" : "");
                    case 31: return "PlayerProfileVersion" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(31)" : "");
                    case 36: return "BackupTitle" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(36)" : "");
                    case 37: return "BackupChapter" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(37)" : "");
                    case 38: return "BackupPlayList" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(38)" : "");
                    case 39: return "BackupPlayItem" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(39)" : "");
                    case 40: return "BackupPresentationTime" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(40)" : "");
                    case 42: return "BackupSelectedButton" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(42)" : "");
                    case 43: return "BackupMenuPage" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(43)" : "");
                    case 44: return "BackupSelectedStyle" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(44)" : "");
                    case 45: return "BackupStereoscopicStatus" + (decompileData.Options.NumberInStringPlayerStatusRegister ? "(45)" : "");
                    // Indexes 48 to 61 share one name, so the number is always kept to tell them
                    // apart.
                    case 48: return "CharacteristicTextCapability(48)";
                    case 49: return "CharacteristicTextCapability(49)";
                    case 50: return "CharacteristicTextCapability(50)";
                    case 51: return "CharacteristicTextCapability(51)";
                    case 52: return "CharacteristicTextCapability(52)";
                    case 53: return "CharacteristicTextCapability(53)";
                    case 54: return "CharacteristicTextCapability(54)";
                    case 55: return "CharacteristicTextCapability(55)";
                    case 56: return "CharacteristicTextCapability(56)";
                    case 57: return "CharacteristicTextCapability(57)";
                    case 58: return "CharacteristicTextCapability(58)";
                    case 59: return "CharacteristicTextCapability(59)";
                    case 60: return "CharacteristicTextCapability(60)";
                    case 61: return "CharacteristicTextCapability(61)";
                    // Indexes with no name here, such as 25 to 28, 41 or anything above 61, print
                    // as plain numbers.
                    default: return value.ToString();
                }
            }
            else
            {
                return value.ToString();
            }
        }


      

        // GPR/SPR -> string
        protected string RegisterToString(UInt32 value)
        {
            // Bit 31 marks a player status register: 0x80000004 prints as {Title}, or {4} with
            // names off, and 0x00000010 prints as [16].
            bool PSR = ((value & 0x80000000) != 0);

            string OpenRegDeclaration = PSR ? "{" : "[";
            string CloseRegDeclaration = PSR ? "}" : "]";
            
            // Player status registers keep only the low 8 bits and general ones the low 12 (0 to
            // 4095); higher bits are dropped from the text.
            if (PSR)
                return OpenRegDeclaration + PlayerStatusRegisterToString((UInt16)(value & 0xFF)) + CloseRegDeclaration;
            else
                return OpenRegDeclaration + (value & 0xFFF).ToString() + CloseRegDeclaration;
        }

        // Operand -> string
        protected string ArgumentToString(UInt32 value, bool IFlag)
        {
            string ret;
            // A set flag bit prints the operand as an immediate number; a clear bit prints it as a
            // register.
            if (IFlag)
            {
                string num = value.ToString();
                string hex = "0x" + value.ToString("x");
                // Single-digit values read the same in both bases, so the other-base comment is
                // added only from two decimal digits up.
                bool AddComment = decompileData.Options.AddElseNumeralSystemAsComment && ( num.Length > 1 );
                ret = decompileData.Options.HexValues ? hex + ( AddComment ? "/*" + num + "*/" : "" ) : num + ( AddComment ? "/*" + hex + "*/" : "" );
            }
            else
                ret = RegisterToString(value);
            return ret;
        }

        // Command code -> string
        protected string CommandFromCode(UInt32 value)
        {
            // An empty result means the table has no mnemonic for this code.
            string command = HDMVCommandsAndCodes.GetHDMVNavigationCommand(value);
            // An unknown code 42 prints as 0x0000002a with HexUnknownCommand and as 42 without.
            if (command == "")
                if( decompileData.Options.HexUnknownCommand )
                    command = "0x" + value.ToString("x8"); 
                else
                    command = value.ToString();

            return command;
        }

        // Common conversion
        public override string ToString()
        {
            string command =  CommandFromCode(CommandCode);
            // Operands beyond the command's count are not printed, so a one-operand command shows
            // only its destination.
            if (CommandInfo.OperandCount >= 1)
            {
                command += " " + ArgumentToString(DestinationArgument, CommandInfo.IFlag1);
                if (CommandInfo.OperandCount >= 2)
                    command += " " + ArgumentToString(SourceArgument, CommandInfo.IFlag2);
            }
            return command;
        }

        #endregion

    //
    // TTTTTTTTTTTTTTT  HHHHHHHHH     HHHHHHHHH  IIIIIIIIII      SSSSSSSSSSSSSSS 
    // T:::::::::::::::T H:::::::H     H:::::::H  I::::::::I    SS:::::::::::::::S           >>>>              
    // T:::::::::::::::T H:::::::H     H:::::::H  I::::::::I   S:::::SSSSSS::::::S          >:::>            
    // T:::::TT:::::::TT H:::::::H     H:::::::H  II::::::II   S:::::S     SSSSSSS          >:::>            
    // TTTTTT  T:::::T   H::::::H     H::::::H    I::::I     S:::::S                      >:::>            
    //         T:::::T   H:::::H     H:::::H     I::::I     S:::::S                      >:::>            
    //         T:::::T   H::::::HHHHH::::::H     I::::I      S::::SSSS                    >:::>            
    //         T:::::T   H:::::::::::::::::H     I::::I       SS::::::SSSSS                >:::>            
    //         T:::::T   H:::::::::::::::::H     I::::I         SSS::::::::SS            >:::>             
    //         T:::::T   H::::::HHHHH::::::H     I::::I            SSSSSS::::S            >:::>            
    //         T:::::T   H:::::H     H:::::H     I::::I                 S:::::S          <:::<             
    //         T:::::T   H:::::H     H:::::H     I::::I                 S:::::S            >>>>>>>>>>>>>>> 
    //         T:::::T   H::::::H     H::::::H    I::::I     SSSSSSS     S:::::S           >>>>>>>>>>>>>>>
    //         T:::::T   H:::::::H     H:::::::H II::::::II   S::::::SSSSSS:::::S           >:::>          
    //         T:::::T   H:::::::H     H:::::::H I::::::::I   S:::::::::::::::SS            >:::>          
    //         T:::::T   H:::::::H     H:::::::H I::::::::I    SSSSSSSSSSSSSSS               >:::>            
    //         TTTTTTT   HHHHHHHHH     HHHHHHHHH IIIIIIIIII                               >:::>            
    // >:::::>                             (over)ridable                                    >:::>            
    //   >::::>                           ---------------                                   >:::>            
    // >:::::>                              ((          ))                               >:::>            
    //   >::::>                               \\      //             
    //     >:::::>                             \\    //              
    // >:::::>                                  \\  //                 
    //   >::::>                                  \\//                  
    //     >:::::>                               ||
    // >:::::>                                   ||
    //   >::::>                                 //\\                
    //     >:::::>                             //  \\
    // >:::::>                                //    \\  
    //   >::::>                              //      \\           
    //     >:::::>                          ((        ))
    //       >::::>                        ---------------        
    //         >:::::>                          (         )       

        #region Text ASM & MOM Indepent
        
        #region Static Helpers
        // GetCommandStringFromCommandType
        public string Command
        {
            get
            {
                // Derives the mnemonic from the class name: Muxer.BdcCompiler.ncGoTo yields GoTo
                // and ncEQ yields EQ; a type name with no .nc in it, such as HDMVCommand itself,
                // yields null.
                string classname = this.GetType().FullName;
                int dotposition = classname.LastIndexOf( ".nc" );
                if( dotposition == -1 ) return null;
                classname = classname.Substring( dotposition + 3 );
                return classname;
            }
        }

        public uint DefaultCode
        {
            get
            {
                // Looks up the code for that mnemonic; Parse starts from this value before adding
                // flag bits.
                return HDMVCommandsAndCodes.GetHDMVNavigationCode(this.Command);
            }
        }


        // Test "value" string to sintax of GPR

        internal static bool IsGPR(string value)
        {
            // Accepts [n] or any text starting with G or g; the SPR forms start with different
            // characters.
            return (value.StartsWith("[") && value.EndsWith("]")) || value.ToUpper().StartsWith("G");
        }

        // Test "value" string  to sintax of SPR
        internal static bool IsSPR(string value)
        {
            // Accepts {name} or {n}, or any text starting with S or s.
            return (value.StartsWith("{") && value.EndsWith("}") || value.ToUpper().StartsWith("S"));
        }

        // GPR string -> Int
        internal static short GPRValue(string value)
        {
            // G12 yields 12 and [0x10] yields 16; text that is not a GPR, or whose number is
            // outside 0 to 4095, such as [5000], yields -1.
            if (!IsGPR(value)) return -1;
            // The G form drops one leading character; the bracket form drops both brackets.
            if (value.ToUpper().StartsWith("G"))
                value = value.Substring(1, value.Length - 1);
            else
                value = value.Substring(1, value.Length - 2);
            long ret = StrToUint(value);
            // 4095 is also the largest index that RegisterToString keeps with its 12-bit mask.
            if ((ret < 0) || (ret > 4095)) return -1;
            return (short)ret;
        }

        // PSR string -> Int
        protected static short StringToPlayerStatusRegister(string value)
        {
            string Keyword;

            if (HDMVCompiler.KeyWords.KeyWordType(value, out Keyword) == (int)HDMVCompiler.KeyWordsTree.CharTreeNode.KeyWordType.SystemRegister)
            {
                // Accepts the bare name or the name with its number in parentheses, both giving
                // the same index; CharacteristicTextCapability is accepted only with its number.
                switch( Keyword )
                {
                    case "InteractiveGraphics":
                    case "InteractiveGraphics(0)": return 0;

                    case "PrimaryAudio":
                    case "PrimaryAudio(1)": return 1;
                    
                    case "PGPiPPGTextST":
                    case "PGPiPPGTextST(2)": return 2;

                    case "Angle":
                    case "Angle(3)": return 3;

                    case "Title":
                    case "Title(4)": return 4;

                    case "Chapter":
                    case "Chapter(5)": return 5;

                    case "PlayList":
                    case "PlayList(6)": return 6;

                    case "PlayItem":
                    case "PlayItem(7)": return 7;

                    case "PresentationTime":
                    case "PresentationTime(8)": return 8;

                    case "Timer":
                    case "Timer(9)": return 9;

                    case "SelectedButton":
                    case "SelectedButton(10)": return 10;

                    case "MenuPage":
                    case "MenuPage(11)": return 11;

                    case "SelectedStyle":
                    case "SelectedStyle(12)": return 12;

                    case "Parental":
                    case "Parental(13)": return 13;

                    case "SecondaryAudioVideo":
                    case "SecondaryAudioVideo(14)": return 14;

                    case "AudioCapability":
                    case "AudioCapability(15)": return 15;

                    case "AudioLanguage":
                    case "AudioLanguage(16)": return 16;

                    case "PGTSLanguage":
                    case "PGTSLanguage(17)": return 17;

                    case "MenuLanguage":
                    case "MenuLanguage(18)": return 18;

                    case "Country":
                    case "Country(19)": return 19;

                    case "Region":
                    case "Region(20)": return 20;

                    case "VideoCapability":
                    case "VideoCapability(29)": return 29;

                    case "TextCapability":
                    case "TextCapability(30)": return 30;

                    case "PlayerProfileVersion":
                    case "PlayerProfileVersion(31)": return 31;

                    case "BackupTitle":
                    case "BackupTitle(36)": return 36;

                    case "BackupChapter":
                    case "BackupChapter(37)": return 37;

                    case "BackupPlayList":
                    case "BackupPlayList(38)": return 38;

                    case "BackupPlayItem":
                    case "BackupPlayItem(39)": return 39;

                    case "BackupPresentationTime":
                    case "BackupPresentationTime(40)": return 40;

                    case "BackupSelectedButton":
                    case "BackupSelectedButton(42)": return 42;

                    case "BackupMenuPage":
                    case "BackupMenuPage(43)": return 43;

                    case "BackupSelectedStyle":
                    case "BackupSelectedStyle(44)": return 44;

                    case "CharacteristicTextCapability(48)": return 48;
                    case "CharacteristicTextCapability(49)": return 49;
                    case "CharacteristicTextCapability(50)": return 50;
                    case "CharacteristicTextCapability(51)": return 51;
                    case "CharacteristicTextCapability(52)": return 52;
                    case "CharacteristicTextCapability(53)": return 53;
                    case "CharacteristicTextCapability(54)": return 54;
                    case "CharacteristicTextCapability(55)": return 55;
                    case "CharacteristicTextCapability(56)": return 56;
                    case "CharacteristicTextCapability(57)": return 57;
                    case "CharacteristicTextCapability(58)": return 58; 
                    case "CharacteristicTextCapability(59)": return 59;
                    case "CharacteristicTextCapability(60)": return 60;
                    case "CharacteristicTextCapability(61)": return 61;
                    // A keyword of this type that is not listed here yields -1.
                    default: return -1;
                }
            }
            else
            {
                // Text that is not a keyword is read as a number; only 0 to 127 is accepted, and
                // anything else, including unparsable text, yields -1.
                long ret = StrToUint(value);
                if ((ret < 0) || (ret > 127)) return -1;
                return (short)ret;
            }
        }

        // SPR string -> Int
        protected static short SPRValue(string value)
        {
            // S5 yields 5; {Title} yields 4 when KeyWordType reports Title as a status register
            // keyword; anything else that fails its conversion yields -1.
            if (!IsSPR(value)) return -1;
            if (value.ToUpper().StartsWith("S"))
            {
                // The S form uses the same 0 to 127 range as a number inside braces.
                long ret = StrToUint(value.Substring(1, value.Length - 1));
                if ((ret < 0) || (ret > 127)) return -1;
                return (short)ret;
            }
            else
                return StringToPlayerStatusRegister(value.Substring(1, value.Length - 2));
        }

        protected static bool IsNumber(string value)
        {
            // Number syntax comes from the compiler's keyword table, not from StrToUint;
            // IsCorrectArgument adds the range check.
            return HDMVCompiler.KeyWords.IsNumber(value);
        }

        protected static bool IsRegister(string value)
        {
            // Only the syntax is tested here; index ranges are checked by GPRValue and SPRValue.
            return IsGPR(value) || IsSPR(value);
        }

        protected static bool IsNumberOrRegister(string value)
        {
            return IsNumber(value) || IsRegister(value);
        }

        // Is correct string of Operand
        internal static bool IsCorrectArgument(string value)
        {
            // Each test pairs syntax with a full conversion, since syntax alone passes values such
            // as [5000] or S200 that then convert to -1.
            if (IsNumber(value) && (StrToUint(value) != -1)) return true;
            if (IsGPR(value) && (GPRValue(value) != -1)) return true;
            if (IsSPR(value) && (SPRValue(value) != -1)) return true;
            return false;
        }

        /// <summary>
        /// Convert binary string to unsigned integer.
        /// </summary>
        /// <param name="value">String with binary value.</param>
        /// <returns>Return -1 if string is not binary value.</returns>
        private static long BinaryToUint(string value)
        {
            // More than 32 digits cannot fit an unsigned 32-bit value.
            if (value.Length > 32) return -1;
            long ret = 0;
            for (int i = 0; i < value.Length; i++)
            {
                // Shift, then set: 101 goes 1, 10, 101 and yields 5; any character other than 0 or
                // 1 yields -1.
                ret <<= 1;
                switch (value[i])
                {
                    case '0': break;
                    case '1': ret |= 1; break;
                    default: return -1;
                }
            }
            if ((ret < 0) || (ret > 4294967295)) return -1;
            return ret;
        }

        // String -> UInt
        internal static long StrToUint(string value)
        {
            // Prefixes are matched ignoring case, so 0B101 yields 5 and 0X1F yields 31.
            if (value.StartsWith("0b", true, null)) return BinaryToUint(value.Substring(2));
            long ret;
            if (value.StartsWith("0x", true, null))
            {
                // Hex digits follow the prefix with no sign; a 16-digit value with its top bit set
                // parses as negative and is then rejected by the range test.
                if (!Int64.TryParse(value.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier, null, out ret)) return -1;
                // Results are kept to 0 to 4294967295, the unsigned 32-bit range; the return type
                // is long so that -1 can signal failure.
                if ((ret < 0) || (ret > 4294967295)) return -1;
                return ret;
            }
            // Plain decimal; -5 parses but fails the range test.
            if (!Int64.TryParse(value, out ret)) return -1;
            if ((ret < 0) || (ret > 4294967295)) return -1;
            return ret;
        }

        // GPR/SPR string -> UInt
        internal static long StrToRegister(string value)
        {
            // -1 stays the result for text that is neither register form or whose index is
            // invalid.
            long ret = -1;
            if (IsGPR(value)) ret = GPRValue(value);
            if (IsSPR(value))
            {
                ret = SPRValue(value);
                // Sets bit 31, which RegisterToString reads back as a player status register: S4
                // becomes 0x80000004.
                if (ret != -1) ret |= 0x80000000;
            }
            return ret;
        }
        #endregion Static Helpers
        #endregion Text ASM & MOM Indepent

        //
        // PPPPPPPPPPPPPPPPP        AAA               RRRRRRRRRRRRRRRRR       SSSSSSSSSSSSSSS EEEEEEEEEEEEEEEEEEEEEE
        // P::::::::::::::::P      A:::A              R::::::::::::::::R    SS:::::::::::::::SE::::::::::::::::::::E        >>>>
        // P::::::PPPPPP:::::P    A:::::A             R::::::RRRRRR:::::R  S:::::SSSSSS::::::SE::::::::::::::::::::E       > :::>              
        // PP:::::P     P:::::P  A:::::::A            RR:::::R     R:::::R S:::::S     SSSSSSSEE::::::EEEEEEEEE::::E       >:::>              
        //   P::::P     P:::::P A:::::::::A             R::::R     R:::::R S:::::S              E:::::E       EEEEEE        >:::>              
        //   P::::P     P:::::PA:::::A:::::A            R::::R     R:::::R S:::::S              E:::::E                     >:::>              
        //   P::::PPPPPP:::::PA:::::A A:::::A           R::::RRRRRR:::::R   S::::SSSS           E::::::EEEEEEEEEE          >:::>              
        //   P:::::::::::::PPA:::::A   A:::::A          R:::::::::::::RR     SS::::::SSSSS      E:::::::::::::::E          >:::>               
        //   P::::PPPPPPPPP A:::::A     A:::::A         R::::RRRRRR:::::R      SSS::::::::SS    E:::::::::::::::E          >:::>               
        //   P::::P        A:::::AAAAAAAAA:::::A        R::::R     R:::::R        SSSSSS::::S   E::::::EEEEEEEEEE          >:::>              
        //   P::::P       A:::::::::::::::::::::A       R::::R     R:::::R             S:::::S  E:::::E                    <:::<                     
        //   P::::P      A:::::AAAAAAAAAAAAA:::::A      R::::R     R:::::R             S:::::S  E:::::E       EEEEEE          >>>>>>>>>>>>>>>
        // PP::::::PP   A:::::A             A:::::A   RR:::::R     R:::::R SSSSSSS     S:::::SEE::::::EEEEEEEE:::::E           >>>>>>>>>>>>>>>
        // P::::::::P  A:::::A               A:::::A  R::::::R     R:::::R S::::::SSSSSS:::::SE::::::::::::::::::::E            >:::>              
        // P::::::::P A:::::A                 A:::::A R::::::R     R:::::R S:::::::::::::::SS E::::::::::::::::::::E             >:::>              
        // PPPPPPPPPPAAAAAAA                   AAAAAAARRRRRRRR     RRRRRRR  SSSSSSSSSSSSSSS   EEEEEEEEEEEEEEEEEEEEEE              >:::>              
        // >:::::>                             (over)ridable                                                                    >:::>              
        //   >::::>                           ---------------                                                                   >:::>              
        // >:::::>                              ((          ))                                                               >:::>              
        //   >::::>                               \\      //             
        //     >:::::>                             \\    //              
        // >:::::>                                  \\  //                 
        //   >::::>                                  \\//                  
        //     >:::::>                               ||
        // >:::::>                                   ||
        //   >::::>                                 //\\                
        //     >:::::>                             //  \\
        // >:::::>                                //    \\  
        //   >::::>                              //      \\           
        //     >:::::>                           ((        ))
        //       >::::>                          ---------------        
        //         >:::::>                          (         )       

        #region Text ASM
        virtual public bool Parse(StringToken Command, List<StringToken> Arguments,  
            List<HDMVCompiler.CompileError> errors, Dictionary<string, int> labels )
        {
            // Init command code
            m_CommandCode = DefaultCode;

            // The code is reset to DefaultCode first, so no flag bits carry over from an earlier
            // parse; the expected count comes from that default code.
            int OperandCount = HDMVCommandsAndCodes.OperandsCount( DefaultCode );

            // Test on count of arguments
            if (Arguments.Count != OperandCount)
            {
                // A count mismatch adds one error tied to the command token and stops before any
                // operand is read.
                errors.Add(new HDMVCompiler.CompileError(
                     String.Format(
                         HDMVCompiler.CompileError.ceIncorrectCountOfArguments,
                         Command.Text,
                         OperandCount.ToString(),
                         Arguments.Count.ToString()), Command ) );
                return false;
            }

            // Fist parameter
            if (OperandCount > 0)
            {
                // Validate first operator string
                if (!IsCorrectArgument(Arguments[0].Text))
                {
                    // Parsing stops at the first bad operand, so each call reports at most one
                    // operand error.
                    errors.Add(new HDMVCompiler.CompileError(
                        String.Format(HDMVCompiler.CompileError.ceWrongArgument, Arguments[0].Text), Arguments[0]));
                    return false; // Error: Wrong First Argument
                }
                // Set Destination Argument
                if( IsRegister( Arguments[0].Text ) )
                    m_DestinationArgument = (UInt32)StrToRegister(Arguments[0].Text);
                else
                {
                    // An immediate sets bit 23, the bit that IFlag1 and ArgumentToString read; a
                    // register leaves it clear. For operands 5 and [3], the destination is 5 with
                    // bit 23 set and the source is 3 with bit 22 clear.
                    m_DestinationArgument = (UInt32)StrToUint(Arguments[0].Text);
                    m_CommandCode |= 0x00800000;
                }

                // Second parameter
                if (OperandCount > 1)
                {
                    if (!IsCorrectArgument(Arguments[1].Text))
                    {
                        errors.Add(new HDMVCompiler.CompileError(
                            String.Format(HDMVCompiler.CompileError.ceWrongArgument, Arguments[1].Text), Arguments[1]));
                        return false; // Error: Wrong Second Argument
                    }
                    // Set source argument
                    if (IsRegister(Arguments[1].Text))
                        m_SourceArgument = (UInt32)StrToRegister(Arguments[1].Text);
                    else
                    {
                        // The second operand follows the same rule using bit 22.
                        m_SourceArgument = (UInt32)StrToUint(Arguments[1].Text);
                        m_CommandCode |= 0x00400000;
                    }
                }
            }
            return true;
        }
        #endregion Text ASM
    }

    // NOP;
    class ncNop : HDMVCommand
    {

    }

    // GoTo "Command";
    class ncGoTo : HDMVCommand
    {

        public override string ToString()
        {
            // The label name replaces the number only when labels are on, the destination is
            // immediate and NCLabels has a name for it; every other case prints through the base
            // form.
            if (decompileData.Options.MakeLabels)
            {
                if (CommandInfo.IFlag1)
                {
                    string Label;
                    if (decompileData.Labels.TryGetLabel(DestinationArgument, out Label))
                    {
                        string s = CommandFromCode(CommandCode);
                        s += " " + Label;
                        return s;
                    }
                    else
                        return base.ToString();
                }
                else
                    return base.ToString();
            }
            else
                return base.ToString();
        }

        #region Text ASM
        public override bool Parse(StringToken Command, List<StringToken> Arguments, 
            List<HDMVCompiler.CompileError> errors, Dictionary<string, int> labels)
        {
            // Init command code
            m_CommandCode = DefaultCode;

            // Test on count of arguments
            if (Arguments.Count != 1)
            {
                // GoTo requires exactly one operand, checked here instead of through the code
                // table.
                errors.Add(new HDMVCompiler.CompileError(
                     String.Format(
                         HDMVCompiler.CompileError.ceIncorrectCountOfArguments,
                         Command.Text,
                         1,
                         Arguments.Count), Command));
                return false;
            }

            // Parameter
            // Validate first operator string
            if (IsCorrectArgument(Arguments[0].Text))
            {
                // Set Destination Argument
                if (IsRegister(Arguments[0].Text))
                    m_DestinationArgument = (UInt32)StrToRegister(Arguments[0].Text);
                else
                {
                    m_DestinationArgument = (UInt32)StrToUint(Arguments[0].Text);
                    m_CommandCode |= 0x00800000;
                }
            }
            else
            {
                // Find label
                int line;
                // Text that is not a valid number or register is tried as a label; the token is
                // upper-cased first, so it only matches keys stored in upper case, and the line
                // found is stored as an immediate with bit 23 set.
                if (labels.TryGetValue(Arguments[0].Text.ToUpper(), out line))
                {
                    m_DestinationArgument = (UInt32)line;
                    m_CommandCode |= 0x00800000;
                }
                else
                {
                    // An unknown label adds an error and returns false.
                    errors.Add(new HDMVCompiler.CompileError(
                        String.Format(HDMVCompiler.CompileError.ceNotFoundLabel, Arguments[0].Text), Arguments[0]));
                    return false; // Error: Not found label
                }
            }
            return true;
        }
        #endregion Text ASM
    }

    // Break;
    class ncBreak : HDMVCommand
    {

    }

    // JumpObject "Parameter";
    class ncJumpObject : HDMVCommand
    {

    }

    // JumpTitle "Parameter";
    class ncJumpTitle : HDMVCommand
    {

    }

    // CallObject "Parameter";
    class ncCallObject : HDMVCommand
    {

    }

    // CallTitle "Parameter";
    class ncCallTitle : HDMVCommand
    {

    }

    // Resume;
    class ncResume : HDMVCommand
    {

    }

    // PlayPL "Parameter";
    class ncPlayPL : HDMVCommand
    {

    }

    // PlayPLatPI "Parameter";
    class ncPlayPLatPI : HDMVCommand
    {

    }

    // PlayPLatMK "Parameter";
    class ncPlayPLatMK : HDMVCommand
    {

    }

    // TerminatePL "Parameter";
    class ncTerminatePL : HDMVCommand
    {

    }

    // LinkPI "Parameter";
    class ncLinkPI : HDMVCommand
    {

    }

    // LinkMK "Parameter";
    class ncLinkMK : HDMVCommand
    {

    }

    // Compare "Destination" "Source"
    class ncCompare : HDMVCommand
    {
        /// <summary>
        /// Symbol used by the If form; each comparison subclass overrides it.
        /// </summary>
        protected virtual string GetCompareSymbol()
        {
            return "?";
        }

        // Compare "Destination" "Source"
        public override string ToString()
        {
            // With ComparationByIf on, an ncEQ with register 1 and immediate 5 prints as If [1] ==
            // 5 instead of mnemonic plus operands, the same three-token layout ParseIf reads back.
            if( decompileData.Options.ComparationByIf )
                return "If " +
                    ArgumentToString(DestinationArgument, CommandInfo.IFlag1) + " " +
                    GetCompareSymbol() + " " +
                    ArgumentToString(SourceArgument, CommandInfo.IFlag2);
            else
                return base.ToString();
        }

        #region Text ASM
        /// <summary>
        /// Parses left, operator, right; returns the built compare command, or null after adding
        /// errors to the list.
        /// </summary>
        internal static HDMVCommand ParseIf(StringToken Command, List<StringToken> Arguments, 
            List<HDMVCompiler.CompileError> errors, Dictionary<string, int> labels)
        {
            // Test on count of arguments
            if (Arguments.Count != 3)
            {
                errors.Add(new HDMVCompiler.CompileError(
                     String.Format(
                         HDMVCompiler.CompileError.ceIncorrectCountOfArguments,
                         Command.Text,
                         3,
                         Arguments.Count), Command));
                return null; // Error: Incorrect count of argumets
            }

            // Errors are collected through ret, so all three tokens are checked and reported
            // before returning null.
            bool ret = true;

            string Keyword;
            
            if (HDMVCompiler.KeyWords.KeyWordType(Arguments[1].Text, out Keyword) != (int)HDMVCompiler.KeyWordsTree.CharTreeNode.KeyWordType.Comparison)
            {
                // A middle token that is not an operator keyword is reported, but the operands are
                // still checked.
                errors.Add(new HDMVCompiler.CompileError(String.Format(
                                        HDMVCompiler.CompileError.ceWrongComparationOperator, Arguments[1].Text), Arguments[1]));
                ret = false;// Cat't apear because check it on main parser
            }

            // Validate destination argument
            if (!IsCorrectArgument(Arguments[0].Text))
            {
                errors.Add(new HDMVCompiler.CompileError(
                    String.Format(HDMVCompiler.CompileError.ceWrongArgument, Arguments[0].Text), Arguments[0]));
                ret = false;
            }

            // Validate source argument
            if (!IsCorrectArgument(Arguments[2].Text))
            {
                errors.Add(new HDMVCompiler.CompileError(
                    String.Format(HDMVCompiler.CompileError.ceWrongArgument, Arguments[2].Text), Arguments[2]));
                ret = false;
            }
            // Any error stops here, before a subclass is chosen.
            if (!ret) return null;

            // The compare's Parse sees only the two operands: left as destination, right as
            // source.
            List<StringToken> parameters = new List<StringToken>();

            // Create parameters for instructions "Compare"

            parameters.Add(Arguments[0]);
            parameters.Add(Arguments[2]);

            // Create instruction

            HDMVCommand command = null;  

            // The operator text picks the subclass, whose class name then gives DefaultCode in
            // Parse; for example == yields ncEQ and the code for EQ.
            switch (Arguments[1].Text)
            {
                case "&": command = new ncBC(); break;
                case "==": command = new ncEQ(); break;
                case "!=": command = new ncNE(); break;
                case ">=": command = new ncGE(); break;
                case ">": command = new ncGT(); break;
                case "<=": command = new ncLE(); break;
                case "<": command = new ncLT(); break;
                default: errors.Add(new HDMVCompiler.CompileError(
                           String.Format(HDMVCompiler.CompileError.ceWrongComparationOperator, Arguments[1].Text), Arguments[1]));
                           return null;// Cat't apear because check it on main parser
            }

            // Try to parse instructions
            if (command.Parse(Command, parameters, errors, labels))
                return command;
            else return null;
        }
        #endregion Text ASM
    }

    // if( PSR | GPR & PSR | GPR )
    class ncBC : ncCompare
    {
        /// <summary>
        /// Must equal the ParseIf case that builds this class, so If text printed by ToString
        /// parses back to the same class.
        /// </summary>
        protected override string GetCompareSymbol()
        {
 	         return "&";
        }
    }

    // if( PSR | GPR == PSR | GPR )
    class ncEQ : ncCompare
    {
        /// <summary>
        /// Pairs with the == case in ParseIf.
        /// </summary>
        protected override string GetCompareSymbol()
        {
 	         return "==";
        }
    }

    // if( PSR | GPR != PSR | GPR )
    class ncNE : ncCompare
    {
        /// <summary>
        /// Pairs with the != case in ParseIf.
        /// </summary>
        protected override string GetCompareSymbol()
        {
 	         return "!=";
        }
    }

    // if( PSR | GPR >= PSR | GPR )
    class ncGE : ncCompare
    {
        /// <summary>
        /// Pairs with the &gt;= case in ParseIf.
        /// </summary>
        protected override string GetCompareSymbol()
        {
 	         return ">=";
        }
    }
    
    // if( PSR | GPR > PSR | GPR )
    class ncGT : ncCompare
    {
        /// <summary>
        /// Pairs with the &gt; case in ParseIf.
        /// </summary>
        protected override string GetCompareSymbol()
        {
 	         return ">";
        }
    }

    // if( PSR | GPR <= PSR | GPR )
    class ncLE : ncCompare
    {
        /// <summary>
        /// Pairs with the &lt;= case in ParseIf.
        /// </summary>
        protected override string GetCompareSymbol()
        {
 	         return "<=";
        }
    }
    
    // if( PSR | GPR < PSR | GPR )
    class ncLT : ncCompare
    {
        /// <summary>
        /// Pairs with the &lt; case in ParseIf.
        /// </summary>
        protected override string GetCompareSymbol()
        {
 	         return "<";
        }
    }

}
