namespace TOFViewer
{
    public partial class MainWindow
    {
		/// <summary>
		/// Returns false, with all four outputs at zero, for any selection not listed. For example,
		/// AMPLITUDE gives 0 to 100000 in steps of 25 with a minimum auto span of 200 (25 *
		/// 8), or 50 in engineering mode. X, Y, Z and radial give -2048 to 2048 in steps of 50 with
		/// a span of 100.
		/// </summary>
		private static bool GetValueSpecificLimits(TOF3DLibrary.ValueSelectionType valueSelection, bool isEngineeringMode, ref int lowestLimit, ref int highestLimit, ref int limitStepSize, ref int autoModeMinimumSpan)
		{
			lowestLimit = 0;
			highestLimit = 0;
			limitStepSize =0;
			autoModeMinimumSpan = 0;
			switch (valueSelection)
			{
				case TOF3DLibrary.ValueSelectionType.AMPLITUDE:
					lowestLimit = 0;
                    
					highestLimit = 100000;
         

					limitStepSize = 25;
					if (isEngineeringMode == false)
					{
						autoModeMinimumSpan = limitStepSize * 8;
					}
					else
					{
						autoModeMinimumSpan = limitStepSize * 2;
					}
					return true;
				case TOF3DLibrary.ValueSelectionType.POINT_X:
					lowestLimit = -2048;
					highestLimit = 2048;
					limitStepSize = 50;
					autoModeMinimumSpan = limitStepSize * 2;
					return true;
				case TOF3DLibrary.ValueSelectionType.POINT_Z:
					lowestLimit = -2048;
					highestLimit = 2048;
					limitStepSize = 50;
					autoModeMinimumSpan = limitStepSize * 2;
					return true;
				case TOF3DLibrary.ValueSelectionType.POINT_Y:
					lowestLimit = -2048;
					highestLimit = 2048;
					limitStepSize = 50;
					autoModeMinimumSpan = limitStepSize * 2;
					return true;
				case TOF3DLibrary.ValueSelectionType.DISTANCE_RADIAL:
					lowestLimit = -2048;
					highestLimit = 2048;
					limitStepSize = 50;
					autoModeMinimumSpan = limitStepSize * 2;
					return true;

				// Both normalized cases give 0 to 8000 in steps of 25 with a minimum auto span of
				// 300 (25 * 12), reduced to 50 in engineering mode.
				case TOF3DLibrary.ValueSelectionType.R_NORMALIZED_16BPP:
					lowestLimit = 0;
					highestLimit = 8000;
					limitStepSize = 25;
					autoModeMinimumSpan = limitStepSize * 12;
					if (isEngineeringMode == true)
					{
						autoModeMinimumSpan = limitStepSize * 2;
					}
					return true;
				case TOF3DLibrary.ValueSelectionType.R_NORMALIZED_12BPP:
					lowestLimit = 0;
					highestLimit = 8000;
					limitStepSize = 25;
					autoModeMinimumSpan = limitStepSize * 12;
					if (isEngineeringMode == true)
					{
						autoModeMinimumSpan = limitStepSize * 2;
					}
					return true;
				default:
					return false;
			}
		}
    }
}
