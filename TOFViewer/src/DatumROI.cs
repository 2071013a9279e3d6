/*
 * Plain ROI geometry: circles use SizeX as the radius, and rectangles span SizeX by SizeY centred
 * on CX, CY.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TOF3DLibrary;

namespace TOFViewer
{
    public class DatumROI
    {
        public ROIType Type = ROIType.Rectangle2D;

        // ROI detection parameters
        public int CX = 0;
        public int CY = 0;
        public int CZ = 0;
        public int SizeX = 0;
        public int SizeY = 0;
    }
}
