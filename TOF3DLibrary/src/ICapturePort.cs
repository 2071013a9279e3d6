/*
 * Contract for a capture connection to a sensor. It connects by sensor IP, host IP and port
 * number, and disconnects with a flag for a normal request. It exposes connection state, frame
 * number, bytes received, current and previous receive times, and port info.
 */
using System.Net.Sockets;

namespace TOF3DLibrary
{
    public interface ICapturePort
    {
        void Connect(string sensorIPAddress, string hostIPAddress, int capturePortNumber);

        void Disconnect(bool normalDisconnectRequested);

        bool IsConnected { get; }

        int FrameNumber { get; }

        double CurrentReceiveTimeMsec { get; }

        int CurrentBytesReceived { get; }

        double PreviousReceiveTimeMsec { get; }

        CapturePortInfo PortInfo { get; }
    }
}
