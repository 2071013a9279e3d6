/*
 * Checks firmware image headers on the client and pushes firmware images to sensors over TCP, one
 * thread per sensor. Callers queue entries with an address, port and payload, start them all, then
 * poll the static counters until the finished total equals the entry total; successes are counted
 * separately. Each entry's thread connects, sends a one-line text request naming the payload size
 * and CRC-32, waits for an OK line, sends the raw payload, waits for a second OK line, then
 * closes. Every failure path ends the thread with success false and finished true, and all the
 * static members share one list.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.IO;

namespace TOF3DLibrary
{
    /// <summary>
    /// This class is used to update TOF3D sensor firmware.
    /// </summary>
    public class TOFFirmwareUpdater
    {
        /// <summary>
        /// This static helper method is a client-side check that isn't exactly what you might expect
        /// because a sensor's firmware cannot be pre-validated as suitable to be in the flash memory chip
        /// until it is uploaded to the sensor. So, this method tests nothing against the physical sensor.
        /// While this is a bummer, a firmware upload activity does return the string representation of the
        /// firmware version in a success message.
        /// </summary>
        /// <param name="bytes">the bytes of the firmware file image</param>
        /// <param name="location">a string that identifies which flash area on the sensor to send the file to</param>
        /// <param name="versionString">returned string version for firmware file suitable for /FWUPDATE or /BOOTLOADER</param>
        public static bool ValidateFirmwareFile(byte[] bytes, string location, ref string versionString)
        {
            // ToUpper makes the location match case-insensitive, so "fwupdate" takes this branch
            // too. Any location other than the two handled here falls through to return true
            // without reading the bytes, and leaves versionString as the caller passed it.
            if (location.ToUpper() == "FWUPDATE")
            {
                // The first twelve bytes are read as six little-endian ushorts; for example the
                // leading bytes 05 82 read as 0x8205. An image shorter than twelve bytes makes
                // ReadUInt16 throw EndOfStreamException, which is not caught here.
                BinaryReader br = new BinaryReader(new MemoryStream(bytes) { Position = 0 });
                ushort DeviceModel_u16 = br.ReadUInt16();
                ushort CompatibilityVersion_u16 = br.ReadUInt16();
                ushort FirmwareUpdateHeaderByteLength_u16 = br.ReadUInt16();
                ushort BuildNumber_u16 = br.ReadUInt16();
                ushort Iteration_u16 = br.ReadUInt16();
                ushort Characterization_u16 = br.ReadUInt16();

                // DeviceModel of 33285. CompatibilityVersion of 0 or 1. FirmwareUpdateHeaderByteLength of 40.
                if (DeviceModel_u16 == 0x8205 && CompatibilityVersion_u16 <= 1 && FirmwareUpdateHeaderByteLength_u16 == 40)
                {
                    // The version is printed in the reverse of header order: Characterization 2,
                    // Iteration 5 and BuildNumber 17 give "2.5.17".
                    versionString = Characterization_u16.ToString() + "." + Iteration_u16.ToString() + "." + BuildNumber_u16.ToString();
                    return true;
                }

                // A header that fails any of the three checks returns false and leaves
                // versionString unchanged.
                return false;
            }
            else if (location.ToUpper() == "BOOTLOADER")
            {
                // This uses the same twelve-byte little-endian layout as the firmware branch, but
                // the last three words hold bootloader version fields.
                BinaryReader br = new BinaryReader(new MemoryStream(bytes) { Position = 0 });
                ushort DeviceModel_u16 = br.ReadUInt16();
                ushort CompatibilityVersion_u16 = br.ReadUInt16();
                ushort FirmwareUpdateHeaderByteLength_u16 = br.ReadUInt16();
                ushort BootloaderVersion_u16 = br.ReadUInt16();
                ushort SPYDERMK_bl_u16 = br.ReadUInt16();
                ushort SPYDERMX_bl_u16 = br.ReadUInt16();

                // DeviceModel of 33287. CompatibilityVersion of 0 or 1. FirmwareUpdateHeaderByteLength of 40.
                if (DeviceModel_u16 == 0x8207 && CompatibilityVersion_u16 <= 1 && FirmwareUpdateHeaderByteLength_u16 == 40)
                {
                    // Again the last field comes first: BootloaderVersion 3, SPYDERMK_bl 4 and
                    // SPYDERMX_bl 5 give "5.4.3".
                    versionString = SPYDERMX_bl_u16.ToString() + "." + SPYDERMK_bl_u16.ToString() + "." + BootloaderVersion_u16.ToString();
                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Every static member below shares this list. Entries stay in it after they finish until
        /// ClearFirmwareUpdateEntries is called, so the totals count all entries added since the
        /// last clear.
        /// </summary>
        static List<TOFFirmwareUpdateThread> _FirmwareUpdateEntries = new List<TOFFirmwareUpdateThread>();

        public static void AddFirmwareUpdateEntry(string ipAddress, int portNumber, byte[] firmwarePayloadBytes)
        {
            // This only creates the entry; no connection is made until
            // StartAllFirmwareUpdateEntries runs it. The constructor does not store threadID.
            _FirmwareUpdateEntries.Add(new TOFFirmwareUpdateThread("FWUpdateThread", ipAddress, portNumber, firmwarePayloadBytes));
        }

        public static void StartAllFirmwareUpdateEntries()
        {
            // Each Run call starts its own thread and returns at once, so sensors are updated in
            // parallel and this method does not wait for any of them.
            foreach (TOFFirmwareUpdateThread thread in _FirmwareUpdateEntries)
            {
                thread.Run();
            }
        }

        public static void ClearFirmwareUpdateEntries()
        {
            _FirmwareUpdateEntries.Clear();
        }

        public static int TotalFirmwareUpdateEntries
        {
            get { return _FirmwareUpdateEntries.Count; }
        }

        /// <summary>
        /// Comparing this with TotalFirmwareUpdateEntries tells the caller when every started entry
        /// has ended, whether it passed or failed.
        /// </summary>
        public static int TotalFinishedFirmwareUpdates
        {
            get
            {
                int finishedCount = 0;
                foreach (TOFFirmwareUpdateThread thread in _FirmwareUpdateEntries)
                {
                    if (thread.OperationFinished) finishedCount++;
                }
                return finishedCount;
            }
        }

        /// <summary>
        /// A thread sets success only on its last step, just before it sets finished; no failure
        /// path sets it true.
        /// </summary>
        public static int TotalSuccessFirmwareUpdates
        {
            get
            {
                int successCount = 0;
                foreach (TOFFirmwareUpdateThread thread in _FirmwareUpdateEntries)
                {
                    if (thread.OperationSuccess) successCount++;
                }
                return successCount;
            }
        }


        /// <summary>
        /// Runs one upload to one sensor on its own thread and reports the outcome through two
        /// flags that start false and are written only by that thread. OperationFinished turning
        /// true marks the end of the socket work.
        /// </summary>
        public class TOFFirmwareUpdateThread
        {
            /// <summary>
            /// These static values are read when an entry is constructed, into keepAliveValues and
            /// the size of _RxBuffer, so changing them later affects only entries created
            /// afterwards.
            /// </summary>
            public static uint KEEP_ALIVE_ACTIVITY_TIMEOUT_MSEC = 10000;
            public static uint KEEP_ALIVE_INTERVAL_MSEC = 6000;
            public static int MAXIMUM_BUFFER_LENGTH = 1000;

            string _IPAddress = "";
            Thread _Thread;
            bool _OperationFinished = false;
            bool _OperationSuccess = false;
            Socket _Socket;
            int _PortNumber;
            byte[] _RxBuffer = new byte[MAXIMUM_BUFFER_LENGTH];
            SocketError socketErrorCode;
            int bytesSent;
            int bytesReceived;

            /// <summary>
            /// Twelve bytes holding three little-endian uints in the layout the Windows keep-alive
            /// IOControl expects: an on/off flag, the idle time before the first probe, and the
            /// interval between probes, both in milliseconds.
            /// </summary>
            byte[] keepAliveValues = new byte[12];
            byte[] _FirmwarePayloadBytes;

            public TOFFirmwareUpdateThread(string threadID, string ipAddress, int portNumber, byte[] firmwarePayloadBytes)
            {
                BinaryWriter bw = new BinaryWriter(new MemoryStream(keepAliveValues, 0, 12));
                // Convert.ToUInt32(true) is 1, which switches keep-alive on; with the defaults the
                // block reads 1, 10000, 6000.
                bw.Write(Convert.ToUInt32(true));
                bw.Write(KEEP_ALIVE_ACTIVITY_TIMEOUT_MSEC);
                bw.Write(KEEP_ALIVE_INTERVAL_MSEC);

                _IPAddress = ipAddress;
                _PortNumber = portNumber;
                _FirmwarePayloadBytes = firmwarePayloadBytes;
            }

            public void Run()
            {
                // A new Thread is a foreground thread by default, so the process stays alive until
                // this upload ends.
                _Thread = new Thread(new ThreadStart(() => { ThreadBody(); }));
                _Thread.Start();
            }

            public bool OperationFinished
            {
                get { return _OperationFinished; }
            }

            public bool OperationSuccess
            {
                get { return _OperationSuccess; }
            }

            private void ThreadBody()
            {
                // create a new socket
                _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Each Receive below reads into _RxBuffer, which has this same length.
                _Socket.ReceiveBufferSize = MAXIMUM_BUFFER_LENGTH;
                // With linger off, Close returns at once rather than blocking to flush unsent
                // data.
                _Socket.LingerState = new LingerOption(false, 0);

                // With a debugger attached, keep-alive is switched off entirely; otherwise the
                // twelve-byte settings built in the constructor are applied to this socket.
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    _Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, false);
                }
                else
                {
                    _Socket.IOControl(IOControlCode.KeepAliveValues, keepAliveValues, null);
                }

                // A blocking Receive that waits more than 15 seconds throws SocketException, and
                // the catch blocks below turn that into a failed result.
                _Socket.SendTimeout = 15 * 1000;
                _Socket.ReceiveTimeout = 15 * 1000;

                // attempt to connect to device over socket
                try
                {
                    // IPAddress.Parse throws on a malformed address string, and that lands in the
                    // same catch as a refused or timed-out connect.
                    _Socket.Connect(IPAddress.Parse(_IPAddress), _PortNumber);
                }

                catch (Exception)
                {
                    if (_Socket.Connected)
                    {
                        _Socket.Shutdown(SocketShutdown.Both);
                    }

                    _OperationSuccess = false;
                    _OperationFinished = true;
                    return;
                }

                // send upload request header
                uint crc32 = BannerCommandPort.GetCRC32(_FirmwarePayloadBytes, (uint)(_FirmwarePayloadBytes.Length));

                // The request is one text line. For a 1024-byte payload with CRC-32 305419896 it
                // reads "Upload FWUPDATE 1024 305419896" followed by Environment.NewLine. The
                // target area here is always FWUPDATE, whatever image was queued.
                string firmwareUpdateHeader = "Upload ";
                firmwareUpdateHeader += "FWUPDATE";
                firmwareUpdateHeader += " ";
                firmwareUpdateHeader += _FirmwarePayloadBytes.Length.ToString();
                firmwareUpdateHeader += " ";
                firmwareUpdateHeader += crc32.ToString();
                firmwareUpdateHeader += Environment.NewLine;

                try
                {
                    // convert text message to bytes
                    byte[] payload = Encoding.UTF8.GetBytes(firmwareUpdateHeader);

                    // send request
                    bytesSent = _Socket.Send(payload, 0, payload.Length, SocketFlags.None, out socketErrorCode);

                    // This Send overload reports socket errors through socketErrorCode instead of
                    // throwing, so a short or zero count is the failure signal checked here.
                    if (bytesSent != payload.Length)
                    {
                        _Socket.Shutdown(SocketShutdown.Both);
                        _Socket.Close();

                        _OperationSuccess = false;
                        _OperationFinished = true;
                        return;
                    }          
                }
                catch (Exception)
                {
                    try
                    {
                        _Socket.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception)
                    {
                    }
                    _Socket.Close();

                    _OperationSuccess = false;
                    _OperationFinished = true;
                    return;
                }

                try
                {
                    // Only one Receive call is made for the reply. It must be at least four bytes
                    // and start with O, K, CR, LF; anything after those bytes is ignored.
                    bytesReceived = _Socket.Receive(_RxBuffer, SocketFlags.None);

                    if (bytesReceived < 4)
                    {
                        _Socket.Shutdown(SocketShutdown.Both);
                        _Socket.Close();

                        _OperationSuccess = false;
                        _OperationFinished = true;
                        return;
                    }

                    if (_RxBuffer[0] != (byte)(('O')) ||
                        _RxBuffer[1] != (byte)(('K')) ||
                        _RxBuffer[2] != (byte)(('\r')) ||
                        _RxBuffer[3] != (byte)(('\n')))
                    {
                        _Socket.Shutdown(SocketShutdown.Both);
                        _Socket.Close();

                        _OperationSuccess = false;
                        _OperationFinished = true;
                        return;
                    }
                }
                catch (Exception)
                {
                    try
                    {
                        _Socket.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception)
                    {
                    }
                    _Socket.Close();

                    _OperationSuccess = false;
                    _OperationFinished = true;
                    return;
                }

                try
                {
                    // The payload is sent only after the first OK, so the sensor has answered the
                    // size and CRC line before any image bytes arrive. The whole image goes in a
                    // single Send call, checked the same way as the header.
                    bytesSent = _Socket.Send(_FirmwarePayloadBytes, 0, _FirmwarePayloadBytes.Length, SocketFlags.None, out socketErrorCode);

                    if (bytesSent != _FirmwarePayloadBytes.Length)
                    {
                        _Socket.Shutdown(SocketShutdown.Both);
                        _Socket.Close();

                        _OperationSuccess = false;
                        _OperationFinished = true;
                        return;
                    }
                }
                catch (Exception)
                {
                    try
                    {
                        _Socket.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception)
                    {
                    }
                    _Socket.Close();

                    _OperationSuccess = false;
                    _OperationFinished = true;
                    return;
                }

                try
                {
                    // The second reply is read into the same buffer, overwriting the first. It is
                    // the last check before the entry counts as a success.
                    bytesReceived = _Socket.Receive(_RxBuffer, SocketFlags.None);

                    if (bytesReceived < 4)
                    {
                        _Socket.Shutdown(SocketShutdown.Both);
                        _Socket.Close();

                        _OperationSuccess = false;
                        _OperationFinished = true;
                        return;
                    }

                    if (_RxBuffer[0] != (byte)(('O')) ||
                        _RxBuffer[1] != (byte)(('K')) ||
                        _RxBuffer[2] != (byte)(('\r')) ||
                        _RxBuffer[3] != (byte)(('\n')))
                    {
                        _Socket.Shutdown(SocketShutdown.Both);
                        _Socket.Close();

                        _OperationSuccess = false;
                        _OperationFinished = true;
                        return;
                    }
                }
                catch (Exception)
                {
                    try
                    {
                        _Socket.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception)
                    {
                    }
                    _Socket.Close();

                    _OperationSuccess = false;
                    _OperationFinished = true;
                    return;
                }

                // On the normal close path the socket is shut down and closed if it is still
                // connected, then dropped. Errors while closing are swallowed and do not change
                // the success result.
                if (_Socket != null)
                {
                    if (_Socket.Connected)
                    {
                        try
                        {
                            _Socket.Shutdown(SocketShutdown.Both);
                            _Socket.Close();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    _Socket = null;
                }

                // This is reached only when both OK replies were seen and the full payload count
                // was sent.
                _OperationSuccess = true;
                _OperationFinished = true;
            }
        }
    }
}
