/*
 * Contract for a sensor command connection: connect and disconnect, then change settings through
 * typed setters that each report success as a bool, or send manual-trigger and flow-teach actions.
 * IsConnected and IsBusy expose the port's state to callers before they issue commands.
 */
using System.Net.Sockets;

namespace TOF3DLibrary
{
    public interface ICommandPort
    {
        void Connect(string sensorIPAddress, string hostIPAddress, int capturePortNumber);

        void Disconnect();

        bool SetIntegrationTimeUsec(int timeUsec);
        bool SetIlluminationPowerPercent(int percent);
        bool SetIlluminationPreHeat(int value);
        bool SetIlluminationPreMix(int value);
        bool SetIlluminationPower(int percentage);
        bool SetIlluminationPOT(int value);
        bool SetIlluminationDAC(int value);
        bool SetDutyCycle(int value);
        bool SetDCSMode(int value);
        bool SetPhaseShift(int value);
        bool SetGainMode(int value);
        /// <summary>
        /// The focal length, pixel pitch and pitch, roll and yaw setters take double values; every
        /// other setter takes an int.
        /// </summary>
        bool SetFocalLength(double value);
        bool SetPixelPitchX(double value);
        bool SetPixelPitchY(double value);
        bool SetPitchDegrees(double value);
        bool SetRollDegrees(double value);
        bool SetYawDegrees(double value);
        bool SetFOVHeight(int value);
        /// <summary>
        /// Each Send...Change method picks between two modes with a bool flag, while the matching
        /// Set method takes the mode as an integer.
        /// </summary>
        bool SendPhaseShiftChange(bool IsDefault);
        bool SendTriggerModeChange(bool IsManual);
        bool SetTriggerMode(int modeValue);
        bool SendOutputModeChange(bool IsDefault);
        bool SetOutputMode(int modeValue);
        bool SetDiscreteOutputPolarity(int modeValue);
        bool SetFlowRoiMode(int modeValue);
        bool SetSurfaceFindLength(int modeValue);
        bool SetSurfaceFindAmplitude(int value);
        /// <summary>
        /// Actions with no argument, unlike the setters above.
        /// </summary>
        bool SendManualTrigger();
        bool SendFlowTeach();

        bool IsConnected { get; }

        bool IsBusy { get; }
    }
}
