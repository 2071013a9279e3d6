using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Net.Cache;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml.Serialization;
using TOF3DLibrary;
using System.Windows.Media.Media3D;
namespace TOFViewer
{
	/// <summary>
	/// Contains the WPF MainWindow of the TOF Viewer application along with data members and methods with distinct functionality
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// If this member is set to true, code will be dynamically enabled for blob demo
		/// This is a just temporary feature but requires additional code to lock UI if not properly licensed
		/// </summary>
		private static bool _IS_FLOW_VIA_BLOB_DEMO_ALLOWED = false;

		/// <summary>
		/// When teach/locate is not active on the sensor, this value is applied as opacity value of the insepction region so as to fade it out visually
		/// Lower the value, more invisible the teach/locate inspection frame
		/// </summary>
		private static double TEACH_LOCATE_NOT_ACTIVE_OPACITY = 0.55;

		/// <summary>
		/// Solid color brush in green applied to indicate a datum content in string format passes validation
		/// </summary>
		private static Brush _DATUM_PASSING_GREEN_BRUSH = new SolidColorBrush(Colors.Green);

		/// <summary>
		/// Solid color brush in red applied to indicate a datum content in string format fails validation
		/// </summary>
		private static Brush _DATUM_FAILING_RED_BRUSH = new SolidColorBrush(Colors.Red);

		/// <summary>
		/// Solid color brush in black applied to a datum content in string format that is disabled
		/// </summary>
		private static Brush _DATUM_DISABLED_BLACK_BRUSH = new SolidColorBrush(Colors.Black);

		/// <summary>
		/// Collection of pairs in error codes from teach/locate and its base error strings
		/// </summary>
		private static Dictionary<int, string> TEACH_LOCATE_ERROR_CODES = new Dictionary<int, string>()
		{
		};

		/// <summary>
		/// Maximum width to be displayed for statistics cursor size in pixel counts
		/// </summary>
		private static int MAXIMUM_STATISTICS_CURSOR_SIZE_X = 9;

		/// <summary>
		/// Maximum height to be displayed for statistics cursor size in pixel counts
		/// </summary>
		private static int MAXIMUM_STATISTICS_CURSOR_SIZE_Y = 9;

		/// <summary>
		/// List of supported zoom levels in 2D data views (2D camera, depth, X, Y, Z, intensity)
		/// If zoom level is set to 1, a capture row of 176 pixels would be occupying the same pixel size of UI element
		/// </summary>
		private static double[] _ZoomLevels = new double[42];

		/// <summary>
		/// Brush to draw the ROI edge outlines for application demo data blobs in 2D data view UI element
		/// </summary>
		private static Brush _Application2DROIEdgeBrush;

		/// <summary>
		/// Integer thickness of ROI visualization in 2D data view UI element
		/// </summary>
		private static double _Application2DROIEdgeThickness = 2;

		/// <summary>
		/// Brush to be used to fill the ROI interior for application demo data blobs in 2D data view UI element
		/// </summary>
		private static Brush _Application2DROIFillBrush;

		/// <summary>
		/// Dictionary of sensor string value representations relating to trigger modes to numerical command codes
		/// </summary>
		private static Dictionary<string, int> _BannerSensorTriggerModeStringToInt = new Dictionary<string, int>();

		/// <summary>
		/// Dictionary of sensor numerical command codes relating to trigger modes to string representations
		/// </summary>
		private static Dictionary<int, string> _BannerSensorTriggerModeIntToString = new Dictionary<int, string>();

		/// <summary>
		/// Dictionary of sensor string value representations for spatial filtering modes relating to numerical command codes
		/// </summary>
		private static Dictionary<string, int> _BannerSensorSpatialFilterStringToInt = new Dictionary<string, int>();

		/// <summary>
		/// Dictionary of sensor numerical command codes relating to string value representations for spatial filtering modes
		/// </summary>
		private static Dictionary<int, string> _BannerSensorSpatialFilterIntToString = new Dictionary<int, string>();

		/// <summary>
		/// Dictionary of sensor string value representations for output modes relating to numerical command codes
		/// </summary>
		private static Dictionary<string, int> _BannerSensorOutputModesStringToInt = new Dictionary<string, int>();

		/// <summary>
		/// Dictionary of sensor numerical command codes relating to string value representations for output modes
		/// </summary>
		private static Dictionary<int, string> _BannerSensorOutputModesIntToString = new Dictionary<int, string>();

		/// <summary>
		/// Maximum number of 3D data skipping-allowed capture streams waiting to be displayed on 3D screen at once
		/// </summary>
		private static int MAXIMUM_TOF3D_CAPTURE_LIST_COUNT = 25;

		/// <summary>
		/// Maximum number of industrial protocol capture entries waiting to be displayed on Data Port tab at once
		/// </summary>
		private static int MAXIMUM_INDUSTRIAL_PROTOCOL_CAPTURE_LIST_COUNT = 10000;

		/// <summary>
		/// Default Z offset position for orbiting camera position
		/// </summary>
		private static int DEFAULT_3D_CAMERA_POSITION_Z = -800;

		/// <summary>
		/// Prepares the shared ROI brushes, the culture, the sensor mode lookup tables and the list of zoom levels
		/// </summary>
		static MainWindow()
		{
			// Opaque yellow for the ROI edges and translucent yellow for the ROI interior
			Color theROIColor = new Color();
			// Color is a value type, so changing A after the first brush is built leaves that
			// brush unchanged. B stays at its default of 0, which with full R and G gives yellow.
			theROIColor.A = 255;
			theROIColor.R = 255;
			theROIColor.G = 255;
			_Application2DROIEdgeBrush = new SolidColorBrush(theROIColor);
			// Frozen brushes cannot be modified and can be used from any thread. These static
			// brushes are shared by every window and render pass.
			_Application2DROIEdgeBrush.Freeze();
			// 51 of 255 gives the fill 20 percent opacity (51 / 255 = 0.2).
			theROIColor.A = 51;
			_Application2DROIFillBrush = new SolidColorBrush(theROIColor);
			_Application2DROIFillBrush.Freeze();

			// This sets the invariant culture only on the thread that runs the static constructor,
			// the first thread to use MainWindow. Number formatting and parsing on that thread
			// then use '.' as the decimal separator whatever the regional settings. Other threads
			// keep their own culture.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

			// Trigger modes and their numerical command codes
			_BannerSensorTriggerModeStringToInt.Add(BANNER_SENSOR_TRIGGER_MODE_EXTERNAL, 1);
			// Dictionary.Add throws ArgumentException on a duplicate key. In a static constructor
			// that surfaces as TypeInitializationException and makes MainWindow unusable, so every
			// mode string and every code must be unique.
			_BannerSensorTriggerModeStringToInt.Add(BANNER_SENSOR_TRIGGER_MODE_INTERNAL, 5);
			_BannerSensorTriggerModeStringToInt.Add(BANNER_SENSOR_TRIGGER_MODE_FREE_RUN, 6);
			_BannerSensorTriggerModeStringToInt.Add(BANNER_SENSOR_TRIGGER_MODE_SOFTWARE, 10);
			_BannerSensorTriggerModeStringToInt.Add(BANNER_SENSOR_TRIGGER_MODE_EXTERNAL_WIRED_MASTER, 40);
			_BannerSensorTriggerModeStringToInt.Add(BANNER_SENSOR_TRIGGER_MODE_EXTERNAL_WIRED_SLAVE_RELAY, 41);
			_BannerSensorTriggerModeStringToInt.Add(BANNER_SENSOR_TRIGGER_MODE_EXTERNAL_WIRED_SLAVE_END_POINT, 42);
			_BannerSensorTriggerModeStringToInt.Add(BANNER_SENSOR_TRIGGER_MODE_INTERNAL_WIRED_MASTER, 60);
			_BannerSensorTriggerModeStringToInt.Add(BANNER_SENSOR_TRIGGER_MODE_INTERNAL_WIRED_SLAVE_RELAY, 61);
			_BannerSensorTriggerModeStringToInt.Add(BANNER_SENSOR_TRIGGER_MODE_INTERNAL_WIRED_SLAVE_END_POINT, 62);
			_BannerSensorTriggerModeStringToInt.Add(BANNER_SENSOR_TRIGGER_MODE_SOFTWARE_WIRED_MASTER, 80);
			_BannerSensorTriggerModeStringToInt.Add(BANNER_SENSOR_TRIGGER_MODE_SOFTWARE_WIRED_SLAVE_RELAY, 81);
			_BannerSensorTriggerModeStringToInt.Add(BANNER_SENSOR_TRIGGER_MODE_SOFTWARE_WIRED_SLAVE_END_POINT, 82);
			foreach (KeyValuePair<string, int> theTriggerMode in _BannerSensorTriggerModeStringToInt)
			{
				// The reverse table is filled from the forward one, so both always hold the same
				// pairs. A duplicate code throws here just as a duplicate name throws above.
				_BannerSensorTriggerModeIntToString.Add(theTriggerMode.Value, theTriggerMode.Key);
			}

			// Output modes and their numerical command codes
			_BannerSensorOutputModesStringToInt.Add(BANNER_SENSOR_OUTPUT_MODE_0000_RAW_HEADER_ONLY, 0);
			// Codes are not in ascending order (0, 1000 to 2200, then 1 to 50). Lookups go by key
			// only, so insertion order has no effect.
			_BannerSensorOutputModesStringToInt.Add(BANNER_SENSOR_OUTPUT_MODE_1000_RAW_DCS, 1000);
			_BannerSensorOutputModesStringToInt.Add(BANNER_SENSOR_OUTPUT_MODE_1100_RAW_DCSAR, 1100);
			_BannerSensorOutputModesStringToInt.Add(BANNER_SENSOR_OUTPUT_MODE_1200_RAW_DCSARXYZ, 1200);
			_BannerSensorOutputModesStringToInt.Add(BANNER_SENSOR_OUTPUT_MODE_2000_RAW_A, 2000);
			_BannerSensorOutputModesStringToInt.Add(BANNER_SENSOR_OUTPUT_MODE_2100_RAW_R, 2100);
			_BannerSensorOutputModesStringToInt.Add(BANNER_SENSOR_OUTPUT_MODE_2200_RAW_AR, 2200);
			_BannerSensorOutputModesStringToInt.Add(BANNER_SENSOR_OUTPUT_MODE_0001_CORRECTED_A, 1);
			_BannerSensorOutputModesStringToInt.Add(BANNER_SENSOR_OUTPUT_MODE_0002_CORRECTED_R, 2);
			_BannerSensorOutputModesStringToInt.Add(BANNER_SENSOR_OUTPUT_MODE_0005_CORRECTED_Z, 5);
			_BannerSensorOutputModesStringToInt.Add(BANNER_SENSOR_OUTPUT_MODE_0020_CORRECTED_AR, 20);
			_BannerSensorOutputModesStringToInt.Add(BANNER_SENSOR_OUTPUT_MODE_0030_CORRECTED_AXYZ, 30);
			_BannerSensorOutputModesStringToInt.Add(BANNER_SENSOR_OUTPUT_MODE_0040_CORRECTED_ARXYZ, 40);
			_BannerSensorOutputModesStringToInt.Add(BANNER_SENSOR_OUTPUT_MODE_0050_CORRECTED_XYZ, 50);
			foreach (KeyValuePair<string, int> theOutputMode in _BannerSensorOutputModesStringToInt)
			{
				_BannerSensorOutputModesIntToString.Add(theOutputMode.Value, theOutputMode.Key);
			}

			// Spatial filtering modes and their numerical command codes
			_BannerSensorSpatialFilterStringToInt.Add(BANNER_SENSOR_SPATIALFILTER_OFF, 0);
			// This uses the same forward-then-reverse pattern, so the same uniqueness rule
			// applies.
			_BannerSensorSpatialFilterStringToInt.Add(BANNER_SENSOR_SPATIALFILTER_BASIC, 1);
			_BannerSensorSpatialFilterStringToInt.Add(BANNER_SENSOR_SPATIALFILTER_ADVANCED, 2);
			foreach (KeyValuePair<string, int> theSpatialFilter in _BannerSensorSpatialFilterStringToInt)
			{
				_BannerSensorSpatialFilterIntToString.Add(theSpatialFilter.Value, theSpatialFilter.Key);
			}

			// Zoom levels offered in 2D data views
			double[] theZoomLevels = new double[]
			{
				0.5, 0.75, 1.0,
				1.2, 1.4, 1.6, 1.8, 2.0, 2.2, 2.4, 2.6, 2.8, 3.0, 3.2, 3.4, 3.6, 3.8, 4.0,
				4.25, 4.5, 4.75, 5.0, 5.25, 5.5, 5.75, 6.0, 6.25, 6.5, 6.75, 7.0,
				7.25, 7.5, 7.75, 8.0, 8.25, 8.5, 8.75, 9.0, 9.25, 9.5, 9.75, 10.0
			};
			// The literal holds exactly 42 entries, matching the length of _ZoomLevels. CopyTo
			// throws ArgumentException if the source is longer, and a shorter source would leave
			// trailing 0.0 levels. Steps are 0.2 from 1.2 to 4.0 and 0.25 from 4.25 to 10.0. At
			// 2.0, a 176-pixel row takes 352 units.
			theZoomLevels.CopyTo(_ZoomLevels, 0);
		}

		/// <summary>
		/// Gets the instance reference of the application view model object
		/// </summary>
		public AppSettingsVM AppSettingsVM
		{
			get
			{
				return _appSettingsVM;
			}
		}
	}
}
