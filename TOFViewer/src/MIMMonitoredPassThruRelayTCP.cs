/*
 * Runs a background TCP relay: it listens on a given address and port, accepts one connection, and
 * copies bytes between that connection and a client socket the caller already holds. StartRelay
 * resets the counters and starts the worker. StopRelay sets a shutdown flag, disposes the listener
 * to release a pending Accept, and waits until the worker clears IsRunning. While InhibitRelay is
 * true nothing is forwarded and the client socket is put in blocking mode; clearing it switches
 * that socket to non-blocking polling. Counters and flags are plain fields that the worker writes
 * and the caller reads.
 */
using System;
using System.Threading;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Windows;


namespace TOFViewer
{
    public class MIMMonitoredPassThruRelayTCP
    {
        private Thread _Thread = null;
        /// <summary>
        /// Set by StopRelay, cleared by StartRelay, and checked by the worker loop and by SendAll
        /// between send attempts.
        /// </summary>
        private bool _ThreadShutdownInitiated = false;
        public readonly int RelayPortNumber;
        private bool _IsRunning = false;
        private Socket _ServerConnectionSocket = null;
        private Socket _ServerRelaySocket = null;
        private Socket _ClientRelaySocket = null;
        /// <summary>
        /// TX counts bytes moved from the accepted connection to the client socket, and RX counts
        /// the reverse; StartRelay zeroes both.
        /// </summary>
        private int _TotalTXRelayBytes = 0;
        private int _TotalRXRelayBytes = 0;
        private bool _RelayEstablished = false;
        private string _ServerIPAddress = "";
        public static readonly int MAXIMUM_RELAY_BUFFER_SIZE = 100000;
        /// <summary>
        /// One buffer serves both directions, which works because each chunk is fully sent before
        /// the next Receive reuses it.
        /// </summary>
        private Byte[] _RelayBuffer = new Byte[MAXIMUM_RELAY_BUFFER_SIZE];
        /// <summary>
        /// Starts true, so nothing is forwarded until the caller sets InhibitRelay to false; the
        /// worker notices a change on its next pass.
        /// </summary>
        private bool _InhibitRelay = true;

        public MIMMonitoredPassThruRelayTCP(int relayPortNumber)
        {
            this.RelayPortNumber = relayPortNumber;
        }

        /// <summary>
        /// Returns false and changes nothing while a worker is running. It returns true before the
        /// listener is bound, so a bad address or a busy port shows only as IsRunning turning false
        /// later.
        /// </summary>
        public bool StartRelay(string serverIPAddress, Socket activeClientSocket)
        {
            if (IsRunning)
                return false;

            _RelayEstablished = false;
            _TotalTXRelayBytes = 0;
            _TotalRXRelayBytes = 0;
            _ServerIPAddress = serverIPAddress;
            _ClientRelaySocket = activeClientSocket;
            _ThreadShutdownInitiated = false;
            // Set before the thread starts, so a StopRelay right after this call still waits for
            // the worker.
            _IsRunning = true;
            _Thread = new Thread(() => ThreadBody());
            _Thread.Start();
            return true;
        }

        public void StopRelay()
        {
            if (_IsRunning)
            {
                _ThreadShutdownInitiated = true;
                // Disposing the listener makes a blocked Accept throw into the worker's catch; if
                // the listener does not exist yet, the flag check after Listen ends the worker
                // instead.
                if (_ServerConnectionSocket != null)
                    _ServerConnectionSocket.Dispose();

                while (_IsRunning)
                    Thread.Sleep(10);

                _RelayEstablished = false;
            }
        }

        public bool IsRunning
        {
            get { return _IsRunning; }
        }

        public bool IsRelayEstablished
        {
            get { return _RelayEstablished; }
        }

        public int TotalTXRelayBytes
        {
            get { return _TotalTXRelayBytes; }
        }

        public int TotalRXRelayBytes
        {
            get { return _TotalRXRelayBytes; }
        }

        public bool InhibitRelay
        {
            get { return _InhibitRelay; }
            set { _InhibitRelay = value; }
        }


        private void ThreadBody()
        {

            int receivedBytes = 0;
            bool PreviousInhibitStatus = InhibitRelay;

            try
            {
                IPEndPoint LocalAddress = new IPEndPoint(IPAddress.Parse(_ServerIPAddress), this.RelayPortNumber);

                _ServerConnectionSocket = new Socket(LocalAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                _ServerConnectionSocket.Bind(LocalAddress);
                _ServerConnectionSocket.Listen(10);

                // Handles a StopRelay that ran before the listener existed; the throw skips Accept
                // and goes straight to cleanup.
                if (_ThreadShutdownInitiated) throw new Exception("Self thrown exception");

                _ServerRelaySocket = _ServerConnectionSocket.Accept();
                _ServerRelaySocket.SendTimeout = 1000;
                // Non-blocking sockets make Receive throw when no data is waiting. The catch
                // blocks treat that as idle, and the 5 ms sleep at the end of the loop sets the
                // polling pace.
                _ServerRelaySocket.ReceiveTimeout = 5;
                _ServerRelaySocket.Blocking = false;

                if (_InhibitRelay)
                    _ClientRelaySocket.Blocking = true;
                else
                {
                    _ClientRelaySocket.SendTimeout = 1000;
                    _ClientRelaySocket.ReceiveTimeout = 5;
                    _ClientRelaySocket.Blocking = false;
                }

                _RelayEstablished = true;
                while (!_ThreadShutdownInitiated)
                {
                    // For example, when InhibitRelay goes from true to false, the client socket
                    // becomes non-blocking with the 1000 ms send and 5 ms receive timeouts before
                    // the first Receive on it.
                    if (_InhibitRelay != PreviousInhibitStatus)
                    {
                        if (_InhibitRelay)
                            _ClientRelaySocket.Blocking = true;
                        else
                        {
                            _ClientRelaySocket.SendTimeout = 1000;
                            _ClientRelaySocket.ReceiveTimeout = 5;
                            _ClientRelaySocket.Blocking = false;
                        }

                        PreviousInhibitStatus = _InhibitRelay;
                    }

                    if (!_InhibitRelay)
                    {
                        try
                        {
                            receivedBytes = _ServerRelaySocket.Receive(_RelayBuffer);

                            // Zero bytes means the peer closed its side, so the loop ends and
                            // cleanup runs.
                            if (receivedBytes > 0)
                            {
                                SendAll(_ClientRelaySocket, _RelayBuffer, receivedBytes);
                                _TotalTXRelayBytes += receivedBytes;
                            }
                            else
                                break;
                        }
                        catch (SocketException ex)
                        { // no data to read
                            // Both WouldBlock and TimedOut count as idle; any other error
                            // propagates to the outer catch and ends the relay.
                            if (ex.SocketErrorCode != SocketError.WouldBlock && ex.SocketErrorCode != SocketError.TimedOut)
                                throw;
                        }

                        try
                        {
                            receivedBytes = _ClientRelaySocket.Receive(_RelayBuffer);

                            if (receivedBytes > 0)
                            {
                                SendAll(_ServerRelaySocket, _RelayBuffer, receivedBytes);
                                _TotalRXRelayBytes += receivedBytes;
                            }
                            else
                                break;
                        }
                        catch (SocketException ex)
                        { // no data to read
                            if (ex.SocketErrorCode != SocketError.WouldBlock && ex.SocketErrorCode != SocketError.TimedOut)
                                throw;
                        }
                    }

                    Thread.Sleep(5);
                }
            }
            catch (Exception)
            {}

            // Cleanup runs when the loop ends on the flag, when a peer closes, and when an
            // exception escapes it.
            if (_ServerConnectionSocket != null)
            {
                _ServerConnectionSocket.Dispose();
                _ServerConnectionSocket = null;
            }

            if (_ServerRelaySocket != null)
            {
                // Shut down only if still connected; the socket is then dropped without Dispose,
                // and the caller's client socket is left as it is.
                if (_ServerRelaySocket.Connected)
                    _ServerRelaySocket.Shutdown(SocketShutdown.Both);
                _ServerRelaySocket = null;
            }

            // Cleared last, so StopRelay, which polls it, returns only after cleanup.
            _IsRunning = false;
            _RelayEstablished = false;
        }

        /// <summary>
        /// Repeats Send until count bytes are out, since a non-blocking Send may take only part:
        /// with count 5000 and a first Send of 3000, the next call sends 2000 from offset 3000.
        /// WouldBlock waits 1 ms and retries, other errors reach the caller, and a shutdown flag
        /// stops it early.
        /// </summary>
        private void SendAll(Socket socket, Byte[] buffer, int count)
        {
            int sent = 0;
            while (sent < count && !_ThreadShutdownInitiated)
            {
                try
                {
                    sent += socket.Send(buffer, sent, count - sent, SocketFlags.None);
                }
                catch (SocketException ex)
                {
                    if (ex.SocketErrorCode != SocketError.WouldBlock)
                        throw;
                    Thread.Sleep(1);
                }
            }
        }
    }
}
