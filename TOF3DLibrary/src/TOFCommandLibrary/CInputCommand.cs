/*
 * Commands sent to the sensor: CDoCommand sends "Do " followed by its text ID through the command
 * port's blocking call.
 */
using System;

namespace TOF3DLibrary
{
    public abstract class CInputCommand : CInput
    {
        public abstract bool SendToSensor();

        public CInputCommand(BannerCommandPort bannerCommandPort, string textID, int minProtocol)
            : base(bannerCommandPort, INPUT_TYPE.INPUT_COMMAND, textID, minProtocol)
        {
        }
    }

    public class CDoCommand : CInputCommand
    {
        public CDoCommand(BannerCommandPort bannerCommandPort, string textID, int minProtocol)
            : base(bannerCommandPort, textID, minProtocol)
        {
        }

        /// <summary>
        /// Returns false without sending when the item is unavailable or has no port; otherwise it
        /// returns ExeCmdBlock's result.
        /// </summary>
        public override bool SendToSensor()
        {
            if (IsAvailable == false || _BannerCommandPort == null)
                return false;

            String sendString = "Do " + _TextID;
            return _BannerCommandPort.ExeCmdBlock(sendString);
        }
    }
}
