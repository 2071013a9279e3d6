/*
 * Describes a run of 16-bit registers as bytes, two per register, for use as a frame payload.
 */
using System;

namespace TOF3DLibrary
{
    public class MelexisRegister
    {
        public readonly UInt16 StartRegister;
        public readonly UInt32 TotalRegisters;
        public readonly byte[] RegisterBytes;
        public readonly UInt32 TotalBytes;

        public MelexisRegister(UInt16 startRegister, UInt32 totalRegisters, byte initialValue)
        {
            StartRegister = startRegister;
            TotalRegisters = totalRegisters;
            TotalBytes = 2 * TotalRegisters;
            RegisterBytes = new byte[TotalBytes];

            // Every byte, not every register, gets initialValue, so 0x01 yields registers of
            // 0x0101.
            for (int i = 0; i < TotalBytes; i++)
                RegisterBytes[i] = initialValue;
        }

        public MelexisRegister(UInt16 registerIndex, UInt16 registerValue)
        {
            StartRegister = registerIndex;
            TotalRegisters = 1;
            TotalBytes = 2;

            RegisterBytes = new byte[TotalBytes];

            // Stored big-endian: 0x1234 becomes the bytes 0x12, 0x34.
            RegisterBytes[0] = Convert.ToByte(registerValue >> 8);
            RegisterBytes[1] = Convert.ToByte(registerValue & 0xFF);
        }
    }
}
