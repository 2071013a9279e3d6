/*
 * Plain field holder naming one bit within a parent register.
 */
namespace TOF3DLibrary
{
    public class IndustrialProtocolCoilBitDefinition
    {
        public string CoilBitID;
        public int ParentRegisterIndex;
        public int BitPosition;
    }
}
