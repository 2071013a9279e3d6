/*
 * Holds an IPv4 address or subnet mask as four separately bound octets, checks it by rules chosen
 * from its TextID, and sends it to the sensor as a dotted string when it has changed. Set loads
 * the sensor's dotted value and records it in _stringValPrev as the baseline. The octet setters
 * accept 0 to 255 and prompt views to re-read IsValid and IsWarning. Reading IsValid rebuilds
 * ErrorMessage, and reading IsWarning rebuilds WarningMessage through an optional callback.
 * SendToSensor and IsChanged both compare StringVal with the baseline.
 */
using System;
using System.Windows;

namespace TOF3DLibrary
{
    public class CInputIP : CInputData
    {
        /// <summary>
        /// Supplies the warning text for a value that passed validation; an empty string means no
        /// warning.
        /// </summary>
        public delegate string GetWarningMessageAction();
        private GetWarningMessageAction _getWarningMessageAction;

        public CInputIP(BannerCommandPort bannerCommandPort, string textID, int minProtocol,
            GetWarningMessageAction getWarningMessageAction = null)
            : base(bannerCommandPort, textID, minProtocol)
        {
            // May be null, in which case IsWarning is always false.
            _getWarningMessageAction = getWarningMessageAction;
         }

        public string ErrorMessage
        {
            get { return _ErrorMessage; }
            private set
            {
                _ErrorMessage = value;
                NotifyPropertyChanged("ErrorMessage");
            }
        }
        public string WarningMessage
        {
            get { return _WarningMessage; }
            private set
            {
                _WarningMessage = value;
                NotifyPropertyChanged("WarningMessage");
            }
        }

        ushort _Octal_1 = 0;
        ushort _Octal_2 = 0;
        ushort _Octal_3 = 0;
        ushort _Octal_4 = 0;
        public ushort Octal_1
        {
            get { return _Octal_1;}
            set
            {
                if (_Octal_1 != value)
                {
                    // A value above 255 is ignored without notice and the octet keeps its previous
                    // value.
                    if (value >= 0 && value <= 255)
                    {
                        _Octal_1 = value;
                        // IsValid and IsWarning are computed on each read, so they are notified
                        // here to make bound views run the checks again against the new octet.
                        NotifyPropertyChanged("IsValid");
                        NotifyPropertyChanged("IsWarning");
                        NotifyPropertyChanged("Octal_1");
                    }
                }
            }
        }
        public ushort Octal_2
        {
            get { return _Octal_2; }
            set
            {
                if (_Octal_2 != value)
                {
                    if (value >= 0 && value <= 255)
                    {
                        _Octal_2 = value;
                        NotifyPropertyChanged("IsValid");
                        NotifyPropertyChanged("IsWarning");
                        NotifyPropertyChanged("Octal_2");
                    }
                }
            }
        }
        public ushort Octal_3
        {
            get { return _Octal_3; }
            set
            {
                if (_Octal_3 != value)
                {
                    if (value >= 0 && value <= 255)
                    {
                        _Octal_3 = value;
                        NotifyPropertyChanged("IsValid");
                        NotifyPropertyChanged("IsWarning");
                        NotifyPropertyChanged("Octal_3");
                    }
                }
            }
        }
        public ushort Octal_4
        {
            get { return _Octal_4; }
            set
            {
                if (_Octal_4 != value)
                {
                    if (value >= 0 && value <= 255)
                    {
                        _Octal_4 = value;
                        NotifyPropertyChanged("IsValid");
                        NotifyPropertyChanged("IsWarning");
                        NotifyPropertyChanged("Octal_4");
                    }
                }
            }
        }

        public uint IntegerVal
        {
            // Packs the octets with Octal_1 as the most significant byte, e.g. octets 255, 255,
            // 255, 0 give 0xFFFFFF00.
            get { return ((uint)Octal_1 << 24) | ((uint)Octal_2 << 16) | ((uint)Octal_3 << 8) | Octal_4; }
        }

        public string StringVal
        {
            get { return string.Format("{0}.{1}.{2}.{3}", _Octal_1, _Octal_2, _Octal_3, _Octal_4); }
        }

        public override void Set(string value)
        {
            // Splits on dots and drops empty pieces. Fields are written directly, so the setters'
            // 0 to 255 check does not apply here; fewer than four pieces, or a piece ushort.Parse
            // rejects, throws.
            string[] tokens = value.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            _Octal_1 = ushort.Parse(tokens[0]);
            _Octal_2 = ushort.Parse(tokens[1]);
            _Octal_3 = ushort.Parse(tokens[2]);
            _Octal_4 = ushort.Parse(tokens[3]);
            NotifyPropertyChanged("Octal_1");
            NotifyPropertyChanged("Octal_2");
            NotifyPropertyChanged("Octal_3");
            NotifyPropertyChanged("Octal_4");
            NotifyPropertyChanged("StringVal");
            NotifyPropertyChanged("IsValid");
            NotifyPropertyChanged("IsWarning");
           // Marks the loaded value as already on the sensor, so SendToSensor sends nothing and
           // IsChanged is false until an octet changes.
           _stringValPrev = StringVal;
       }

        string _stringValPrev;
        public override void SendToSensor()
        {
            // Sends only when the value differs from the last one loaded or sent.
            if (_stringValPrev != StringVal)
            {
                SendToSensor(StringVal);
                _stringValPrev = StringVal;
            }
        }

        public bool IsValid
        {
            get
            {
                // Reading this property has side effects: it clears ErrorMessage, which raises a
                // notification, and fills it again when a rule fails.
                ErrorMessage = "";
                // SUBNET logic is different
                if (TextID == "SUBNET")
                {
                    // no 255.255.255.255 allowed
                    if (Octal_1 == 255 && Octal_2 == 255 && Octal_3 == 255 && Octal_4 == 255)
                    {
                        ErrorMessage += "All 255.255.255.255 not allowed";
                        return false;
                    }
                    // ones must be left of zeros
                    bool rightSideHasOne = false;
                    // Walks bits 0 through 30 upward from the least significant bit; once a set
                    // bit has been seen, any clear bit above it fails. Example: 0xFFFFFF00 has
                    // bits 0 to 7 clear and bits 8 to 30 set, so it passes; 0xFF00FF00 fails at
                    // bit 16, a clear bit above the set bit 8.
                    for (int ii = 0; ii < 31; ii++)
                    {
                        uint mask = (uint)(1 << ii);
                        bool isOne = ((IntegerVal & mask) != 0);
                        if (isOne)
                            rightSideHasOne = true;
                        else if (rightSideHasOne)
                        {
                            // a zero that is more significant than a one
                            ErrorMessage += "All set bits must be more significant than all unset bits, ie\n111111000000000000000 ok\n111101111111100000010 not ok";
                            return false;
                        }
                    }
                }
                else
                {
                    // Only 0...223 allowed on first octal
                    if (Octal_1 > 223)
                    {
                        ErrorMessage += "IP address byte 0 must be in the range 0...223";
                        return false;
                    }
                    // reserverd zero thing
                    if (Octal_1 == 127 && Octal_2 == 0 && Octal_3 == 0)
                    {
                        ErrorMessage += "IP addresses of 127.0.0.0 thru 127.0.0.255 are reserved for local host loopback";
                        return false;
                    }

                    // Only the IP TextID refuses an all-zero value; other non-subnet TextIDs
                    // accept it.
                    if (TextID == "IP")
                    {
                        // IP address must not be 0
                        if (IntegerVal == 0)
                        {
                            ErrorMessage += "All 0.0.0.0 not allowed";
                            return false;
                        }
                    }
                }
                return true;
            }
        }
        private string _ErrorMessage;

        public bool IsWarning
        {
            get
            {
                WarningMessage = "";
                // Warnings are looked for only on a valid value, and this read of IsValid also
                // refreshes ErrorMessage.
                if (IsValid)
                {
                    if (_getWarningMessageAction != null)
                    {
                        WarningMessage = _getWarningMessageAction();
                        if (WarningMessage.Length > 0)
                            return true;
                    }
                }
                return false;
            }
        }
        private string _WarningMessage;

        private bool _IsVisible = false;
        public bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                if (_IsVisible != value )
                {
                    _IsVisible = value;
                    NotifyPropertyChanged("IsVisible");
                 }
            }
        }

        /// <summary>
        /// True while the octets differ from the value last loaded by Set or sent by SendToSensor.
        /// </summary>
        public bool IsChanged
        {
            get { return _stringValPrev != StringVal; }
        }

     }
}
