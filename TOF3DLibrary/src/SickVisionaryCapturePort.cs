/*
 * Receives framed data from a sensor over a TCP socket and hands out the data block of each
 * complete frame. Connect starts an asynchronous connect, and its result is reported through the
 * Updated event. StartReceiveExportedData then begins one frame, and OnSocketReceiveExportedData
 * re-arms itself until an 8-byte prefix and the payload it announces are in _RXBuffer. The
 * payload's data block is copied into _RXDataBuffer under _DataLock and DATA_EXPORT_COMPLETED is
 * raised, after which ReadData copies that block out. A failure while receiving or parsing aborts
 * the frame in _PortInfo and raises DISCONNECTED.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Threading;
using TOF3DLibrary;

namespace TOF3DLibrary
  {
  public class SickVisionaryCapturePort : ICapturePort
    {
    public event EventHandler<CommandPortEventArgs> Updated;
    private Socket _Socket = null;
    private IPEndPoint _RemoteEndPoint = null;

    private CapturePortInfo _PortInfo = new CapturePortInfo();

    /// <summary>
    /// Both buffers have this size, and the prefix check rejects any frame whose announced length
    /// would not fit after the 8-byte prefix.
    /// </summary>
    private static readonly int MAX_RX_BUFFER_LENGTH = 500000;
    private byte[] _RXBuffer = new byte[MAX_RX_BUFFER_LENGTH];
    private int _RXBufferLength = 0;
    private readonly MemoryStream _RXBufferStream;
    private readonly BinaryReader _RXBufferReader;
    /// <summary>
    /// These two counts drive the receive state machine: a payload count of zero means the prefix
    /// is still being read or has not been parsed yet.
    /// </summary>
    private int _RXPrefixByteCount = 0;
    private int _RXPayloadByteCount = 0;

    /// <summary>
    /// Holds only the data block of the last complete frame; it is overwritten under _DataLock and
    /// read by ReadData and by DATA_EXPORT_COMPLETED handlers.
    /// </summary>
    private byte[] _RXDataBuffer = new byte[MAX_RX_BUFFER_LENGTH];
    private int _RXDataLength = 0;
    private readonly MemoryStream _RXDataStream;
    private readonly BinaryReader _RXDataReader;

    /// <summary>
    /// Times each frame from its first received bytes to its completion or failure, and the result
    /// is kept in _PreviousReceiveTimeMsec.
    /// </summary>
    private Stopwatch _ReceiveStopWatch = new Stopwatch();
    private double _PreviousReceiveTimeMsec = 0;
    private int _PreviousBytesReceived = 0;

    private readonly object _DataLock = new object();

    private int _FrameNumber = 0;

    public static readonly int DEFAULT_PORT_NUMBER = 50010;

    public SickVisionaryCapturePort()
      {
      // The readers wrap the fixed buffers, so parsing only repositions the streams instead of
      // allocating anything per frame.
      _RXBufferStream = new MemoryStream(_RXBuffer, 0, MAX_RX_BUFFER_LENGTH);
      _RXBufferReader = new BinaryReader(_RXBufferStream);

      _RXDataStream = new MemoryStream(_RXDataBuffer, 0, MAX_RX_BUFFER_LENGTH);
      _RXDataReader = new BinaryReader(_RXDataStream);
      }

    private void FireEvent_StateUpdated(CommandPortEventType eventType)
      {
      // Copying the delegate to a local means an unsubscribe on another thread between the null
      // check and the call cannot null it. Event types other than the four handled here raise
      // nothing.
      EventHandler<CommandPortEventArgs> handler = Updated;

      if (handler != null)
        {
        if (eventType == CommandPortEventType.DATA_EXPORT_COMPLETED)
          {
          const ushort EVENT_Q_BUF_LEN = 1000;
          // Handlers receive the shared _RXDataBuffer with the current data length, and its
          // contents are replaced when the next frame completes.
          handler(this, new CommandPortEventArgs(eventType, _RXDataBuffer, _RXDataLength, EVENT_Q_BUF_LEN));
          }
        else if (eventType == CommandPortEventType.CONNECTED || eventType == CommandPortEventType.CONNECTION_FAILED ||
          eventType == CommandPortEventType.DISCONNECTED)
          {
          handler(this, new CommandPortEventArgs(eventType));
          }
        }
      }

    // Functions
    public void Connect(string sensorIPAddress, string hostIPAddress, int capturePortNumber)
      {
      _RemoteEndPoint = new IPEndPoint(IPAddress.Parse(sensorIPAddress), capturePortNumber);
      _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
      _Socket.ReceiveBufferSize = MAX_RX_BUFFER_LENGTH;
      // Turns linger on with a 3-second timeout, so closing the socket waits up to that long for
      // unsent data.
      _Socket.LingerState = new LingerOption(true, 3);
      // Frame counting restarts with each new connection. The connect finishes in
      // OnSocketConnectCallback.
      _FrameNumber = 0;
      // connect to remote endpoint
      _Socket.BeginConnect(_RemoteEndPoint, new AsyncCallback(OnSocketConnectCallback), _Socket);
      }

    public void StartReceiveExportedData()
      {

      // Connect must have been called first, since _Socket is dereferenced here. If the connection
      // is down, no receive is started and nothing is reported.
      if (!_Socket.Connected)
        {
        return;
        }
      _RXBufferLength = 0;
      // Each frame begins by requesting exactly the 8-byte prefix, so the payload length is known
      // before more is read. After a complete frame no further receive is issued, and the next
      // frame starts only when this method is called again.
      _RXPrefixByteCount = 8;
      _RXPayloadByteCount = 0;
      _PortInfo.OpenFrame();
      _Socket.BeginReceive(_RXBuffer, 0, _RXPrefixByteCount, SocketFlags.None, new AsyncCallback(OnSocketReceiveExportedData), _Socket);
      }

    public void Disconnect(bool normalDisconnectRequested = false)
      {
      if (_Socket != null)
        {
        // After shutdown and dispose, setting _Socket to null makes later calls do nothing and
        // makes IsConnected return false.
        _Socket.Shutdown(SocketShutdown.Both);
        _Socket.Dispose();
        _Socket = null;
        }
      }

    /********************************************/

    private void OnSocketConnectCallback(IAsyncResult ar)
      {
      try
        {
        // Checks the socket passed as the async state. On failure the socket is torn down before
        // CONNECTION_FAILED is raised.
        if (((Socket)ar.AsyncState).Connected == false)
          {
          Disconnect();
          FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
          return;
          }
        FireEvent_StateUpdated(CommandPortEventType.CONNECTED);
        }
      catch (Exception)
        {
        FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
        }
      }

    private void OnSocketReceiveExportedData(IAsyncResult ar)
      {
      try
        {
        Socket s = (Socket)ar.AsyncState;
        int BytelengthReceived = 0;

        BytelengthReceived = s.EndReceive(ar);

        // Zero bytes means the peer closed the connection, which the else branch below handles.
        if (BytelengthReceived > 0)
          {
          // The stopwatch is stopped at the end of every frame, so this restarts timing at the
          // first bytes of each new frame.
          if (!_ReceiveStopWatch.IsRunning)
            {
            _ReceiveStopWatch.Restart();
            }

          _RXBufferLength += BytelengthReceived;

          // see if we do not yet have the prefix (8 bytes)
          if (_RXBufferLength < _RXPrefixByteCount)
            {
            // With only part of the prefix, ask for just the missing prefix bytes and append them
            // after those already received.
            s.BeginReceive(_RXBuffer, _RXBufferLength, _RXPrefixByteCount - _RXBufferLength, SocketFlags.None,
              new AsyncCallback(OnSocketReceiveExportedData), _Socket);
            }
          else if ((_RXBufferLength >= _RXPrefixByteCount) && (_RXPayloadByteCount == 0))
            {
            // determine the payload byte count
            UInt32 messageLength = 0;
            // READ THE PREFIX//
            _RXBufferStream.Position = 0;
            // The prefix holds a 32-bit marker and a 32-bit length. A wrong marker, or a length of
            // at least MAX_RX_BUFFER_LENGTH minus 8 (499992), abandons the frame.
            UInt32 magicNumber = _RXBufferReader.ReadUInt32BigEndian();
            messageLength = _RXBufferReader.ReadUInt32BigEndian();
            
            // verify the magic number and that the message fits into the receive buffer
            if ((magicNumber != 0x02020202) || (messageLength >= MAX_RX_BUFFER_LENGTH - _RXPrefixByteCount))
              {
              _ReceiveStopWatch.Stop();
              _PreviousReceiveTimeMsec = _ReceiveStopWatch.ElapsedMilliseconds;
              _PreviousBytesReceived = _RXBufferLength;

              _PortInfo.AbortFrame();
              FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
              return;
              }

            // One byte more than the announced length is read. For example, a length of 1000 makes
            // the frame complete at 8 + 1001 = 1009 bytes in _RXBuffer.
            messageLength += 1;

            // store the payload byte count
            _RXPayloadByteCount = Convert.ToInt32(messageLength);
            // receive the remainder of the length
            s.BeginReceive(_RXBuffer, _RXBufferLength, _RXPrefixByteCount + _RXPayloadByteCount - _RXBufferLength, SocketFlags.None,
              new AsyncCallback(OnSocketReceiveExportedData), _Socket);
            }
          else if (_RXPayloadByteCount > 0)
            {
            // see if we have the whole payload
            if (_RXBufferLength < (_RXPrefixByteCount + _RXPayloadByteCount))
              {
              // TCP may deliver the payload in pieces, so this keeps requesting the exact
              // remainder until the whole frame is present.
              s.BeginReceive(_RXBuffer, _RXBufferLength, _RXPrefixByteCount + _RXPayloadByteCount - _RXBufferLength, SocketFlags.None,
                new AsyncCallback(OnSocketReceiveExportedData), _Socket);
              return;
              }
            else
              {
              // stream the remainder of the stream into the data buffer
              _ReceiveStopWatch.Stop();

              lock (_DataLock)
                {
                UInt16 numberOfItems = 0;
                UInt32[] ticks = null;
                UInt32[] timeStamps = null;
                int index = 0;
                int sizeOfHeader = 0;

                // read the frame grabber version.  It must be 1
                _RXBufferStream.Position = 8;
                // The payload starts right after the prefix, at offset 8, and a first field other
                // than 1 abandons the frame.
                if (_RXBufferReader.ReadUInt16BigEndian() != 1)
                  {
                  _PortInfo.AbortFrame();
                  FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
                  return;
                  }

                _RXBufferReader.ReadByte(); //  unused
                _RXBufferReader.ReadUInt16BigEndian();  // packageFormat
                numberOfItems = _RXBufferReader.ReadUInt16BigEndian(); //number of tiems

                // Each item holds two 32-bit values. The first values serve below as offsets, so
                // the difference between consecutive ones gives a section size.
                ticks = new UInt32[numberOfItems];
                timeStamps = new UInt32[numberOfItems];

                // read the item offsets and timestamps
                for (int i = 0; i < numberOfItems; i++)
                  {
                  ticks[i] = _RXBufferReader.ReadUInt32BigEndian();
                  timeStamps[i] = _RXBufferReader.ReadUInt32BigEndian();
                  }
                // verify that the item offsets describe a header and data within the received bytes
                if ((numberOfItems < 3) || (ticks[1] < ticks[0]) || (ticks[2] < ticks[1]) ||
                  (_RXBufferStream.Position + (ticks[1] - ticks[0]) + (ticks[2] - ticks[1]) > _RXBufferLength))
                  {
                  // Reached when there are fewer than three items, when the offsets decrease, or
                  // when header plus data would run past the bytes received.
                  _PortInfo.AbortFrame();
                  FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
                  return;
                  }

                // determine the size of the header
                sizeOfHeader = Convert.ToInt32(ticks[1] - ticks[0]);
                // Skips the header section of ticks[1] - ticks[0] bytes. With offsets 0, 40 and
                // 100, the 40-byte header is skipped and the next 60 bytes are the data block.
                _RXBufferStream.Position = _RXBufferStream.Position + sizeOfHeader;

                // determine the size of the data
                index = Convert.ToInt32(ticks[2] - ticks[1]);
                _RXDataLength = index;
                // Only the data block is copied, to the start of _RXDataBuffer. Its reader is
                // rewound so consumers start at the first byte.
                Array.Copy(_RXBuffer, _RXBufferStream.Position, _RXDataBuffer, 0, _RXDataLength);
                _RXDataReader.BaseStream.Position = 0;

                // This frame's elapsed time becomes the clientReceiveMsec that ReadData reports.
                _PreviousReceiveTimeMsec = _ReceiveStopWatch.ElapsedMilliseconds;
                _PreviousBytesReceived = _RXBufferLength;

                // increment the image count
                _FrameNumber += 1;

                // finally, tell the port info that the frame is done
                }
              // The frame is closed and handlers are notified only after the data block, timing
              // and frame count are in place.
              _PortInfo.CloseFrame();
              FireEvent_StateUpdated(CommandPortEventType.DATA_EXPORT_COMPLETED);
              }
            }
          }
        else
          {
          // The peer closed the connection, so the partial frame's time and byte count are
          // recorded before the frame is aborted.
          _ReceiveStopWatch.Stop();
          _PreviousReceiveTimeMsec = _ReceiveStopWatch.ElapsedMilliseconds;
          _PreviousBytesReceived = _RXBufferLength;

          _PortInfo.AbortFrame();
          FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
          }
        }
      catch (Exception)
        {
        // Any exception while receiving or parsing ends the frame the same way a closed connection
        // does.
        _ReceiveStopWatch.Stop();
        _PreviousReceiveTimeMsec = _ReceiveStopWatch.ElapsedMilliseconds;
        _PreviousBytesReceived = _RXBufferLength;

        _PortInfo.AbortFrame();
        FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
        }
      }

    public bool ReadData(byte[] dataBuffer, ref int dataLength, ref UInt32 clientReceiveMsec)
      {
      // Returns false with a zero length until the first frame completes. After that _RXDataLength
      // keeps its value, so repeated calls return the same block until the next frame replaces it.
      if (_RXDataLength <= 0)
        {
        dataLength = 0;
        return false;
        }
      lock (_DataLock)
        {
        // dataBuffer must hold at least _RXDataLength bytes, or Array.Copy throws.
        Array.Copy(_RXDataBuffer, dataBuffer, _RXDataLength);
        dataLength = _RXDataLength;
        clientReceiveMsec = Convert.ToUInt32(_PreviousReceiveTimeMsec);
        }
      return true;
      }

    /*************** PROPERTIES **********************/

    public CapturePortInfo PortInfo
      {
      get
        {
        return _PortInfo;
        }
      }

    public int CurrentBytesReceived
      {
      get
        {
        // Counts the prefix and payload bytes of the frame in progress, and is reset only when the
        // next frame starts.
        return _RXBufferLength;
        }
      }

    public int PreviousBytesReceived
      {
      get
        {
        return _PreviousBytesReceived;
        }
      }

    public double CurrentReceiveTimeMsec
      {
      get
        {
        // Grows while a frame is being received; once the stopwatch stops, it holds that frame's
        // time.
        return _ReceiveStopWatch.ElapsedMilliseconds;
        }
      }

    public double PreviousReceiveTimeMsec
      {
      get
        {
        return _PreviousReceiveTimeMsec;
        }
      }

    public bool IsConnected
      {
      get
        {
        return ((_Socket != null) && (_Socket.Connected));
        }
      }

    public int FrameNumber
      {
      get
        {
        // Locked because the receive callback increments the count on a thread-pool thread.
        lock (_DataLock)
          {
          return _FrameNumber;
          }
        }
      }
    }
  }
