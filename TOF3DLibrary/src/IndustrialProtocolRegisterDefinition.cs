/*
 * Plain field holder describing a register block: identifier, unit, start, count, data type and
 * two flags.
 */
namespace TOF3DLibrary
{
    public class IndustrialProtocolRegisterDefinition
    {
        public string RegisterID;
        public string UnitID;
        public int StartRegister;
        public int TotalRegisters;
        public IndustrialProtocolDataType DataType;
        public bool IsMilliSeconds;
        public bool IsFrameNumber;
    }
}
