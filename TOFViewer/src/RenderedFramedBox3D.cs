using System;
using System.Windows.Media.Media3D;

namespace TOFViewer
{
    /// <summary>
    /// This class defines a standard three-dimensional shape: a rectangular box.  The overall size of the box is defined using eight different
    /// points.  The actual rendering of the box is a hollow-frame box; six flat interior surfaces cover the whole of the large face of the box,
    /// then inner and outer frame sections that define the box edges.  Different RenderedMaterialSets can be specified for the box faces and for
    /// the frame faces, and the frame thickness can be automatically generated or explicitly set.
    /// </summary>
    public class RenderedFramedBox3D : BaseRendering3D
    {
	    /// <summary>
	    /// Render reads Material1 to Material6 from this set without a null check, so it must be
	    /// assigned before Render whenever ShowFaces is true.
	    /// </summary>
	    protected RenderedMaterialSet	_BoxFaceMaterials = null;	// The six materials used to render back/bottom/front/left/right/top faces of the box
        protected RenderedMaterialSet	_FrameFaceMaterials = null;	// The six materials used to render back/bottom/front/left/right/top faces of the box's frame

        protected RenderedSurface3D		_RenderedSurface = new RenderedSurface3D();	// The shapes making up the faces of the box
        protected RenderedFrame3D		_RenderedFrame = new RenderedFrame3D();	// The shapes making up the frame of the box

        /// <summary>
        /// Starts at 1.0 until GenerateAutoThickness or the FrameThickness setter replaces it.
        /// Render writes 3.0 back over a negative value, so later renders keep 3.0.
        /// </summary>
        protected double				_FrameThickness = 1.0;		// The absolute thickness of the frame: if this is negative then a default value is used when rendering
        protected bool					ShowFaces = true;			// If true then the box interior surface faces are drawn.  If false then they are not drawn

        public double					XMultiplier = 1.0;			// A multiplier constant that can be applied to the fixed width dimension
        public double					YMultiplier = 1.0;			// A multiplier constant that can be applied to the fixed height dimension
        public double					ZMultiplier = 1.0;			// A multiplier constant that can be applied to the fixed depth dimension

        /// <summary>
        /// Corners are expected with X growing from left to right, Y from back to front and Z from
        /// top to bottom. GenerateAutoThickness measures P2.X - P1.X, P3.Y - P2.Y and P5.Z - P1.Z.
        /// Render adds or subtracts the thickness on that basis to move inner corners toward the
        /// centre.
        /// </summary>
        private Point3D					_P1 = new Point3D(0.0, 0.0, 0.0);	// Used to hold point 1
		private Point3D					_P2 = new Point3D(0.0, 0.0, 0.0);	// Used to hold point 2
		private Point3D					_P3 = new Point3D(0.0, 0.0, 0.0);	// Used to hold point 3
		private Point3D					_P4 = new Point3D(0.0, 0.0, 0.0);	// Used to hold point 4
		private Point3D					_P5 = new Point3D(0.0, 0.0, 0.0);	// Used to hold point 5
		private Point3D					_P6 = new Point3D(0.0, 0.0, 0.0);	// Used to hold point 6
		private Point3D					_P7 = new Point3D(0.0, 0.0, 0.0);	// Used to hold point 7
		private Point3D					_P8 = new Point3D(0.0, 0.0, 0.0);	// Used to hold point 8

        public RenderedMaterialSet BoxFaceMaterials
        {
            get { return (_BoxFaceMaterials); }
            set { _BoxFaceMaterials = value; }
        }

        public RenderedMaterialSet FrameFaceMaterials
        {
            get { return (_FrameFaceMaterials); }
            set { _FrameFaceMaterials = value; }
        }

		// Functions to set each of the eight points that define the box and frame's corners
		public void SetTopBackLeft(double x, double y, double z)
		{
			// _P1 is a field of the Point3D struct, so setting X, Y and Z changes it in place; the
			// same assignments against a property returning Point3D would not compile.
			_P1.X = x;
			_P1.Y = y;
			_P1.Z = z;

			return;
		}

		public void SetTopBackRight(double x, double y, double z)
		{
			_P2.X = x;
			_P2.Y = y;
			_P2.Z = z;

			return;
		}

		public void SetTopFrontRight(double x, double y, double z)
		{
			_P3.X = x;
			_P3.Y = y;
			_P3.Z = z;

			return;
		}

		public void SetTopFrontLeft(double x, double y, double z)
		{
			_P4.X = x;
			_P4.Y = y;
			_P4.Z = z;

			return;
		}

		public void SetBottomBackLeft(double x, double y, double z)
		{
			_P5.X = x;
			_P5.Y = y;
			_P5.Z = z;

			return;
		}

		public void SetBottomBackRight(double x, double y, double z)
		{
			_P6.X = x;
			_P6.Y = y;
			_P6.Z = z;

			return;
		}

		public void SetBottomFrontRight(double x, double y, double z)
		{
			_P7.X = x;
			_P7.Y = y;
			_P7.Z = z;

			return;
		}

		public void SetBottomFrontLeft(double x, double y, double z)
		{
			_P8.X = x;
			_P8.Y = y;
			_P8.Z = z;

			return;
		}

		// Function to generate an automatic frame thickness setting using the basis that it's 8% of whatever the smallest dimension
		// is for the whole box
		public void GenerateAutoThickness()
		{
            // Starting at 50 caps the result: when no span lies between 1 and 50, the thickness
            // comes out as Math.Round(50 * 0.08) = 4.
            double  minimum_dimension = 50.0;
            double  radius = 0.0;

            // Each difference is signed. A reversed span, or one of 1 or less, is skipped rather
            // than used.
            radius = _P2.X - _P1.X;
            if((radius > 1.0) && (radius < minimum_dimension))
            {
                minimum_dimension = radius;
            }

            radius = _P3.Y - _P2.Y;
            if((radius > 1.0) && (radius < minimum_dimension))
            {
                minimum_dimension = radius;
            }

            radius = _P5.Z - _P1.Z;
            if((radius > 1.0) && (radius < minimum_dimension))
            {
                minimum_dimension = radius;
            }

            // Example: spans of 30, 20 and 100 give a minimum of 20, and 20 * 0.08 = 1.6 rounds to
            // 2. Small boxes can round down to 0: a smallest span of 5 gives 0.4 and a thickness
            // of 0.
            _FrameThickness = Math.Round(minimum_dimension * 0.08);

            return;
		}

        /// Function to render the box frame by taking the assigned vertices and applying the currently assigned materials to them
        public void Render()
        {
            // Only negative values are replaced. Zero is kept, and then inner and outer frame
            // corners coincide.
            if(_FrameThickness < 0.0)
            {
                _FrameThickness = 3.0;
            }

            // Interior surface appearance
            _RenderedSurface.XMultiplier = XMultiplier;
            _RenderedSurface.YMultiplier = YMultiplier;
            _RenderedSurface.FrontMaterial = null;
            _RenderedSurface.BackMaterial = null;

            // Frame appearance
            _RenderedFrame.XMultiplier = XMultiplier;
            _RenderedFrame.YMultiplier = YMultiplier;
            _RenderedFrame.OutsideFaces = _FrameFaceMaterials;
            _RenderedFrame.InsideFaces = null;

            // Each interior surface is inset by the thickness on the two axes it spans and keeps
            // the third coordinate of its corners, so it fills the opening left by the frame. With
            // a thickness above half a span the inset corners pass each other: a width of 4 with
            // thickness 3 puts the inner left edge at +3 and the inner right at +1.
            if (ShowFaces)
            {
                // Interior front surface
                _RenderedSurface.SetP1(_P4.X + _FrameThickness, _P4.Y - _FrameThickness, _P4.Z);
                _RenderedSurface.SetP2(_P3.X - _FrameThickness, _P3.Y - _FrameThickness, _P3.Z);
                _RenderedSurface.SetP3(_P2.X - _FrameThickness, _P2.Y + _FrameThickness, _P2.Z);
                _RenderedSurface.SetP4(_P1.X + _FrameThickness, _P1.Y + _FrameThickness, _P1.Z);
                _RenderedSurface.FrontMaterial = _BoxFaceMaterials.Material1;
                _RenderedSurface.BackMaterial = null;
                // _RenderedSurface is shared by all six surfaces, so each block must set all four
                // points and both materials before calling Render.
                AddModel(_RenderedSurface.Render());

                // Interior back surface
                _RenderedSurface.SetP1(_P5.X + _FrameThickness, _P5.Y + _FrameThickness, _P5.Z);
                _RenderedSurface.SetP2(_P6.X - _FrameThickness, _P6.Y + _FrameThickness, _P6.Z);
                _RenderedSurface.SetP3(_P7.X - _FrameThickness, _P7.Y - _FrameThickness, _P7.Z);
                _RenderedSurface.SetP4(_P8.X + _FrameThickness, _P8.Y - _FrameThickness, _P8.Z);
                _RenderedSurface.FrontMaterial = _BoxFaceMaterials.Material4;
                _RenderedSurface.BackMaterial = null;
                AddModel(_RenderedSurface.Render());

                // Interior top surface
                _RenderedSurface.SetP1(_P8.X + _FrameThickness, _P8.Y, _P8.Z - _FrameThickness);
                _RenderedSurface.SetP2(_P7.X - _FrameThickness, _P7.Y, _P7.Z - _FrameThickness);
                _RenderedSurface.SetP3(_P3.X - _FrameThickness, _P3.Y, _P3.Z + _FrameThickness);
                _RenderedSurface.SetP4(_P4.X + _FrameThickness, _P4.Y, _P4.Z + _FrameThickness);
                _RenderedSurface.FrontMaterial = _BoxFaceMaterials.Material2;
                _RenderedSurface.BackMaterial = null;
                AddModel(_RenderedSurface.Render());

                // Interior bottom surface
                _RenderedSurface.SetP1(_P6.X - _FrameThickness, _P6.Y, _P6.Z - _FrameThickness);
                _RenderedSurface.SetP2(_P5.X + _FrameThickness, _P5.Y, _P5.Z - _FrameThickness);
                _RenderedSurface.SetP3(_P1.X + _FrameThickness, _P1.Y, _P1.Z + _FrameThickness);
                _RenderedSurface.SetP4(_P2.X - _FrameThickness, _P2.Y, _P2.Z + _FrameThickness);
                _RenderedSurface.FrontMaterial = _BoxFaceMaterials.Material5;
                _RenderedSurface.BackMaterial = null;
                AddModel(_RenderedSurface.Render());

                // Interior left surface
                _RenderedSurface.SetP1(_P5.X, _P5.Y + _FrameThickness, _P5.Z - _FrameThickness);
                _RenderedSurface.SetP2(_P8.X, _P8.Y - _FrameThickness, _P8.Z - _FrameThickness);
                _RenderedSurface.SetP3(_P4.X, _P4.Y - _FrameThickness, _P4.Z + _FrameThickness);
                _RenderedSurface.SetP4(_P1.X, _P1.Y + _FrameThickness, _P1.Z + _FrameThickness);
                _RenderedSurface.FrontMaterial = _BoxFaceMaterials.Material3;
                _RenderedSurface.BackMaterial = null;
                AddModel(_RenderedSurface.Render());

                // Interior right surface
                _RenderedSurface.SetP1(_P7.X, _P7.Y - _FrameThickness, _P7.Z - _FrameThickness);
                _RenderedSurface.SetP2(_P6.X, _P6.Y + _FrameThickness, _P6.Z - _FrameThickness);
                _RenderedSurface.SetP3(_P2.X, _P2.Y + _FrameThickness, _P2.Z + _FrameThickness);
                _RenderedSurface.SetP4(_P3.X, _P3.Y - _FrameThickness, _P3.Z + _FrameThickness);
                _RenderedSurface.FrontMaterial = _BoxFaceMaterials.Material6;
                _RenderedSurface.BackMaterial = null;
                AddModel(_RenderedSurface.Render());
            }

            // Frame
            _RenderedFrame.SetOutsideBackLeft(_P1.X, _P1.Y, _P1.Z);
            _RenderedFrame.SetOutsideBackRight(_P2.X, _P2.Y, _P2.Z);
            _RenderedFrame.SetOutsideFrontRight(_P3.X, _P3.Y, _P3.Z);
            _RenderedFrame.SetOutsideFrontLeft(_P4.X, _P4.Y, _P4.Z);
            _RenderedFrame.SetInsideBackLeft(_P1.X + _FrameThickness, _P1.Y + _FrameThickness, _P1.Z);
            _RenderedFrame.SetInsideBackRight(_P2.X - _FrameThickness, _P2.Y + _FrameThickness, _P2.Z);
            _RenderedFrame.SetInsideFrontRight(_P3.X - _FrameThickness, _P3.Y - _FrameThickness, _P3.Z);
            _RenderedFrame.SetInsideFrontLeft(_P4.X + _FrameThickness, _P4.Y - _FrameThickness, _P4.Z);
            _RenderedFrame.Render();
            AddRenderings(_RenderedFrame);
			
			// The bottom side lists its corners right to left (P6, P5, P8, P7), so the X offsets
			// flip sign compared with the top side while still pointing inward.
			_RenderedFrame.SetOutsideBackLeft(_P6.X, _P6.Y, _P6.Z);
			_RenderedFrame.SetOutsideBackRight(_P5.X, _P5.Y, _P5.Z);
			_RenderedFrame.SetOutsideFrontRight(_P8.X, _P8.Y, _P8.Z);
			_RenderedFrame.SetOutsideFrontLeft(_P7.X, _P7.Y, _P7.Z);
			_RenderedFrame.SetInsideBackLeft(_P6.X - _FrameThickness, _P6.Y + _FrameThickness, _P6.Z);
			_RenderedFrame.SetInsideBackRight(_P5.X + _FrameThickness, _P5.Y + _FrameThickness, _P5.Z);
			_RenderedFrame.SetInsideFrontRight(_P8.X + _FrameThickness, _P8.Y - _FrameThickness, _P8.Z);
			_RenderedFrame.SetInsideFrontLeft(_P7.X - _FrameThickness, _P7.Y - _FrameThickness, _P7.Z);
			_RenderedFrame.Render();
            AddRenderings(_RenderedFrame);
			
			// Side through the front corners: inset in X and Z, with Y unchanged.
			_RenderedFrame.SetOutsideBackLeft(_P4.X, _P4.Y, _P4.Z);
			_RenderedFrame.SetOutsideBackRight(_P3.X, _P3.Y, _P3.Z);
			_RenderedFrame.SetOutsideFrontRight(_P7.X, _P7.Y, _P7.Z);
			_RenderedFrame.SetOutsideFrontLeft(_P8.X, _P8.Y, _P8.Z);
			_RenderedFrame.SetInsideBackLeft(_P4.X + _FrameThickness, _P4.Y, _P4.Z + _FrameThickness);
			_RenderedFrame.SetInsideBackRight(_P3.X - _FrameThickness, _P3.Y, _P3.Z + _FrameThickness);
			_RenderedFrame.SetInsideFrontRight(_P7.X - _FrameThickness, _P7.Y, _P7.Z - _FrameThickness);
			_RenderedFrame.SetInsideFrontLeft(_P8.X + _FrameThickness, _P8.Y, _P8.Z - _FrameThickness);
			_RenderedFrame.Render();
            AddRenderings(_RenderedFrame);

			// Side through the back corners, listed right to left, so the X offsets are mirrored
			// from the front side.
			_RenderedFrame.SetOutsideBackLeft(_P2.X, _P2.Y, _P2.Z);
			_RenderedFrame.SetOutsideBackRight(_P1.X, _P1.Y, _P1.Z);
			_RenderedFrame.SetOutsideFrontRight(_P5.X, _P5.Y, _P5.Z);
			_RenderedFrame.SetOutsideFrontLeft(_P6.X, _P6.Y, _P6.Z);
			_RenderedFrame.SetInsideBackLeft(_P2.X - _FrameThickness, _P2.Y, _P2.Z + _FrameThickness);
			_RenderedFrame.SetInsideBackRight(_P1.X + _FrameThickness, _P1.Y, _P1.Z + _FrameThickness);
			_RenderedFrame.SetInsideFrontRight(_P5.X + _FrameThickness, _P5.Y, _P5.Z - _FrameThickness);
			_RenderedFrame.SetInsideFrontLeft(_P6.X - _FrameThickness, _P6.Y, _P6.Z - _FrameThickness);
			_RenderedFrame.Render();
            AddRenderings(_RenderedFrame);

			// Side through the left corners: inset in Y and Z, with X unchanged.
			_RenderedFrame.SetOutsideBackLeft(_P1.X, _P1.Y, _P1.Z);
			_RenderedFrame.SetOutsideBackRight(_P4.X, _P4.Y, _P4.Z);
			_RenderedFrame.SetOutsideFrontRight(_P8.X, _P8.Y, _P8.Z);
			_RenderedFrame.SetOutsideFrontLeft(_P5.X, _P5.Y, _P5.Z);
			_RenderedFrame.SetInsideBackLeft(_P1.X, _P1.Y + _FrameThickness, _P1.Z + _FrameThickness);
			_RenderedFrame.SetInsideBackRight(_P4.X, _P4.Y - _FrameThickness, _P4.Z + _FrameThickness);
			_RenderedFrame.SetInsideFrontRight(_P8.X, _P8.Y - _FrameThickness, _P8.Z - _FrameThickness);
			_RenderedFrame.SetInsideFrontLeft(_P5.X, _P5.Y + _FrameThickness, _P5.Z - _FrameThickness);
			_RenderedFrame.Render();
            AddRenderings(_RenderedFrame);

			// Side through the right corners, with the same Y and Z insets as the left side.
			_RenderedFrame.SetOutsideBackLeft(_P3.X, _P3.Y, _P3.Z);
			_RenderedFrame.SetOutsideBackRight(_P2.X, _P2.Y, _P2.Z);
			_RenderedFrame.SetOutsideFrontRight(_P6.X, _P6.Y, _P6.Z);
			_RenderedFrame.SetOutsideFrontLeft(_P7.X, _P7.Y, _P7.Z);
			_RenderedFrame.SetInsideBackLeft(_P3.X, _P3.Y - _FrameThickness, _P3.Z + _FrameThickness);
			_RenderedFrame.SetInsideBackRight(_P2.X, _P2.Y + _FrameThickness, _P2.Z + _FrameThickness);
			_RenderedFrame.SetInsideFrontRight(_P6.X, _P6.Y + _FrameThickness, _P6.Z - _FrameThickness);
			_RenderedFrame.SetInsideFrontLeft(_P7.X, _P7.Y - _FrameThickness, _P7.Z - _FrameThickness);
			_RenderedFrame.Render();
            AddRenderings(_RenderedFrame);

            return;
        }

        public double FrameThickness
        {
            set { _FrameThickness = value; }
        }
	}
}
