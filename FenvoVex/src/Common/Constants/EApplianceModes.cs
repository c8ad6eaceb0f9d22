/*
 * Appliance mode bits, one bit per member, so several modes combine into one value and are tested
 * with bitwise AND or HasFlag.
 */
using System;

namespace FenvoVex.Common.Constants
{
    [Flags]
    public enum EApplianceModes
    {
        /// <summary>
        /// Bit 0; for example TimerMode | Eco gives 65.
        /// </summary>
        TimerMode   = 1,
        Boost       = 2, //0b_0000_0010   
        Away        = 4, //0b_0000_0100       
        Holiday     = 8, //0b_0000_1000        
        Advance     = 16, //0b_0001_0000        
        FrostProtect= 32, //0b_0010_0000  
        Eco         = 64, //0b_0100_0000  
        Manual      = 128, //0b_1000_0000 

        /// <summary>
        /// Values from here on need more than one byte to hold.
        /// </summary>
        Hygiene     = 256, //0b_0000_0001_0000_0000        
        Standalone  = 512, // 0b_0000_0010_0000_0000        
        SafeMode    = 1024, //0b_0000_0100_0000_0000  
        Shutdown    = 2048, //0b_0000_1000_0000_0000 
        Comms       = 4096, //0b_0001_0000_0000_0000 
        Normal      = 8192, //0b_0010_0000_0000_0000 
        Standby = 16384 //0b_0100_0000_0000_0000
    }
}
