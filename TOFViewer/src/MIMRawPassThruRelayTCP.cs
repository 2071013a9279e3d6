/*
 * Runs a background TCP relay that listens on a given address and port, accepts one connection,
 * then connects out itself to a client address on the same port number and copies bytes both ways.
 * StartRelay launches the worker; StopRelay flags shutdown, disposes the listener and waits for
 * IsRunning to clear. The worker polls both non-blocking sockets every 5 ms. It ends on the flag,
 * when either peer closes, or on any exception, and then shuts down both relay sockets.
 */
using System;
using System.Threading;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Windows;

namespace TOFViewer
{
	public class MIMRawPassThruRelayTCP
	{
        private Thread _Thread = null;
        private bool _ThreadShutdownInitiated = false;
        public readonly int RelayPortNumber;
        private bool _IsRunning = false;
        private Socket _ServerConnectionSocket = null;
        private Socket _ServerRelaySocket = null;
        /// <summary>
        /// Made by the worker after Accept rather than passed in, so cleanup shuts it down as well.
        /// </summary>
        private Socket _ClientRelaySocket = null;
        private int _TotalTXRelayBytes = 0;
        private int _TotalRXRelayBytes = 0;
        private bool _RelayEstablished = false;
        private string _ServerIPAddress = "";
        private string _ClientIPAddress = "";
        public static readonly int MAXIMUM_RELAY_BUFFER_SIZE = 100000;
        private Byte[] _RelayBuffer = new Byte[MAXIMUM_RELAY_BUFFER_SIZE];

        public MIMRawPassThruRelayTCP(int relayPortNumber)
        {
            this.RelayPortNumber = relayPortNumber;
        }

        /// <summary>
        /// Returns false if a worker is running; otherwise it returns true before any bind or
        /// connect, so failures show only as IsRunning going false.
        /// </summary>
        public bool StartRelay(string serverIPAddress, string clientIPAddress)
        {
            if(IsRunning)
                return false;

            _RelayEstablished = false;
            _TotalTXRelayBytes = 0;
            _TotalRXRelayBytes = 0;
            _ServerIPAddress = serverIPAddress;
            _ClientIPAddress = clientIPAddress;
            _ThreadShutdownInitiated = false;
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
                // Releases a blocked Accept in the worker by making it throw.
                if(_ServerConnectionSocket!=null)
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


		private void ThreadBody()
		{

            int receivedBytes = 0;

            try
            {
		        IPEndPoint LocalAddress = new IPEndPoint(IPAddress.Parse(_ServerIPAddress), this.RelayPortNumber);

                _ServerConnectionSocket = new Socket(LocalAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                _ServerConnectionSocket.Bind(LocalAddress);
                _ServerConnectionSocket.Listen(10);

                // Catches a StopRelay that ran before the listener was assigned.
                if (_ThreadShutdownInitiated) throw new Exception("Self thrown exception");

                _ServerRelaySocket = _ServerConnectionSocket.Accept();

                // The outbound connection is opened only after a peer has connected in; a failed
                // Connect throws to the outer catch and ends the relay, shutting down the accepted
                // connection.
                _ClientRelaySocket = new Socket(SocketType.Stream, ProtocolType.Tcp);
                _ClientRelaySocket.Connect(_ClientIPAddress, this.RelayPortNumber);

                _ServerRelaySocket.SendTimeout = 1000;
                _ServerRelaySocket.ReceiveTimeout = 5;
                // Non-blocking sockets make Receive throw when nothing is waiting. The catch
                // blocks treat that as idle.
                _ServerRelaySocket.Blocking = false;

                _ClientRelaySocket.SendTimeout = 1000;
                _ClientRelaySocket.ReceiveTimeout = 5;
                _ClientRelaySocket.Blocking = false;

                _RelayEstablished = true;
                while (!_ThreadShutdownInitiated)
                {
                    try
                    {
                        receivedBytes = _ServerRelaySocket.Receive(_RelayBuffer);

                        // Zero means that peer closed, which ends the loop for both directions.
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
                        // Only WouldBlock counts as idle here; any other code, TimedOut included,
                        // ends the relay through the outer catch.
                        if (ex.SocketErrorCode != SocketError.WouldBlock) throw;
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
                        if (ex.SocketErrorCode != SocketError.WouldBlock) throw;
                    }

                    // Each pass moves at most one buffer per direction and then sleeps, so the
                    // sleep sets the pace of the relay.
                    Thread.Sleep(5);
                }
            }
            catch (Exception)
            {}

            if(_ServerConnectionSocket != null)
            {
                _ServerConnectionSocket.Dispose();
                _ServerConnectionSocket = null;
            }

            if (_ServerRelaySocket != null)
            {
                if (_ServerRelaySocket.Connected)
                    _ServerRelaySocket.Shutdown(SocketShutdown.Both);
                _ServerRelaySocket = null;
            }

            // Relay sockets are shut down if still connected and then dropped without Dispose.
            if (_ClientRelaySocket != null)
            {
                if (_ClientRelaySocket.Connected)
                    _ClientRelaySocket.Shutdown(SocketShutdown.Both);
                _ClientRelaySocket = null;
            }

            // Cleared only after cleanup, which is what StopRelay waits for.
            _IsRunning = false;
            _RelayEstablished = false;
		}

        /// <summary>
        /// Sends until count bytes are out, since a non-blocking Send may accept only part;
        /// WouldBlock waits 1 ms and retries, other errors propagate, and a shutdown flag stops it
        /// early.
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
                    if (ex.SocketErrorCode != SocketError.WouldBlock) throw;
                    Thread.Sleep(1);
                }
            }
        }
	}
}
