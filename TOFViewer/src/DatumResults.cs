/*
 * Holds one datum's latest result and latched state, plus an annotation shape built from the ROI
 * when it is constructed.
 */
using System;
using System.Collections.Generic;
using TOF3DLibrary;

namespace TOFViewer
{
    public class DatumResults
    {
        private bool _LatchedState = false;

        public bool BaseState = false;

        public int Result = -1;

        public List<int> ResultHistoryList = new List<int>();
        public int DebounceOFFToON = -1;
        public int DebounceONtoOFF = -1;

        /// <summary>
        /// Field initialisers run before this body, so Annotations already exists here. Rectangles
        /// start at the centre minus half the size using integer division, e.g. CX 100 with SizeX
        /// 21 gives a left edge of 90. Circles use SizeX as the radius, and other ROI types get no
        /// Initialize call.
        /// </summary>
        public DatumResults(DatumROI roi)
        {
            if (roi.Type == ROIType.Rectangle2D)
            {
                this.Annotations.InitializeRectangle(roi.CX - (roi.SizeX / 2), roi.CY - (roi.SizeY / 2), roi.SizeX, roi.SizeY);
            }
            else if (roi.Type == ROIType.Circle2D)
            {
                this.Annotations.InitializeCircle(roi.CX, roi.CY, roi.SizeX);
            }
        }

        public bool LatchedState
        {
            get { return this._LatchedState; }
            set { this._LatchedState = value; }
        }

        public XYAnnotationMatrix Annotations = new XYAnnotationMatrix();
        public bool ShowAnnotations = true;
    }
}
