namespace TOF3DLibrary
{
    /// <summary>
    /// Describes the current status of the user port, based on the frames it has received.
    /// </summary>
    using System.Diagnostics;
    /// <summary>
    /// Provides metrics to support calculation of frame loss from a receive port
    /// </summary>
    public class CapturePortInfo
    {
        /// <summary>
        /// Cumulative count of new frames as detected by their frame numbers
        /// </summary>
        private int _RXFramesStarted = 0;

        /// <summary>
        /// Cumulative count of data packets received
        /// </summary>
        private int _RXFramesCompleted = 0;

        /// <summary>
        /// Variable to track time required for receiving frame
        /// </summary>
        private long _RXFrameMsec = 0;

        /// <summary>
        /// True if error has been detected on this port (e.g., timeout)
        /// </summary>
        private bool _ErrorDetected = false;

        /// <summary>
        /// Restarted by OpenFrame and read by CloseFrame, so each frame time covers one
        /// open-to-close span.
        /// </summary>
        private Stopwatch _Stopwatch = new Stopwatch();

        /// <summary>
        /// Description of error condition, if present
        /// </summary>
        private string _ErrorDescription = "";

        /// <summary>
        /// Class Constructor
        /// </summary>
        public CapturePortInfo()
        {

        }

        /// <summary>
        /// Resets the port information to the default state
        /// </summary>
        public void Reset()
        {
            // Reset does not stop the stopwatch; a frame open at that moment keeps timing.
            _RXFramesStarted = 0;
            _RXFramesCompleted = 0;
            _RXFrameMsec = 0;
            _ErrorDetected = false;
            _ErrorDescription = "";
        }

        /// <summary>
        /// Marks the receipt of a new frame
        /// </summary>
        public void OpenFrame()
        {
            // Counted at open, so a frame that never closes stays counted in the lost total.
            _RXFramesStarted++;
            _Stopwatch.Restart();
        }

        /// <summary>
        /// Marks the timeout of an in-progress frame
        /// </summary>
        public void AbortFrame()
        {
            _Stopwatch.Stop();
            // Reset keeps a later CloseFrame without an OpenFrame from reporting the aborted
            // frame's time.
            _Stopwatch.Reset();
        }

        /// <summary>
        /// Marks the completion of a frame by matching it to a port user object
        /// </summary>
        public void CloseFrame()
        {
            _RXFramesCompleted++;
            _Stopwatch.Stop();
            // Holds the time of the last completed frame only; aborted frames leave it unchanged.
            _RXFrameMsec = _Stopwatch.ElapsedMilliseconds;
        }

        /// <summary>
        /// Marks the port as having encountered a problem
        /// </summary>
        /// <param name="description">Description of the problem encountered</param>
        public void SetPortError(string description)
        {
            // The description is replaced each time; only the latest error is kept.
            _ErrorDescription = description;
            _ErrorDetected = true;
        }

        /// <summary>
        /// Read-Only Property which provides access to the cumulative count of data packets received on this port
        /// </summary>
        public int TotalFramesReceived { get { return _RXFramesCompleted; } }

        /// <summary>
        /// Read-Only Property which provides access to the cumulative count of data packets lost by this port
        /// </summary>
        public int TotalFramesLost
        {
            get
            {
                // One started frame is assumed still in progress and not counted: 5 started and 3
                // completed gives 1 lost.
                if (_RXFramesStarted > _RXFramesCompleted)
                    return (_RXFramesStarted - _RXFramesCompleted - 1);
                else
                    return 0;
            }
        }

        /// <summary>
        /// Read-Only Property which provides access to the time elapsed between starting and completing the most recent valid frame
        /// </summary>
        public long LatestFrameReceiveMsec { get { return _RXFrameMsec; } }

        /// <summary>
        /// Read-Only Property which indicates whether or not an error has been detected on this port
        /// </summary>
        public bool ErrorDetected { get { return _ErrorDetected; } }

        /// <summary>
        /// Read-Only Property which provides access to the description of the most recent error detected by the port
        /// </summary>
        public string ErrorDescription { get { return _ErrorDescription; } }

    }
}
