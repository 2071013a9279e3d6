/*
 * Free-text input that remembers the last value read from the sensor, so IsChanged can tell
 * whether Value was edited since.
 */
using System;

namespace TOF3DLibrary
{
    public class CInputString : CInputData
    {
        string				_ValuePrev;
        public string		Value { get; set; }
        public bool		    IsChanged
        {
            get
            {
                return (_ValuePrev != Value);
            }
        }

        public CInputString(BannerCommandPort bannerCommandPort, string textID, int minProtocol)
            : base(bannerCommandPort, textID, minProtocol)
        {
        }

        /// <summary>
        /// Setting both fields makes IsChanged false until Value is edited again.
        /// </summary>
        public override void Set(String value)
        {
            Value = value;
            _ValuePrev = value;
            NotifyPropertyChanged("Value");
        }
        /// <summary>
        /// Sends Value wrapped in double quotes; _ValuePrev is not updated, so IsChanged stays true
        /// after sending.
        /// </summary>
        public override void SendToSensor()
        {
            SendToSensor("\"" + Value + "\"");
        }
    }
}
