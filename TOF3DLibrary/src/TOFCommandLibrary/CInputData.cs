/*
 * Base for inputs that hold a value: subclasses take the sensor's value through Set and send
 * values back as "Set <id> <value>".
 */
using System;

namespace TOF3DLibrary
{
    public abstract class CInputData : CInput
    {
        public abstract void Set(String value);
        public CInputData(BannerCommandPort bannerCommandPort, string textID, int minProtocol)
            : base(bannerCommandPort, INPUT_TYPE.INPUT_DATA, textID, minProtocol)
        {
        }

        /// <summary>
        /// Returns false without sending when the item is unavailable or has no port; the value is
        /// inserted exactly as given.
        /// </summary>
        public bool SendToSensor(String value)
        {
            if (IsAvailable == false || _BannerCommandPort == null)
                return false;

            String sendString = "Set " + _TextID + " " + value;
            return _BannerCommandPort.ExeCmdBlock(sendString);
        }
        public virtual void SendToSensor()
        {
        }
        
    }
}
