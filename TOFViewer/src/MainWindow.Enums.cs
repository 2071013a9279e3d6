/*
 * Declares the nested enumerations that MainWindow uses for capture files, recording mode and
 * target, cursor statistics and HDR capture progress, data-source and render selection, mouse
 * button state, trigger type and sensor application.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Nested Types

        /// <summary>
        /// Members take implicit values from zero upward in declaration order, so TSF is 0 and T3F
        /// is 1; reordering members here or in any enum below changes any integer cast or stored
        /// from them.
        /// </summary>
        public enum CaptureFileType
        {
            TSF,
            T3F,
        }

        public enum CaptureRecordinMode
        {
            RAW_SEQUENCE,
            AVERAGED,
        }

        public enum CaptureTargetType
        {
            CHECKERED_TARGET,
            WHITE_TARGET,
            SCENE_TARGET,
        }

        /// <summary>
        /// The states are declared in the order IDLE, RUNNING, FINISHED, DISPLAYED, so their values
        /// run from 0 to 3.
        /// </summary>
        public enum CursorStatisticsState
        {
            IDLE,
            RUNNING,
            FINISHED,
            DISPLAYED,
        }

        public enum DataSourceSelectionType
        {
            DATA_SOURCE_LIVE_FILTERED,
            DATA_SOURCE_LIVE_RAW,
            DATA_SOURCE_INVALID_FILTERED,
            DATA_SOURCE_INVALID_RAW,
            DATA_SOURCE_BACKGROUND,
            DATA_SOURCE_MOTION,
            DATA_SOURCE_MOTION_OVER_BACKGROUND,
            DATA_SOURCE_SHAPES_OVER_BACKGROUND,
        }

        public enum HDRCaptureState
        {
            SENDING_GAIN_VALUE,
            GETTING_CAPTURE_DATA,
            FINISHED,
        }

        public enum MouseAction
        {
            MOUSE_NONE,
            LEFT_BUTTON_DOWN,
            RIGHT_BUTTON_DOWN
        }

        /// <summary>
        /// RENDER_DCS_180 is declared before RENDER_DCS_90, so 180 has value 1 and 90 has value 2;
        /// the values do not rise with the angle.
        /// </summary>
        public enum RenderSelectionType
        {
            RENDER_DCS_0,
            RENDER_DCS_180,
            RENDER_DCS_90,
            RENDER_DCS_270,
            RENDER_AMPLITUDE,
            RENDER_DISTANCE_RADIAL,
            RENDER_DISTANCE_Z,
            RENDER_VOLUME_POINT_CLOUD,
            RENDER_VOLUME_SURFACE,
        }

        /// <summary>
        /// A capture's trigger type (SensorParameters.TriggerType): 1 is the external hardware
        /// trigger on its rising edge.
        /// </summary>
        public enum SensorTriggerTypes
        {
            External = 1
        }

        public enum SensorApplicationType
        {
            POINT_CLOUD_GENERATOR,
            OVERFLOW,
            RANGE
        }
        #endregion Nested Types
    }
}
