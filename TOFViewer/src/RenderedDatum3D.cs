/*
 * Builds the 3D box model for one datum. The constructor keeps the datum's inputs and results,
 * copies the results' latched state, mirrors the framed box in X and Y, and sizes a text label
 * from the ROI. A Set...Sides method picks the box and frame materials and renders the ID label
 * into the box set's first material. The caller then fills the Minimum/Maximum bounds, and Render
 * turns them into eight corners and hands the framed box's models to the base model list.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TOFViewer
{
    public class RenderedDatum3D : BaseRendering3D
    {
        #region Instance Fields
        private readonly DatumInputs _DatumInputs;
        private readonly DatumResults _DatumResults;
        /// <summary>
        /// This bool is copied once in the constructor, so later changes to the results'
        /// LatchedState do not reach it, and RenderedLatchState reports the state this rendering
        /// was built from.
        /// </summary>
        private bool _RenderedLatchedState;
        /// <summary>
        /// Render reads these six bounds on every call, so they must be set before it. Minimum Z
        /// becomes the Top corners, minimum Y the Back corners and minimum X the Left corners.
        /// </summary>
        public double MinimumX;
        public double MaximumX;
        public double MinimumY;
        public double MaximumY;
        public double MinimumZ;
        public double MaximumZ;
        private RenderedFramedBox3D _RenderedFramedBox3D = new RenderedFramedBox3D();
        private RenderedTextMaterial _RenderedTextMaterial = new RenderedTextMaterial();
        private System.Windows.Media.SolidColorBrush _LabelTextBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);

        /// <summary>
        /// The field is readonly but not immutable, because SetClearSides replaces its Material1
        /// with the label material. This set and the green and cardboard sets are per instance, so
        /// each datum gets its own labeled face.
        /// </summary>
        public readonly RenderedMaterialSet ClearBoxSides =
          new RenderedMaterialSet("ClearSides",
                                  Color.FromArgb(0x90, 0xFF, 0xFF, 0xFF),
                                  Color.FromArgb(0x90, 0xCC, 0xCC, 0xCC),
                                  Color.FromArgb(0x90, 0xAA, 0xAA, 0xAA));

        private RenderedMaterialSet GreenBoxSides =
          new RenderedMaterialSet("GreenSides",
                                  Color.FromArgb(0xAA, 0x00, 0xFF, 0x00),
                                  Color.FromArgb(0xAA, 0x00, 0xCC, 0x00),
                                  Color.FromArgb(0xAA, 0x00, 0xAA, 0x00));

        private RenderedMaterialSet CardboardBoxSides =
          new RenderedMaterialSet("CardboardSides",
                                  Color.FromArgb(0xFF, 0xB0, 0x91, 0x6E),
                                  Color.FromArgb(0xFF, 0xA0, 0x81, 0x5E),
                                  Color.FromArgb(0xFF, 0x90, 0x71, 0x4E));

        /// <summary>
        /// Static, so every RenderedDatum3D shares the two frame sets. The Set...Sides methods only
        /// assign these sets and never modify them. Each frame set has four colors, while each box
        /// set has three.
        /// </summary>
        private static RenderedMaterialSet BrightFrameSides =
          new RenderedMaterialSet("BrightFrame",
                                  Color.FromArgb(0xFF, 0xDD, 0xDD, 0xDD),
                                  Color.FromArgb(0xFF, 0xBB, 0xBB, 0xBB),
                                  Color.FromArgb(0xFF, 0x99, 0x99, 0x99),
                                  Color.FromArgb(0xFF, 0x77, 0x77, 0x77));


        private static RenderedMaterialSet DarkFrameSides =
          new RenderedMaterialSet("DarkFrame",
                                  Color.FromArgb(0xFF, 0x70, 0x70, 0x70),
                                  Color.FromArgb(0xFF, 0x60, 0x60, 0x60),
                                  Color.FromArgb(0xFF, 0x50, 0x50, 0x50),
                                  Color.FromArgb(0xFF, 0x40, 0x40, 0x40));
        #endregion Instance Fields

        #region Constructors
        /// <summary>
        /// The font size is 0.2 times ROI SizeY, so an ROI with SizeY 50 gives a label 50 high in
        /// font size 10. The label's width and height match the ROI.
        /// </summary>
        public RenderedDatum3D(DatumInputs datumInputs, DatumResults datumResults)
        {
            _DatumInputs = datumInputs;
            _DatumResults = datumResults;
            _RenderedLatchedState = datumResults.LatchedState;
            _RenderedFramedBox3D.XMultiplier = -1;
            _RenderedFramedBox3D.YMultiplier = -1;
            _RenderedTextMaterial.TextLabel.Foreground = _LabelTextBrush;
            _RenderedTextMaterial.TextLabel.Content = _DatumInputs.ID;
            _RenderedTextMaterial.TextLabel.Width = _DatumInputs.ROI.SizeX;
            _RenderedTextMaterial.TextLabel.Height = _DatumInputs.ROI.SizeY;
            _RenderedTextMaterial.TextLabel.FontSize = 0.2 * _DatumInputs.ROI.SizeY;

        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// The label gets the set's Material1Brush as its background before Render, so the rendered
        /// Material shows the ID text on that face color. That material then replaces Material1,
        /// and each later call renders it from the brush again.
        /// </summary>
        public void SetClearSides()
        {
            _RenderedTextMaterial.TextLabel.Background = ClearBoxSides.Material1Brush;
            _RenderedTextMaterial.Render();
            ClearBoxSides.Material1 = _RenderedTextMaterial.Material;
            _RenderedFramedBox3D.BoxFaceMaterials = ClearBoxSides;
            _RenderedFramedBox3D.FrameFaceMaterials = BrightFrameSides;
        }

        public void SetGreenSides()
        {
            _RenderedTextMaterial.TextLabel.Background = GreenBoxSides.Material1Brush;
            _RenderedTextMaterial.Render();
            GreenBoxSides.Material1 = _RenderedTextMaterial.Material;
            _RenderedFramedBox3D.BoxFaceMaterials = GreenBoxSides;
            _RenderedFramedBox3D.FrameFaceMaterials = BrightFrameSides;
        }

        /// <summary>
        /// Unlike the clear and green variants, the cardboard box uses DarkFrameSides for its
        /// frame.
        /// </summary>
        public void SetCardboardSides()
        {
            _RenderedTextMaterial.TextLabel.Background = CardboardBoxSides.Material1Brush;
            _RenderedTextMaterial.Render();
            CardboardBoxSides.Material1 = _RenderedTextMaterial.Material;
            _RenderedFramedBox3D.BoxFaceMaterials = CardboardBoxSides;
            _RenderedFramedBox3D.FrameFaceMaterials = DarkFrameSides;
        }

        public void Render()
        {
            // Both model lists are cleared first, so calling Render again after a bounds or
            // material change replaces the models instead of adding to them.
            _RenderedFramedBox3D.ModelList.Clear();
            _ModelList.Clear();
            // For example, with X from 0 to 2, the Left corners take X 0 and the Right corners
            // take X 2. The same min/max pattern applies to Y for Back and Front, and to Z for Top
            // and Bottom.
            _RenderedFramedBox3D.SetTopBackLeft(MinimumX, MinimumY, MinimumZ);
            _RenderedFramedBox3D.SetTopBackRight(MaximumX, MinimumY, MinimumZ);
            _RenderedFramedBox3D.SetTopFrontRight(MaximumX, MaximumY, MinimumZ);
            _RenderedFramedBox3D.SetTopFrontLeft(MinimumX, MaximumY, MinimumZ);
            _RenderedFramedBox3D.SetBottomBackLeft(MinimumX, MinimumY, MaximumZ);
            _RenderedFramedBox3D.SetBottomBackRight(MaximumX, MinimumY, MaximumZ);
            _RenderedFramedBox3D.SetBottomFrontRight(MaximumX, MaximumY, MaximumZ);
            _RenderedFramedBox3D.SetBottomFrontLeft(MinimumX, MaximumY, MaximumZ);
            // All eight corners are set before the framed box renders. Its resulting models are
            // then appended through the base AddModels.
            _RenderedFramedBox3D.Render();
            AddModels(_RenderedFramedBox3D.ModelList);
        }
        #endregion Methods

        #region Properties

        public DatumInputs Inputs
        {
            get { return _DatumInputs; }
        }

        public DatumResults Results
        {
            get { return _DatumResults; }
        }

        /// <summary>
        /// Returns the snapshot from construction, not the current value of Results.LatchedState.
        /// </summary>
        public bool RenderedLatchState
        {
            get { return _RenderedLatchedState; }
        }

        #endregion Properties
    }
}
