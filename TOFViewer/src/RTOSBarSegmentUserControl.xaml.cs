/*
 * A WPF bar gauge that shows counts as stacked steps. Initialize stores the titles and step
 * limits, Render sizes the maximum bar and fills the captions once from the control's Height, and
 * Update scales a live bar and a watermark marker to new counts. Update calls Render itself, but
 * both depend on Height being set and Initialize having run first; once _IsRendered is set, later
 * Initialize calls no longer change the layout.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for RTOSBarSegmentUserControl.xaml
    /// </summary>
    public partial class RTOSBarSegmentUserControl : UserControl
    {
        /// <summary>
        /// Pixels per step, fixed by the first Render; every later height and margin is a step
        /// count times this value.
        /// </summary>
        private double _SingleStepHeight;
        private int _AbsoluteMaximumSteps;
        private int _MaximumSteps;
        private int _LiveSteps;
        private int _WatermarkSteps;
        private bool _IsRendered;
        private string _Title1 = "";
        private string _Title2 = "";

        public RTOSBarSegmentUserControl()
        {
            InitializeComponent();
        }

        public void Initialize(string title1,
                               string title2,
                               int absoluteMaximumSteps,
                               int maximumSteps)
        {
            this._Title1 = title1;
            this._Title2 = title2;
            this._AbsoluteMaximumSteps = absoluteMaximumSteps;
            this._MaximumSteps = maximumSteps;
        }

        public void Render()
        {
            if (this._IsRendered) return;

            double mainHeight = this.Height;
            // 25 units of height are left out before dividing, e.g. Height 225 with 20 absolute
            // steps gives 10 per step.
            this._SingleStepHeight = (mainHeight - 25) / this._AbsoluteMaximumSteps;
            this._MaximumSegmentRectangle.Height = _MaximumSteps * this._SingleStepHeight;
            // The live bar starts a quarter step tall so it stays visible until the first Update
            // sets a real height.
            this._LiveSegementRectangle.Height = 0.25 * this._SingleStepHeight;
            this._WatermarkSegementRectangle.Margin = new Thickness(0, 0, 0, 10);
            // A bottom margin equal to the maximum bar's height lifts the label to that bar's top
            // edge.
            this._MaximumTextBlock.Margin = new Thickness(0, 0, 0, _MaximumSteps * this._SingleStepHeight);
            this._MaximumTextBlock.Text = _MaximumSteps.ToString();
            this._Title1TextBlock.Text = _Title1;
            this._Title2TextBlock.Text = _Title2;
            this._IsRendered = true;
        }

        public void Update(int liveSteps,
                           int watermarkSteps,
                           String toolTip)
        {
            Render();       // In case it hasn't been rendered yet
            this._LiveSteps = liveSteps;
            this._WatermarkSteps = watermarkSteps;
            // Both bars are clamped to the maximum, e.g. maximum 8, live 12, step 10 gives a
            // height of 80, while the value text below still shows 12.
            if (this._LiveSteps > this._MaximumSteps)
            {
                this._LiveSegementRectangle.Height = this._MaximumSteps * this._SingleStepHeight;
            }
            else
            {
                this._LiveSegementRectangle.Height = this._LiveSteps * this._SingleStepHeight;
            }
            // The watermark is placed by its bottom margin, not sized, so it marks a level rather
            // than filling up to it.
            if (this._WatermarkSteps > this._MaximumSteps)
            {
                this._WatermarkSegementRectangle.Margin = new Thickness(0, 0, 0, this._MaximumSteps * this._SingleStepHeight);
            }
            else
            {
                this._WatermarkSegementRectangle.Margin = new Thickness(0, 0, 0, this._WatermarkSteps * this._SingleStepHeight);
            }
            this._ValueTextBlock.Text = this._LiveSteps.ToString();
            this._MaximumSegmentRectangle.ToolTip = toolTip;
        }
    }
}
