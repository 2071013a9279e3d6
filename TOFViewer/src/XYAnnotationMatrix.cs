using System;

namespace TOFViewer
{
    /// <summary>
    /// A matrix of pixels corresponding to a rectangular bounding box region of another image, for the purposes of making annotations with
    /// <see cref="TOFViewer.TOFWindow" /> and displaying them in <see cref="TOFViewer.AnnotationOverlayWindow" />
    /// </summary>
    public class XYAnnotationMatrix
    {
        private int _StartX;
        private int _StartY;
        private int _WidthX;
        private int _HeightY;
        private int _Radius;

        private byte[,] _PixelStates;

        private bool _HasStates;

        /// <summary>
        /// Constructor
        /// </summary>
        public XYAnnotationMatrix()
        {
        }

        /// <summary>
        /// Reinitialize the matrix for rectangular region
        /// </summary>
        /// <param name="startX">The X coordinate of the first pixel</param>
        /// <param name="startY">The Y coordinate of the first pixel</param>
        /// <param name="widthX">The width in pixels</param>
        /// <param name="heightY">The height in pixels</param>
        public void InitializeRectangle(int startX, int startY, int widthX, int heightY)
        {
            this._StartX = startX;
            this._StartY = startY;
            this._WidthX = widthX;
            this._HeightY = heightY;
            this._Radius = 0;
            this._HasStates = false;
            // The array is indexed [y, x], with the row first. A zero width or height gives an
            // empty array, and a negative one throws OverflowException.
            this._PixelStates = new byte[_HeightY, _WidthX];
        }

        /// <summary>
        /// Reinitialize the matrix for circular region
        /// </summary>
        /// <param name="centerX">The X coordinate of the center of the circle, in pixels</param>
        /// <param name="centerY">The Y coordinate of the center of the circle, in pixels</param>
        /// <param name="radius">The radius of the circle, in pixels</param>
        public void InitializeCircle(int centerX, int centerY, int radius)
        {
            this._StartX = centerX - radius;
            this._StartY = centerY - radius;
            // The box includes the center pixel. For example, center (10,10) with radius 5 gives
            // start (5,5) and an 11x11 matrix, with the center at index [5,5].
            this._WidthX = (2 * radius) + 1;
            this._HeightY = (2 * radius) + 1;
            this._Radius = radius;
            this._HasStates = false;
            // Every pixel of the square box can be addressed. Nothing here limits states to the
            // circle itself.
            this._PixelStates = new byte[_HeightY, _WidthX];
        }

        /// <summary>
        /// Reset all pixels to state value 0
        /// </summary>
        public void Reset()
        {
            // Before any Initialize call the array is null. In that case only the flag is cleared.
            if(this._PixelStates != null) Array.Clear(this._PixelStates, 0, this._PixelStates.Length);
            this._HasStates = false;
        }

        /// <summary>
        /// Set a pixel to a specific state
        /// </summary>
        public void SetPixelState(int x, int y, byte newState)
        {
            // x and y are offsets from StartX/StartY, not image coordinates. Values outside the
            // box throw IndexOutOfRangeException, and a call before initialization throws
            // NullReferenceException.
            this._PixelStates[y, x] = newState;
            if (newState != 0)
            {
                this._HasStates = true;
            }
        }

        /// <summary>
        /// The X coordinate of the first pixel (upper-left)
        /// </summary>
        public int StartX
        {
            get { return this._StartX; }
        }

        /// <summary>
        /// The Y coordinate of the first pixel (upper-left)
        /// </summary>
        public int StartY
        {
            get { return this._StartY; }
        }

        /// <summary>
        /// The width in pixels
        /// </summary>
        public int WidthX
        {
            get { return this._WidthX; }
        }

        /// <summary>
        /// The height in pixels
        /// </summary>
        public int HeightY
        {
            get { return this._HeightY; }
        }

        /// <summary>
        /// The "radius" of the matrix, if it represents a circle, or 0 if it represents a simple rectangle
        /// </summary>
        public int Radius
        {
            get { return this._Radius; }
        }

        /// <summary>
        /// The matrix of pixel states
        /// </summary>
        public byte[,] PixelStates
        {
            // This returns the live array, so writes made through it skip the HasStates update.
            get { return this._PixelStates; }
        }

        /// <summary>
        /// True iff the matrix has at least one non-zero state (false means that all pixels have state '0')
        /// </summary>
        public Boolean HasStates
        {
            get { return this._HasStates; }
        }
    }
}
