/*
 * Holds a sensor field-of-view rectangle as left, top, width and height, keeps user edits within
 * minimum, maximum and alignment limits, and sends the rectangle back only when it differs from
 * what was last loaded or sent. Set parses the sensor's reply, makes it the baseline and may
 * replace the limits. The property setters check edits and set IsChanging. SendToSensor formats
 * the four values, sends them, records them as the new baseline and clears IsChanging. Moving Left
 * or Top keeps the far edge fixed by adjusting Width or Height, while changing Width or Height
 * leaves the origin where it is.
 */
using System;
using System.Windows;

namespace TOF3DLibrary
{
    public class CInputFOV : CInputData
    {
        // These have minimum and maximums, and alignment requirements
        private int _Left = 0;
        /// <summary>
        /// WidthMin and WidthMax bound the width and also the right edge: the Width setter refuses
        /// a request whose sum with Left passes WidthMax.
        /// </summary>
        public int WidthMin { get; private set; }
        public int WidthMax { get; private set; }
        /// <summary>
        /// Pixel step for Left and Width; the setters truncate a value to a multiple of it before
        /// checking the limits.
        /// </summary>
        private int WidthAlignment { get; set; }
        public int LeftMin { get; private set; }
        public int LeftMax { get; private set; }

        private int _Top = 0;
        public int HeightMin { get; private set; }
        public int HeightMax { get; private set; }
        private int HeightAlignment { get; set; }
        public int TopMin { get; private set; }
        public int TopMax { get; private set; }
 
        private int _Width;
        private int _Height;

        // These cannot be changed from the user interface
        private int MaxSizePx { get; set; }

        /// <summary>
        /// Becomes true on any edit that differs from the current value, even one that is refused,
        /// and stays true until SendToSensor runs.
        /// </summary>
        private bool _IsChanging = false;
        public bool IsChanging
        {
            get { return _IsChanging; }
            private set
            {
                if (_IsChanging != value)
                {
                    _IsChanging = value;
                    NotifyPropertyChanged("IsChanging");
                }
            }
        }

        /// <summary>
        /// Baseline of the values last received by Set or sent by SendToSensor; SendToSensor
        /// compares against these to decide whether anything needs sending.
        /// </summary>
        int _LeftPrev, _TopPrev, _WidthPrev, _HeightPrev;

        public int Left
        {
            get { return _Left; }
            set
            {
                // Round off to required granularity
                value = value - (value % WidthAlignment);

                // Example with Left 0, Width 288 and alignment 16: setting 37 truncates to 32,
                // newWidth is 288 - 32 + 0 = 256, 32 lies within 0..254 and 256 within 34..288, so
                // Left becomes 32.
                if (_Left != value)
                {
                    // Width shrinks by as much as Left grows, so Left + Width, the right edge,
                    // stays the same.
                    int newWidth = _Width - value + _Left;
                    if (value >= 0 && value <= WidthMax - WidthMin &&   // legal left value
                        newWidth >= WidthMin && newWidth <= WidthMax)   // legal with changed width
                    {
                        _Left = value;
                        _Width = newWidth;                      // changed because of changed left
                        NotifyPropertyChanged("Left");
                        NotifyPropertyChanged("Width");
                    }
                    // Set even when the new Left was refused; the stored Left and Width then keep
                    // their previous values.
                    IsChanging = true;
                }
             }
         }
        public int Width
        {
            get { return _Width; }
            set
            {
                if (_Width != value)
                {
                    // The truncated width must reach WidthMin, and the untruncated request plus
                    // Left must fit under WidthMax. With Left 32, a request of 250 becomes 240
                    // because 282 ≤ 288; a request of 40 truncates to 32, below 34, and is
                    // refused.
                    if (value - (value % WidthAlignment) >= WidthMin && value + _Left <= WidthMax)
                    {
                        _Width = value - (value % WidthAlignment);      // round off to required granularity
                    }
                    // Notified even when the request was refused, so bound views re-read the width
                    // that was kept.
                    NotifyPropertyChanged("Width");
                    IsChanging = true;
                }
            }
        }
        public int Top
        {
            get { return _Top; }
            set
            {
                // Round off to required granularity
                value = value - (value % HeightAlignment);

                if (_Top != value)
                {
                    // Same rule as Left on the vertical axis with HeightAlignment: with Top 0 and
                    // Height 224, setting 5 gives Top 4 and Height 224 - 4 = 220, keeping the
                    // bottom edge fixed.
                    int newHeight = _Height - value + _Top;
                    if (value >= 0 && value <= HeightMax - HeightMin &&     // legal top value
                        newHeight >= HeightMin && newHeight <= HeightMax)   // legal with changed height
                    {
                        _Top = value;
                        _Height = newHeight;            // changed because of changed top
                        NotifyPropertyChanged("Top");
                        NotifyPropertyChanged("Height");
                    }
                    IsChanging = true;
                }
            }
        }
        public int Height
        {
            get { return _Height; }
            set
            {
                if (_Height != value)
                {
                    // Same checks as Width, using HeightAlignment, HeightMin, HeightMax and Top.
                    if (value - (value % HeightAlignment) >= HeightMin && value + _Top <= HeightMax)
                    {
                        _Height = value - (value % HeightAlignment);      // round off to required granularity
                    }
                    NotifyPropertyChanged("Height");
                    IsChanging = true;
                }
            }
        }

        public CInputFOV(BannerCommandPort bannerCommandPort, string textID, int minProtocol)
            : base(bannerCommandPort, textID, minProtocol)
        {
            // Defaults that stay in force until Set receives the eleven-token reply carrying the
            // sensor's own limits.
            WidthMin = 34;
            WidthMax = 288;
            WidthAlignment = 16;
            LeftMin = 0;
            // Furthest Left can go while still leaving room for the minimum width.
            LeftMax = WidthMax - WidthMin;

            HeightMin = 26;
            HeightMax = 224;
            HeightAlignment = 2;
            TopMin = 0;
            TopMax = HeightMax - HeightMin;

            MaxSizePx = 0x10000;
        }

        public override void Set(string value)
        {
            // Expects space-separated integers: left, top, width, height, optionally followed by
            // width min, max and alignment, height min, max and alignment and a maximum size.
            // Fewer than four tokens or a non-integer token makes the indexing or int.Parse throw.
            // Values go straight into the fields without the setters' checks and become the
            // baseline, so an immediate SendToSensor sends nothing.
            string[] tokens = value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            _Left = int.Parse(tokens[0]);
            _Top = int.Parse(tokens[1]);
            _Width = int.Parse(tokens[2]);
            _Height = int.Parse(tokens[3]);
            _LeftPrev = _Left;
            _TopPrev = _Top;
            _WidthPrev = _Width;
            _HeightPrev = _Height;
            NotifyPropertyChanged("Left");
            NotifyPropertyChanged("Top");
            NotifyPropertyChanged("Width");
            NotifyPropertyChanged("Height");
            NotifyPropertyChanged("IsAvailable");

            // Limits are replaced only when exactly eleven tokens arrive; any other count keeps
            // the current ones.
            if (tokens.Length == 11)
            {
                WidthMin = int.Parse(tokens[4]);
                WidthMax = int.Parse(tokens[5]);
                WidthAlignment = int.Parse(tokens[6]);
                LeftMax = WidthMax - WidthMin;

                HeightMin = int.Parse(tokens[7]);
                HeightMax = int.Parse(tokens[8]);
                HeightAlignment = int.Parse(tokens[9]);
                TopMax = HeightMax - HeightMin;

                MaxSizePx = int.Parse(tokens[10]);

                NotifyPropertyChanged("WidthMin");
                NotifyPropertyChanged("WidthMax");
                NotifyPropertyChanged("LeftMax");
                NotifyPropertyChanged("HeightMin");
                NotifyPropertyChanged("HeightMax");
                NotifyPropertyChanged("TopMax");
            }
        }
         public override void SendToSensor()
       {
            // Skips the send when every field matches the baseline, but IsChanging is still
            // cleared below.
            if (_LeftPrev != _Left ||  _TopPrev != _Top ||  _WidthPrev != _Width ||  _HeightPrev != _Height )
            {
                string value = string.Format("{0} {1} {2} {3}", _Left, _Top, _Width, _Height);
                SendToSensor(value);

                _LeftPrev = _Left;
                _TopPrev = _Top;
                _WidthPrev = _Width;
                _HeightPrev = _Height;
            }
            IsChanging = false;
        }
    }
}
