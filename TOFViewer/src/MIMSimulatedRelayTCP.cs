/*
 * Acts as a TCP sink: a background worker listens on a given address and port, accepts one
 * connection, and reads and discards whatever that connection sends, without replying. StartRelay
 * launches the worker; StopRelay flags shutdown, disposes the listener and waits for IsRunning to
 * clear.
 */
using System;
using System.Threading;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Windows;

namespace TOFViewer
{
	public class MIMSimulatedRelayTCP
	{
        private Thread _Thread = null;
        private bool _ThreadShutdownInitiated = false;
        public readonly int RelayPortNumber;
        private bool _IsRunning = false;
        private Socket _ServerConnectionSocket = null;
        private Socket _ServerRelaySocket = null;
        /// <summary>
        /// StartRelay zeroes these, but nothing here increments them, so both stay 0.
        /// </summary>
        private int _TotalTXRelayBytes = 0;
        private int _TotalRXRelayBytes = 0;
        private bool _RelayEstablished = false;
        private string _ServerIPAddress = "";
        public static readonly int MAXIMUM_RELAY_BUFFER_SIZE = 100000;
        /// <summary>
        /// Scratch space only; each Receive overwrites it and nothing is forwarded.
        /// </summary>
        private Byte[] _RelayBuffer = new Byte[MAXIMUM_RELAY_BUFFER_SIZE];

        public MIMSimulatedRelayTCP(int relayPortNumber)
        {
            this.RelayPortNumber = relayPortNumber;
        }

        /// <summary>
        /// Returns false while a worker runs; otherwise it returns true before bind, so a bad
        /// address or a busy port shows only as IsRunning turning false.
        /// </summary>
        public bool StartRelay(string serverIPAddress)
        {
            if(IsRunning)
                return false;

            _RelayEstablished = false;
            _TotalTXRelayBytes = 0;
            _TotalRXRelayBytes = 0;
            _ServerIPAddress = serverIPAddress;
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
                // Makes a blocked Accept in the worker throw, so the worker can reach cleanup.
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

            try
            {
		        IPEndPoint LocalAddress = new IPEndPoint(IPAddress.Parse(_ServerIPAddress), this.RelayPortNumber);

                _ServerConnectionSocket = new Socket(LocalAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                _ServerConnectionSocket.Bind(LocalAddress);
                _ServerConnectionSocket.Listen(10);

                // Ends the worker early when StopRelay ran before the listener was assigned.
                if (_ThreadShutdownInitiated) throw new Exception("Self thrown exception");

                _ServerRelaySocket = _ServerConnectionSocket.Accept();

                _ServerRelaySocket.SendTimeout = 1000;
                _ServerRelaySocket.ReceiveTimeout = 5;
                _ServerRelaySocket.Blocking = false;

                _RelayEstablished = true;
                while (!_ThreadShutdownInitiated)
                {
                    try
                    {
                        // A return of 0 means the peer closed its side, which ends the loop.
                        if (_ServerRelaySocket.Receive(_RelayBuffer) == 0)  // read and dispose
                            break;
                    }
                    catch (SocketException ex)
                    { // no data to read
                        // Only WouldBlock counts as idle; any other error ends the worker through
                        // the outer catch.
                        if (ex.SocketErrorCode != SocketError.WouldBlock) throw;
                    }

                    // Reads at most one buffer per pass, so reads are paced at one Receive per 5
                    // ms sleep.
                    Thread.Sleep(5);
                }
            }
            catch (Exception)
            {}

            // Cleanup runs when the loop ends on the flag, when the peer closes, and when an
            // exception escapes it.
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

            // Cleared last, so StopRelay returns only after the sockets are released.
            _IsRunning = false;
            _RelayEstablished = false;
		}
	}
}
