/*
 * Enumerated input shown as a list of items, each pairing a sensor value with a display string.
 * Set maps a value received from the sensor to its display string and raises change notifications
 * without sending anything. Assigning Selected maps a display string back to its value and sends
 * that value.
 */
using System;
using System.Collections.Generic;

namespace TOF3DLibrary
{
    public class CInputEnum : CInputData
    {
        public class ComboBoxItem
        {
            public string 	EnumValue { get; set; }
            public string 	StringValue { get; set; }
            public string 	DisplayString { get; set; }

            public ComboBoxItem() { }
        }

        string						_DisplayString;

        public List<ComboBoxItem>	Items { get; set; }

        public string				Selected
        {
            get
            {
                return _DisplayString;
            }
            set
            {
                // Assigning the current string again sends nothing. A string that matches no item
                // is still stored, but nothing is sent; with duplicate display strings, the first
                // match wins.
                if (_DisplayString != value)
                {
                    _DisplayString = value;
                    foreach (var e in Items)
                    {
                        if (e.DisplayString == value)
                        {
                            SendToSensor(e.EnumValue);
                            return;
                        }
                    }
                }
            }
        }

        public CInputEnum(BannerCommandPort bannerCommandPort, string textID, int minProtocol, List<ComboBoxItem> items)
            : base(bannerCommandPort, textID, minProtocol)
        {
            Items = items;
        }

        /// <summary>
        /// A value with no matching item leaves Selected unchanged and raises no notification; with
        /// duplicates, the first match wins.
        /// </summary>
        public override void Set(String value)
        {
            foreach (var e in Items)
            {
                if (e.EnumValue == value)
                {
                    _DisplayString = e.DisplayString;

                    NotifyPropertyChanged("Selected");
                    NotifyPropertyChanged("IsAvailable");
                    return;
                }
            }
        }
    }
}
