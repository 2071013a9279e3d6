// Stand-in for the MATLAB Runtime's array types (MathWorks.MATLAB.NET.Arrays, MWArray.dll),
// which cannot be had here. It holds only what TOF3DInterface.cs and TOF3DInterface.GetVerifyAndUploads.cs call:
// plain holders of the values they are given. The MATLAB-compiled calibration assembly that
// TOF3DInterface loads by reflection is not part of this tree.
using System;

namespace MathWorks.MATLAB.NET.Arrays
{
    public abstract class MWArray
    {
    }

    public class MWNumericArray : MWArray
    {
        private readonly Array _Values;

        public MWNumericArray(short[] values) { _Values = values; }

        public MWNumericArray(int value) { _Values = new int[] { value }; }

        public float ToScalarFloat() { return Convert.ToSingle(_Values.GetValue(0)); }

        public int ToScalarInteger() { return Convert.ToInt32(_Values.GetValue(0)); }
    }

    public class MWCharArray : MWArray
    {
        private readonly string _Text;

        public MWCharArray(char[] text) { _Text = new string(text); }
    }
}
