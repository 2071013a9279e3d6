/*
 * Holds the display settings of the 3D view and saves or loads part of them as a binary file
 * behind a BinaryFileHeader. Each AutoInt32Limits gets default bounds from its field initializer,
 * and the other constructors then overwrite those bounds through Initialize. WriteHeader and
 * ReadHeader must stay in step: both handle the base header, then five min/max pairs for
 * amplitude, distance, X, Y and Z in that order, then 1024 padding bytes. DCSLimits and the flip,
 * filter, contour, heat-map and other display fields are not stored in the file.
 */
using System.IO;

namespace TOF3DLibrary
{
    public class DisplayParameters
    {
        public static readonly string FILE_HEADER_PREFIX = "*****TOF DISPLAY PARAMETERS****";
        public static readonly uint FILE_HEADER_MAX_VERSION = 1;
        public static readonly uint FILE_HEADER_SIZE = 1104;
        public BinaryFileHeader FileHeader = new BinaryFileHeader(DisplayParameters.FILE_HEADER_PREFIX, DisplayParameters.FILE_HEADER_MAX_VERSION, DisplayParameters.FILE_HEADER_SIZE);

        /// <summary>
        /// The third argument differs per limit: 20 for DCS and 25 for the others, while the copy
        /// and range constructors pass 10 for amplitude instead.
        /// </summary>
        public AutoInt32Limits DCSLimits = new AutoInt32Limits(-2048, 2048, 20);
        public AutoInt32Limits AmplitudeLimits = new AutoInt32Limits(1, 200000, 25);
        public AutoInt32Limits DistanceMMLimits = new AutoInt32Limits(1, 8000, 25);
        public AutoInt32Limits XMMLimits = new AutoInt32Limits(-10000, 10000, 25);
        public AutoInt32Limits YMMLimits = new AutoInt32Limits(-10000, 10000, 25);
        public AutoInt32Limits ZMMLimits = new AutoInt32Limits(1, 8000, 25);

        public bool HorizontalFlip;
        public bool VerticalFlip;
        public bool TemporalFilteringEnabled;
        public int TemporalFilteringDepth = 3;
        public bool VignetteRemovalEnabled;
        public bool DCStoAmpDistanceLUTEnabled;
        public int ContourOffset;

        public bool ShowHistogram = true;

        public int HeatMapStyle2D = 1;
        public int HeatMapStyle3D = 1;

        public int ContourStepSize = 50;
        public int ContourDecimationLevel = 3;

        public int DecimationLevel = 2;

        public bool ShowBackWall = true;

        public DisplayParameters()
        {
        }

        /// <summary>
        /// Copies only the minimum and maximum of each limit; the third Initialize argument is
        /// fixed per limit rather than taken from other. Every boolean and integer display field is
        /// copied, including ContourOverlay and Show3DCamera, which are declared at the end of the
        /// class.
        /// </summary>
        public DisplayParameters(DisplayParameters other)
        {
            this.DCSLimits.Initialize(other.DCSLimits.Minimum, other.DCSLimits.Maximum, 20);
            this.AmplitudeLimits.Initialize(other.AmplitudeLimits.Minimum, other.AmplitudeLimits.Maximum, 10);
            this.DistanceMMLimits.Initialize(other.DistanceMMLimits.Minimum, other.DistanceMMLimits.Maximum, 25);
            this.XMMLimits.Initialize(other.XMMLimits.Minimum, other.XMMLimits.Maximum, 25);
            this.YMMLimits.Initialize(other.YMMLimits.Minimum, other.YMMLimits.Maximum, 25);
            this.ZMMLimits.Initialize(other.ZMMLimits.Minimum, other.ZMMLimits.Maximum, 25);
            this.HorizontalFlip = other.HorizontalFlip;
            this.VerticalFlip = other.VerticalFlip;
            this.TemporalFilteringEnabled = other.TemporalFilteringEnabled;
            this.TemporalFilteringDepth = other.TemporalFilteringDepth;
            this.VignetteRemovalEnabled = other.VignetteRemovalEnabled;
            this.DCStoAmpDistanceLUTEnabled = other.DCStoAmpDistanceLUTEnabled;
            this.ContourOffset = other.ContourOffset;
            this.ShowHistogram = other.ShowHistogram;
            this.HeatMapStyle2D = other.HeatMapStyle2D;
            this.HeatMapStyle3D = other.HeatMapStyle3D;
            this.ContourStepSize = other.ContourStepSize;
            this.ContourDecimationLevel = other.ContourDecimationLevel;
            this.ContourOverlay = other.ContourOverlay;
            this.DecimationLevel = other.DecimationLevel;
            this.Show3DCamera = other.Show3DCamera;
            this.ShowBackWall = other.ShowBackWall;
        }

        /// <summary>
        /// Sets only the six limit ranges, so every other field keeps its initializer value, e.g.
        /// ShowHistogram true and DecimationLevel 2.
        /// </summary>
        public DisplayParameters(int dcsMinimum, int dcsMaximum, int amplitudeMinimum, int amplitudeMaximum, int distanceMinimumMM, int distanceMaximumMM, int xMinimumMM, int xMaximumMM, int yMinimumMM, int yMaximumMM, int zMinimumMM, int zMaximumMM)
        {
            this.DCSLimits.Initialize(dcsMinimum, dcsMaximum, 20);
            this.AmplitudeLimits.Initialize(amplitudeMinimum, amplitudeMaximum, 10);
            this.DistanceMMLimits.Initialize(distanceMinimumMM, distanceMaximumMM, 25);
            this.XMMLimits.Initialize(xMinimumMM, xMaximumMM, 25);
            this.YMMLimits.Initialize(yMinimumMM, yMaximumMM, 25);
            this.ZMMLimits.Initialize(zMinimumMM, zMaximumMM, 25);
        }

        public bool WriteHeader(BinaryWriter writer)
        {
            byte[] headerPadding = new byte[1024];

            // If the base header fails to write, false is returned before any limit is written.
            if (!this.FileHeader.WriteBaseHeader(writer))
            {
                return false;
            }
            // ReadHeader reads these values back with ReadInt32 in this same order, so adding or
            // reordering a field needs the same change in both methods.
            writer.Write(this.AmplitudeLimits.Minimum);
            writer.Write(this.AmplitudeLimits.Maximum);
            writer.Write(this.DistanceMMLimits.Minimum);
            writer.Write(this.DistanceMMLimits.Maximum);
            writer.Write(this.XMMLimits.Minimum);
            writer.Write(this.XMMLimits.Maximum);
            writer.Write(this.YMMLimits.Minimum);
            writer.Write(this.YMMLimits.Maximum);
            writer.Write(this.ZMMLimits.Minimum);
            writer.Write(this.ZMMLimits.Maximum);
            writer.Write(headerPadding, 0, 1024);
            return true;
        }

        public bool ReadHeader(BinaryReader reader)
        {
            byte[] headerPadding = new byte[1024];
            int min = 0;
            int max = 0;
            if (!this.FileHeader.ReadBaseHeader(reader))
            {
                return false;
            }
            // Version and size must both match exactly; on a mismatch false is returned, the base
            // header has already been consumed from the reader, and the limits are left unchanged.
            if (this.FileHeader.HeaderVersion != FILE_HEADER_MAX_VERSION)
            {
                return false;
            }
            if (this.FileHeader.HeaderSize != FILE_HEADER_SIZE)
            {
                return false;
            }
            min = reader.ReadInt32();
            max = reader.ReadInt32();
            // SetLimits gets 100 for amplitude and 300 for distance, X, Y and Z, plus true; these
            // differ from the values the constructors pass to Initialize.
            this.AmplitudeLimits.SetLimits(min, max, 100, true);
            min = reader.ReadInt32();
            max = reader.ReadInt32();
            this.DistanceMMLimits.SetLimits(min, max, 300, true);
            min = reader.ReadInt32();
            max = reader.ReadInt32();
            this.XMMLimits.SetLimits(min, max, 300, true);
            min = reader.ReadInt32();
            max = reader.ReadInt32();
            this.YMMLimits.SetLimits(min, max, 300, true);
            min = reader.ReadInt32();
            max = reader.ReadInt32();
            this.ZMMLimits.SetLimits(min, max, 300, true);
            // Reads the 1024 padding bytes so the reader is left positioned after the header.
            reader.Read(headerPadding, 0, 1024);
            return true;
        }

        public int ContourOverlay;
        public bool Show3DCamera;
    }
}
