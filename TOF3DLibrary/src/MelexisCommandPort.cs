/*
 * Drives a time-of-flight sensor over one TCP connection by reading and writing 16-bit registers
 * with request and response frames. Public setters queue work on a task that takes a one-slot
 * named semaphore for up to 4 s and checks that the port is CONNECTED. The task pauses the
 * keep-alive timer, runs its register sequence and restarts the timer on the way out. Register
 * traffic goes through BTAreadRegister and BTAwriteRegisterAndConfirm into SendAndReceive, which
 * sends and receives synchronously on the shared _TXFrame and _RXFrame while _PortState marks the
 * port busy. Paired settings go first to the register set that bit 0 of register 0x100E marks
 * inactive; the bit is then flipped and the other set gets the same values. A 5 s timer sends
 * keep-alive frames between commands, and connection results reach callers through the Updated
 * event.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Timers;

namespace TOF3DLibrary
{
    /// <summary>
    /// Setters for features the sensor lacks return a fixed true or false and never touch the
    /// socket; the rest go through the semaphore-guarded task pattern.
    /// </summary>
    public class MelexisCommandPort : ICommandPort
    {
        /// <summary>
        /// Offered to callers as a default; Connect itself uses whatever capturePortNumber it is
        /// given.
        /// </summary>
        public static readonly int DEFAULT_PORT_NUMBER = 10001;

        /// <summary>
        /// Raised synchronously on whichever thread reaches the state change, which can be a socket
        /// callback thread, a pool task or the caller of Connect.
        /// </summary>
        public event System.EventHandler<CommandPortEventArgs> Updated;

        #region -----  enums  -----

        /// <summary>
        /// Result codes of the register routines; only Success means the whole frame went out and
        /// the full reply came back.
        /// </summary>
        private enum Status
        {
            Success = 0,
            SocketError,
            NotConnected,
            NullSocket,
            SendError,
            ReceiveError,
            Busy,
            Timeout,
            UnknownError
        }

        /// <summary>
        /// SetOutputABMode shifts these left by 9, so AminusBdiv2 (1) becomes 0x200 and AplusBdiv2
        /// (3) becomes 0x600 in bits 9 to 11.
        /// </summary>
        enum OutputMode
        {
            AminusBdiv4 = 0,
            AminusBdiv2,
            AplusBdiv4,
            AplusBdiv2,
            RawA,
            RawB,
        }

        /// <summary>
        /// SENDING and RECEIVING make IsBusy true, and every send routine refuses to start while
        /// either one is set.
        /// </summary>
        public enum PortState
        {
            CLOSED,
            CONNECTING,
            CONNECTED,
            DISCONNECTING,
            SENDING,
            RECEIVING
        };

        #endregion

        #region -----  variables  -----

        /// <summary>
        /// As a named OS semaphore it is shared with every other instance that opens the same name,
        /// including instances in other processes, so only one command sequence runs at a time
        /// across all of them.
        /// </summary>
        private System.Threading.Semaphore _SemaphoreObject = null;
        /// <summary>
        /// Fires every 5000 ms on a pool thread; command paths stop it while they talk to the
        /// sensor and start it again afterwards, so a keep-alive goes out only after 5 s without
        /// other traffic.
        /// </summary>
        private Timer _KeepAliveTimer = new Timer(5000);
        private Socket _Socket;
        /// <summary>
        /// Single outgoing and incoming frame buffers reused by every command; a second exchange
        /// would overwrite them mid-flight, which is why the semaphore and IsBusy guard each
        /// exchange.
        /// </summary>
        private MelexisTXFrame _TXFrame = new MelexisTXFrame();
        private MelexisRXFrame _RXFrame = new MelexisRXFrame();

        private IPEndPoint _RemoteEndPoint;
        /// <summary>
        /// Starts at CLOSED, the enum's zero value, until Connect sets CONNECTING.
        /// </summary>
        private PortState _PortState;

        /// <summary>
        /// Cached sensor settings in the units the setters take. SetIntegrationFPSFMod always needs
        /// all three timing values, so each single-value setter passes the other two from here.
        /// </summary>
        int _Modulation_Freq = 20;
        int _Integration_Time = 320;
        int _Power = 20;
        int _FPS = 20;
        /// <summary>
        /// Counts failed write confirmations: one for each mismatched read-back and five more when
        /// all retries are used up.
        /// </summary>
        int _errorCnt;

        /// <summary>
        /// The setters only change the cached value and send nothing. For the three timing values,
        /// the next SetFMod, SetFPS or SetIntegrationTimeUsec call, or a reconnect, sends them.
        /// IlluminationPower is sent only by SetIlluminationPower.
        /// </summary>
        public int ModulationFreq { get { return _Modulation_Freq; } set { _Modulation_Freq = value; } }
        public int Integration_Time { get { return _Integration_Time; } set { _Integration_Time = value; } }
        public int IlluminationPower { get { return _Power; } set { _Power = value; } }
        public int FPS { get { return _FPS; } set { _FPS = value; } }
        #endregion

        #region \\\\\\\\\\\\\  PRIVATELY ACCESSIBLE METHODS  \\\\\\\\\\\\\\

        private void FireEvent_StateUpdated(CommandPortEventType eventType)
        {
            // Handlers run on the calling thread; with no subscribers the notification is dropped.
            if (Updated != null)
            {
                Updated(this, new CommandPortEventArgs(eventType));
            }
        }

        #endregion


        #region ///////////  PUBLICLY ACCESSIBLE METHODS  \\\\\\\\\\\\\\\\\\\\


        #region -----  construct / destruct / initialize  -----

        /// <summary>
        /// Opens no connection. The keep-alive handler is attached here, but the timer only starts
        /// once OnSocketConnectCallback sees a connected socket.
        /// </summary>
        public MelexisCommandPort()
        {
            // Initial and maximum count are both 1, so at most one holder at a time.
            _SemaphoreObject = new System.Threading.Semaphore( 1, 1, "MelexisCmdPort");

            _KeepAliveTimer.Elapsed += new ElapsedEventHandler(OnKeepAliveTimerElapsed);
        }

        private void OnKeepAliveTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Runs the keep-alive on a separate task so the timer thread is not blocked. If the
            // semaphore is not free within 4 s this tick is skipped and the timer keeps running.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if ( _SemaphoreObject.WaitOne(TimeSpan.FromSeconds(4))) {
                    try {
                        if (_PortState == PortState.CONNECTED) {
                            // Stopped before the send so a further tick cannot queue while this
                            // one holds the port; the Start in finally begins a fresh 5 s
                            // interval.
                            _KeepAliveTimer.Stop();
                            SendKeepAlive();
                        }
                    }
                    finally {
                        _KeepAliveTimer.Start();
                        _SemaphoreObject.Release();
                    }
                }
            });
        }

        #endregion

        #region -----  properties  -----

        #endregion

        #region -----  methods  -----


        /// <summary>
        /// Returns at once; the connection completes in OnSocketConnectCallback, which reports
        /// CONNECTED or CONNECTION_FAILED through Updated. IPAddress.Parse throws on a malformed
        /// sensor address before any state changes. hostIPAddress is not read here.
        /// </summary>
        public void Connect(string sensorIPAddress, string hostIPAddress, int capturePortNumber)
        {
            // Create the TCP socket.  
            _RemoteEndPoint = new IPEndPoint(IPAddress.Parse(sensorIPAddress), capturePortNumber);
            _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            
            // Sized so the largest reply frame fits in the socket's receive buffer.
            _Socket.ReceiveBufferSize = MelexisRXFrame.MAXIMUM_BUFFER_LENGTH;
            _Socket.LingerState = new LingerOption((true), 3);
            // These 3000 ms limits apply to the blocking Send and Receive in SendAndReceive; a
            // timeout there throws, and the register routines then mark the port CLOSED.
            // LingerState lets Dispose wait up to 3 s for unsent data.
            _Socket.ReceiveTimeout = 3000;
            _Socket.SendTimeout = 3000;

            // CONNECTING is not CONNECTED, so every setter task skips its work until the callback
            // has finished.
            _PortState = PortState.CONNECTING;
            // The socket is passed as the callback state, so the callback checks the instance
            // created here.
            _Socket.BeginConnect(_RemoteEndPoint, new AsyncCallback(OnSocketConnectCallback), _Socket);
        }

        public void Disconnect()
        {
            // Stopped first so no new keep-alive is queued while the socket is torn down.
            _KeepAliveTimer.Stop();
            // Waits up to 4 s for a running command. If the wait times out, teardown goes ahead
            // anyway and Release is skipped, because releasing an unheld one-slot semaphore throws
            // SemaphoreFullException.
            bool locked = _SemaphoreObject.WaitOne(TimeSpan.FromSeconds(4));
            try {
                if (_Socket != null) {
                    _PortState = PortState.DISCONNECTING;

                    // Shutdown only on a connected socket, since Shutdown on an unconnected one
                    // throws; Dispose runs either way.
                    if (_Socket.Connected)
                        _Socket.Shutdown(SocketShutdown.Both);
                    _Socket.Dispose();
                    _Socket = null;
                }
                // Also reached when _Socket was already null, so a second Disconnect just sets
                // CLOSED again.
                _PortState = PortState.CLOSED;
            }
            finally {
                if (locked) {
                    _SemaphoreObject.Release();
                }
            }
        }

        /// <summary>
        /// Blocks until the task finishes. Returns false only when the register sequence reports a
        /// failure. If the semaphore is not taken within 4 s, or the port is not CONNECTED, the
        /// task does nothing and the call still returns true. The cached frequency changes only on
        /// success.
        /// </summary>
        public bool SetFMod(int newFMod)
        {
            bool Done = true;
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (_SemaphoreObject.WaitOne(TimeSpan.FromSeconds(4))) {
                    try {
                        if (_PortState == PortState.CONNECTED) {
                            _KeepAliveTimer.Stop();
                            // Reuses the cached integration time and frame rate, so all three
                            // values are written to the sensor together.
                            Status res = SetIntegrationFPSFMod((UInt32)_Integration_Time, (UInt32)_FPS, (UInt32)newFMod);
                            if (res != Status.Success) {
                                Done = false;
                            }
                            else {
                                _Modulation_Freq = newFMod;
                            }
                        }
                    }
                    finally {
                        _KeepAliveTimer.Start();
                        _SemaphoreObject.Release();
                    }
                }
            }).Wait();
            return Done;
        }
        /// <summary>
        /// Same blocking pattern as SetFMod, changing only the frame rate; _FPS is updated only
        /// when the sequence reports Success.
        /// </summary>
        public bool SetFPS(int newFPS)
        {
            bool Done = true;
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (_SemaphoreObject.WaitOne(TimeSpan.FromSeconds(4))) {
                    try {
                        if (_PortState == PortState.CONNECTED) {
                            _KeepAliveTimer.Stop();
                            Status res = SetIntegrationFPSFMod((UInt32)_Integration_Time, (UInt32)newFPS, (UInt32)_Modulation_Freq);
                            if (res != Status.Success) {
                                Done = false;
                            }
                            else {
                                _FPS = newFPS;
                            }
                        }
                    }
                    finally {
                        _KeepAliveTimer.Start();
                        _SemaphoreObject.Release();
                    }
                }
            }).Wait();
            return Done;
        }

        /// <summary>
        /// Returns true without any register access, unlike the unsupported illumination and
        /// geometry setters below, which return false.
        /// </summary>
        public bool SetTriggerMode(int modeValue)
        {            
            return true;            //not supported by sensor
        }

        public bool SetOutputMode(int modeValue)
        {            
            return true;                 //not supported by sensor
        }

        /// <summary>
        /// OnSocketConnectCallback calls this with the cached value to program the sensor after
        /// each connect. Like SetFMod it blocks, and it updates the cache only on success.
        /// </summary>
        public bool SetIntegrationTimeUsec(int newintTime)
        {
            bool Done = true;
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (_SemaphoreObject.WaitOne(TimeSpan.FromSeconds(4))) {
                    try {
                        if (_PortState == PortState.CONNECTED) {
                            _KeepAliveTimer.Stop();
                            Status res = SetIntegrationFPSFMod((UInt32)newintTime, (UInt32)_FPS, (UInt32)_Modulation_Freq);
                            if (res != Status.Success) {
                                Done = false;
                            }
                            else {
                                _Integration_Time = newintTime;
                            }
                        }
                    }
                    finally {
                        _KeepAliveTimer.Start();
                        _SemaphoreObject.Release();
                    }
                }
            }).Wait();
            return Done;
        }

        /// <summary>
        /// Returns true and sends nothing; SetIlluminationPower is the method that writes the power
        /// register.
        /// </summary>
        public bool SetIlluminationPowerPercent(int modeValue)
        {
            return true;                 //not supported by sensor
        }

        /// <summary>
        /// Single-value variant: rescales the integration time with the cached modulation frequency
        /// and writes it to both integration banks, without touching the frame-rate registers.
        /// </summary>
        private Status SetIntegrationTimePort(UInt32 newTint)
        {
            Status status;
            UInt32 regValue;
            status = BTAreadRegister(0x100E, out regValue);
            if (status != Status.Success) {
                return status;
            }
            // Bit 0 of register 0x100E picks the bank: 0 makes regA true and bank A is written
            // first, 1 starts with bank B.
            UInt32 preregster = regValue & 0x0001;
            // The ~ operator flips every bit, so tmp & 1 is the inverse of bit 0 and is used below
            // to toggle it. Example: bit 0 = 0 gives tmp = 0xFFFFFFFF, whose low bit is 1.
            UInt32 tmp = ~ preregster;
            bool regA = false;
            if (preregster == 0) {
                regA = true;
            }
            //
            //calc integration
            UInt32 ifactor;
            UInt32 ndiv;
            UInt32 sensorFreq;
            double sysIntTime;
            double multiplyer;
            status = BTAreadRegister(0xfb, out sensorFreq);
            if (status != Status.Success) {
                return status;
            }
            // Example: a clock register value of 4800 gives sensorFreq 48 and ifactor 48 / 8 - 3 =
            // 3; all of this is integer division.
            sensorFreq = sensorFreq / 100;
            ifactor = (sensorFreq / 8) - 3;
            // An int divided by a UInt32 is evaluated as a long before the cast. With the example
            // and _Modulation_Freq 20: (48 / 2) / 6 = 4, then 20 / 4 - 3 = 2.
            ndiv = (UInt32)((_Modulation_Freq / (((sensorFreq / 2) / (ifactor + 3)))) - 3);
            // The integer product is converted to double only at the end: 24 / 6 * (2 + 3) = 20,
            // so an integration value of 320 becomes 6400 below.
            sysIntTime = (sensorFreq / 2) / (ifactor + 3) * (ndiv + 3);
            //            
            multiplyer = sysIntTime;
            newTint = (UInt32)(newTint * multiplyer);
            // Split into low and high 16-bit words; 6400 gives N0 = 6400 and N1 = 0.
            UInt16 N0 = (UInt16)(newTint & 0x000ffff);
            UInt16 N1 = (UInt16)(newTint >> 16);
            //
            status = WriteIntegrationTimeRegisters(regA, N0, N1);
            if (status != Status.Success) {
                return status;
            }
            //
            //point to other register
            regValue = (regValue & 0xfffe) | (tmp & 0x0001);
            status = BTAwriteRegisterAndConfirm(0x100E, (UInt16)regValue);
            // The method returns the status of this second bank write.
            status = WriteIntegrationTimeRegisters(!(regA), N0, N1);    //write to both banks
            //
            return status;
        }

        /// <summary>
        /// Writes the same low/high word pair into eight register pairs of one bank, each pair 14
        /// (0xE) addresses after the last. Only the last write's status is returned, so earlier
        /// failures show up only through _errorCnt.
        /// </summary>
        private Status WriteIntegrationTimeRegisters(bool isA, UInt16 IntTime_INT0, UInt16 IntTime_INT1)
        {
            Status status;
            if (isA) {
                status = BTAwriteRegisterAndConfirm(0x10aa, IntTime_INT0);      // bankA, modulation A
                status = BTAwriteRegisterAndConfirm(0x10ac, IntTime_INT1);
                status = BTAwriteRegisterAndConfirm(0x10b8, IntTime_INT0);      // bankA, modulation B
                status = BTAwriteRegisterAndConfirm(0x10ba, IntTime_INT1);
                status = BTAwriteRegisterAndConfirm(0x10c6, IntTime_INT0);      // bankA, modulation C
                status = BTAwriteRegisterAndConfirm(0x10c8, IntTime_INT1);
                status = BTAwriteRegisterAndConfirm(0x10d4, IntTime_INT0);      // bankA, modulation D
                status = BTAwriteRegisterAndConfirm(0x10d6, IntTime_INT1);
                status = BTAwriteRegisterAndConfirm(0x10e2, IntTime_INT0);      // bankA, modulation E
                status = BTAwriteRegisterAndConfirm(0x10e4, IntTime_INT1);
                status = BTAwriteRegisterAndConfirm(0x10f0, IntTime_INT0);      // bankA, modulation F
                status = BTAwriteRegisterAndConfirm(0x10f2, IntTime_INT1);
                status = BTAwriteRegisterAndConfirm(0x10fe, IntTime_INT0);      // bankA, modulation G
                status = BTAwriteRegisterAndConfirm(0x1100, IntTime_INT1);
                status = BTAwriteRegisterAndConfirm(0x110c, IntTime_INT0);      // bankA, modulation H
                status = BTAwriteRegisterAndConfirm(0x110e, IntTime_INT1);
            }
            else {
                status = BTAwriteRegisterAndConfirm(0x1026, IntTime_INT0);      // bankB, modulation A
                status = BTAwriteRegisterAndConfirm(0x1028, IntTime_INT1);
                status = BTAwriteRegisterAndConfirm(0x1034, IntTime_INT0);      // bankB, modulation B
                status = BTAwriteRegisterAndConfirm(0x1036, IntTime_INT1);
                status = BTAwriteRegisterAndConfirm(0x1042, IntTime_INT0);      // bankB, modulation C
                status = BTAwriteRegisterAndConfirm(0x1044, IntTime_INT1);
                status = BTAwriteRegisterAndConfirm(0x1050, IntTime_INT0);      // bankB, modulation D
                status = BTAwriteRegisterAndConfirm(0x1052, IntTime_INT1);
                status = BTAwriteRegisterAndConfirm(0x105e, IntTime_INT0);      // bankB, modulation E
                status = BTAwriteRegisterAndConfirm(0x1060, IntTime_INT1);
                status = BTAwriteRegisterAndConfirm(0x106c, IntTime_INT0);      // bankB, modulation F
                status = BTAwriteRegisterAndConfirm(0x106e, IntTime_INT1);
                status = BTAwriteRegisterAndConfirm(0x107a, IntTime_INT0);      // bankB, modulation G
                status = BTAwriteRegisterAndConfirm(0x107c, IntTime_INT1);
                status = BTAwriteRegisterAndConfirm(0x1088, IntTime_INT0);      // bankB, modulation H
                status = BTAwriteRegisterAndConfirm(0x108a, IntTime_INT1);
            }
            return status;
        }

        /// <summary>
        /// Sends the raw percentage to register 0x0159. The task is not awaited, so the call
        /// returns while the write may still be waiting for the semaphore. _Power changes only
        /// after the read-back matches. Convert.ToUInt16 throws OverflowException inside the task
        /// for values below 0 or above 65535.
        /// </summary>
        public bool SetIlluminationPower(int percentage)
        {
            bool Done = true;
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (_SemaphoreObject.WaitOne(TimeSpan.FromSeconds(4))) {
                    try {
                        if (_PortState == PortState.CONNECTED) {
                            _KeepAliveTimer.Stop();
                            Status res = BTAwriteRegisterAndConfirm(0x0159, System.Convert.ToUInt16(percentage));   // 0x0159 - Power;
                            if (res != Status.Success) {
                                Done = false;
                            }
                            else {
                                _Power = percentage;
                            }
                        }
                    }
                    finally {
                        _KeepAliveTimer.Start();
                        _SemaphoreObject.Release();
                    }
                }
            });
            return Done;
        }

        public bool SetIlluminationPreHeat(int value)
        {            
            return false;            //not supported by sensor
        }

        public bool SetIlluminationPreMix(int value)
        {            
            return false;            //not supported by sensor
        }

        public bool SetIlluminationPOT(int value)
        {
            return false;               //not supported by sensor
        }

        public bool SetIlluminationDAC(int value)
        {
            return false;               //not supported by sensor
        }

        public bool SetDutyCycle(int value)
        {
            return false;            //not supported by sensor
        }

        public bool SetDCSMode(int value)
        {
            return false;                 //not supported by sensor
        }

        public bool SetPhaseShift(int value)
        {
            return false;                 //not supported by sensor
        }

        public bool SetGainMode(int value)
        {
            return false;               //not supported by sensor
        }

        public bool SetFocalLength(double value)
        {
            return false;               //not supported by sensor
        }

        public bool SetPixelPitchX(double value)
        {
            return false;              //not supported by sensor
        }

        public bool SetPixelPitchY(double value)
        {
            return false;              //not supported by sensor
        }

        public bool SetPitchDegrees(double value)
        {            
            return false;               //not supported by sensor
        }

        public bool SetRollDegrees(double value)
        {            
            return false;           //not supported by sensor
        }

        public bool SetYawDegrees(double value)
        {            
            return false;             //not supported by sensor
        }

        public bool SetFOVHeight(int value)
        {            
            return false;          //not supported by sensor
        }

        public bool SetFlowRoiMode(int modeValue)
        {            
            return false;           //not supported by sensor
        }

        public bool SetSurfaceFindLength(int modeValue)
        {            
            return false;                //not supported by sensor
        }

        public bool SetSurfaceFindAmplitude(int value)
        {            
            return false;                //not supported by sensor
        }

        public bool SetDiscreteOutputPolarity(int value)
        {            
            return false;         //not supported by sensor
        }

        /// <summary>
        /// Read-modify-write that sets bit 4 (0x0010) of register 0x0001 and keeps its other bits;
        /// a failed read leaves regValue at 0, so 0x0010 alone is written. Runs on an unawaited
        /// task.
        /// </summary>
        public bool SendManualTrigger()
        {
            bool Done = true;
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (_SemaphoreObject.WaitOne(TimeSpan.FromSeconds(4))) {
                    try {
                    if (_PortState == PortState.CONNECTED) {
                        uint regValue;
                        _KeepAliveTimer.Stop();
                        BTAreadRegister(0x0001, out regValue);
                        regValue |= 0x0010;
                        BTAwriteRegisterAndConfirm(0x0001, System.Convert.ToUInt16(regValue));
                    }
                    }
                    finally {
                        _KeepAliveTimer.Start();
                        _SemaphoreObject.Release();
                    }
                }
            });
            return Done;
        }

        public bool SendFlowTeach()
        {            
            return false;           //not supported by sensor
        }

        /// <summary>
        /// Queues SetPhaseShift under the semaphore and returns without waiting; the Status it
        /// produces is not passed back.
        /// </summary>
        public bool SendPhaseShiftChange(bool IsDefault)
        {
            bool Done = true;
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (_SemaphoreObject.WaitOne(TimeSpan.FromSeconds(4))) {
                    try {
                    if (_PortState == PortState.CONNECTED) {
                        _KeepAliveTimer.Stop();
                        SetPhaseShift(IsDefault);

                    }
                    }
                    finally {
                        _KeepAliveTimer.Start();
                        _SemaphoreObject.Release();
                    }
                }
            });
            return Done;
        }

        /// <summary>
        /// Maps IsDefault to AminusBdiv2 and anything else to AplusBdiv2, then runs SetOutputABMode
        /// on an unawaited task.
        /// </summary>
        public bool SendOutputModeChange(bool IsDefault)
        {            
            bool Done = true;
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (_SemaphoreObject.WaitOne(TimeSpan.FromSeconds(4))) {
                    try {
                        if (_PortState == PortState.CONNECTED) {
                            _KeepAliveTimer.Stop();
                            OutputMode val = OutputMode.AminusBdiv2;
                            if (!IsDefault) {
                                val = OutputMode.AplusBdiv2;
                            }
                            SetOutputABMode(val);
                        }
                    }
                    finally {
                        _KeepAliveTimer.Start();
                        _SemaphoreObject.Release();
                    }
                }
            });
            return Done;
        }

        /// <summary>
        /// Queues the trigger change without waiting; SetTriggerMode issues one extra trigger when
        /// leaving manual mode.
        /// </summary>
        public bool SendTriggerModeChange(bool IsManual)
        {
            bool Done = true;
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (_SemaphoreObject.WaitOne(TimeSpan.FromSeconds(4))) {
                    try {
                        if (_PortState == PortState.CONNECTED) {
                            _KeepAliveTimer.Stop();
                            SetTriggerMode(IsManual);
                        }
                    }
                    finally {
                        _KeepAliveTimer.Start();
                        _SemaphoreObject.Release();
                    }
                }
            });
            return Done;
        }
        #endregion

        #endregion

        #region \\\\\\\\\\\\\  PRIVATELY ACCESSIBLE METHODS  \\\\\\\\\\\\\\

        /// <summary>
        /// Asynchronous keep-alive path: prepares a reply of DEFAULT_LENGTH and hands the frame to
        /// SendFrame, whose callbacks finish the exchange. It returns true once the send is
        /// started, not when the reply arrives.
        /// </summary>
        private bool SendKeepAliveCommand()
        {
            if (!_Socket.Connected) {
                return false;
            }

            if (IsBusy) {
                return false;
            }

            
            _TXFrame.CreateKeepAliveFrame();
            _RXFrame.SetupToReceive(MelexisRXFrame.DEFAULT_LENGTH);

            SendFrame();
            return true;
        }

        /// <summary>
        /// Starts a non-blocking send of the whole _TXFrame. OnSocketSendFrame continues any
        /// partial send and then starts the receive. If BeginSend throws, the port is marked CLOSED
        /// and CONNECTION_FAILED is raised, and the method still returns true.
        /// </summary>
        private bool SendFrame()
        {
            if (!_Socket.Connected) {
                return false;
            }

            if (IsBusy) {
                return false;
            }

            // OnSocketReceiveFrameResponse restarts the timer once the reply is complete; its
            // error paths leave the timer stopped.
            _KeepAliveTimer.Stop();
            try
            {
                _PortState = PortState.SENDING;
                _Socket.BeginSend(_TXFrame.Buffer, 0, _TXFrame.TotalBytes, SocketFlags.None, new AsyncCallback(OnSocketSendFrame), _Socket);
            } 
            catch (Exception) {
                _PortState = PortState.CLOSED;
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
            }
            return true;
        }

        /// <summary>
        /// Synchronous register read. It expects DEFAULT_LENGTH + 4 bytes because the reply carries
        /// the register data. resultData is 0 whenever the result is not Success. Any exception
        /// from the socket, such as a receive timeout, marks the port CLOSED and returns
        /// UnknownError.
        /// </summary>
        private Status BTAreadRegister(ushort registerNum, out uint resultData)
        {
            Status resultStatus = Status.Success;
            int resultLength = MelexisRXFrame.DEFAULT_LENGTH + 4;
            resultData = 0;

            if (!_Socket.Connected) {

                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                // Callers stop the keep-alive timer before calling in, so it is restarted on this
                // early return, where no exchange happens.
                _KeepAliveTimer.Start();
                return Status.NotConnected;
            }

            if (IsBusy) {
                FireEvent_StateUpdated(CommandPortEventType.PORT_BUSY);
                _KeepAliveTimer.Start();
                return Status.Busy;
            }

            _RXFrame.SetupToReceive(resultLength);
            _TXFrame.CreateRegReadFrame(new MelexisRegister(registerNum, 0));
            try {
                resultStatus = SendAndReceive(true);
                if (resultStatus == Status.Success) {
                    resultData = _RXFrame.ResponseData;                    
                }
            }
            catch (Exception) {
                _PortState = PortState.CLOSED;
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                resultStatus = Status.UnknownError;
            }

            return resultStatus;
        }

        /// <summary>
        /// Writes, then reads back, up to 5 attempts, and returns as soon as the read-back equals
        /// the value. Example: a value that never confirms costs 5 write/read pairs and adds 5 to
        /// _errorCnt for the mismatches plus 5 more at the end. It returns UnknownError when the
        /// final read itself succeeded.
        /// </summary>
        private Status BTAwriteRegisterAndConfirm(ushort registerNum, ushort valueToWrite)
        {
            Status resultStatus = Status.Success;

            for (int i = 0; i < 5; i++) {
                resultStatus = BTAwriteRegister(registerNum, valueToWrite);
                if (resultStatus == Status.Success) {
                    uint confirm = 0;
                    // A failed read leaves confirm at 0, so writing 0 counts as confirmed and the
                    // call returns that read's failure status.
                    resultStatus = BTAreadRegister(registerNum, out confirm);
                    if (confirm == valueToWrite) {
                        return resultStatus;
                    }
                    _errorCnt++;
                }
            }
            // Reached after all five attempts; a failed final write or read keeps its own status
            // instead of UnknownError.
            _errorCnt += 5;
            if (resultStatus == Status.Success) {
                resultStatus = Status.UnknownError;
            }
            return resultStatus;
        }

        /// <summary>
        /// Same guards as BTAreadRegister. The reply is DEFAULT_LENGTH bytes and carries no data,
        /// so SendAndReceive is told not to read any.
        /// </summary>
        private Status BTAwriteRegister(ushort registerNum, ushort valueToWrite)
        {
            Status resultStatus = Status.Success;
            int resultLength = MelexisRXFrame.DEFAULT_LENGTH;

            if (!_Socket.Connected) {

                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                _KeepAliveTimer.Start();
                return Status.NotConnected;
            }

            if (IsBusy) {
                FireEvent_StateUpdated(CommandPortEventType.PORT_BUSY);
                _KeepAliveTimer.Start();
                return Status.Busy;
            }


            _RXFrame.SetupToReceive(resultLength);
            _TXFrame.CreateRegWriteFrame(new MelexisRegister(registerNum, valueToWrite));
            try {
                resultStatus = SendAndReceive(false);
            }
            catch (Exception) {
                _PortState = PortState.CLOSED;
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                resultStatus = Status.UnknownError;
            }

            return resultStatus;
        }

        /// <summary>
        /// Blocking round trip on the shared frames. _PortState is SENDING, then RECEIVING, so
        /// IsBusy rejects overlapping calls, and every return path except an exception sets it back
        /// to CONNECTED. A single Receive call must deliver the whole expected length; a short read
        /// returns Timeout and leaves the rest of the reply in the socket for the next read.
        /// </summary>
        private Status SendAndReceive(Boolean RespDataRead)
        {
            // Queue the command.
            _PortState = PortState.SENDING;
            if ( _Socket.Send( _TXFrame.Buffer, _TXFrame.TotalBytes, SocketFlags.None) < _TXFrame.TotalBytes) {
                _PortState = PortState.CONNECTED;
                return Status.Timeout;
            }
            _PortState = PortState.RECEIVING;
            SocketError error;
            if ( _Socket.Receive( _RXFrame.Buffer, 0, _RXFrame.ExpectedBytes, SocketFlags.None, out error) < _RXFrame.ExpectedBytes) {
                _PortState = PortState.CONNECTED;
                return Status.Timeout;
            }
            // The parse result is not used here, so any reply of full length counts as Success.
            _RXFrame.ParseResponseFrame(RespDataRead);
            _PortState = PortState.CONNECTED;
            return Status.Success;
        }

        /// <summary>
        /// Synchronous keep-alive used by the timer task; the reply is received and parsed, but its
        /// content does not affect the returned status.
        /// </summary>
        private Status SendKeepAlive()
        {
            Status resultStatus = Status.Success;

            int resultLength = MelexisRXFrame.DEFAULT_LENGTH;

            if (!_Socket.Connected) {

                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED );
                _KeepAliveTimer.Start();
                return Status.NotConnected;
            }

            if (IsBusy) {
                FireEvent_StateUpdated(CommandPortEventType.PORT_BUSY);
                _KeepAliveTimer.Start();
                return Status.Busy;
            }


            _RXFrame.SetupToReceive(resultLength);
            _TXFrame.CreateKeepAliveFrame();
            try {
                resultStatus = SendAndReceive(false);
            }
            catch (Exception) {
                _PortState = PortState.CLOSED;
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                resultStatus = Status.UnknownError;
            }

            return resultStatus;
        }


        #endregion
        #region ========  Socket Event Handlers  ========

        /// <summary>
        /// Completes Connect. On failure it runs Disconnect and raises CONNECTION_FAILED. On
        /// success it starts the timer and raises CONNECTED before programming the sensor.
        /// SetIntegrationTimeUsec blocks this callback until its sequence finishes, and then
        /// ClearImageProcessRegister queues its own task.
        /// </summary>
        private void OnSocketConnectCallback(IAsyncResult ar)
        {
            try
            {
                // Reads Connected on the socket passed as state, which is the one created in
                // Connect.
                if ( ((Socket)ar.AsyncState).Connected == false ) {
                    Disconnect();
                    FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                    return;
                }

                _PortState = PortState.CONNECTED;
                _KeepAliveTimer.Start();
                FireEvent_StateUpdated(CommandPortEventType.CONNECTED);

                SetIntegrationTimeUsec(_Integration_Time);
                ClearImageProcessRegister();
            }
            catch (Exception) {
                _PortState = PortState.CLOSED;
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
            }
        }
        /// <summary>
        /// Adds each send's count to _TXFrame.BytesSent and restarts BeginSend from that offset
        /// until the whole frame is out, then switches to RECEIVING and starts reading the reply. A
        /// send that reports 0 bytes ends here and leaves _PortState at SENDING, so IsBusy stays
        /// true. Any exception marks the port CLOSED and raises DISCONNECTED.
        /// </summary>
        private void OnSocketSendFrame(IAsyncResult ar)
        {
            try
            {
                Socket tmpSocket = (Socket)ar.AsyncState;

                int bytesSent = tmpSocket.EndSend(ar);
                if (bytesSent > 0) {
                    _TXFrame.BytesSent += bytesSent;
                    if (_TXFrame.BytesSent < _TXFrame.TotalBytes) {
                        tmpSocket.BeginSend(_TXFrame.Buffer, _TXFrame.BytesSent, _TXFrame.TotalBytes - _TXFrame.BytesSent, SocketFlags.None, new AsyncCallback(OnSocketSendFrame), _Socket);
                        return;
                    }
                    _PortState = PortState.RECEIVING;
                    tmpSocket.BeginReceive(_RXFrame.Buffer, 0, _RXFrame.ExpectedBytes, SocketFlags.None, new AsyncCallback(OnSocketReceiveFrameResponse), _Socket);
                }
            }
            catch (Exception) {
                _TXFrame.Reset();
                _KeepAliveTimer.Stop();
                _PortState = PortState.CLOSED;

                FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
            }
        }

        /// <summary>
        /// Adds each read to BytesReceived and continues from that offset until ExpectedBytes is
        /// reached. It then parses the frame, raises COMMAND_COMPLETED or COMMAND_FAILED from the
        /// parse result, and returns to CONNECTED. A zero-byte read, which a closed peer produces,
        /// leaves the state at RECEIVING.
        /// </summary>
        private void OnSocketReceiveFrameResponse(IAsyncResult ar)
        {
            try
            {
                Socket tmpSocket = (Socket)ar.AsyncState;

                int bytesReceived = tmpSocket.EndReceive(ar);
                if (bytesReceived > 0) {
                    _RXFrame.BytesReceived += bytesReceived;
                    if (_RXFrame.BytesReceived < _RXFrame.ExpectedBytes) {                        
                        tmpSocket.BeginReceive(_RXFrame.Buffer, _RXFrame.BytesReceived, _RXFrame.ExpectedBytes - _RXFrame.BytesReceived, SocketFlags.None, new AsyncCallback(OnSocketReceiveFrameResponse), _Socket);
                        return;                        
                    }

                    if (_RXFrame.BytesReceived >= _RXFrame.ExpectedBytes) {
                        _RXFrame.ParseResponseFrame(false); 

                        if (_RXFrame.ParseResponseFrame(false)) {
                            FireEvent_StateUpdated(CommandPortEventType.COMMAND_COMPLETED);
                        }
                        else
                        {
                            FireEvent_StateUpdated(CommandPortEventType.COMMAND_FAILED);
                        }
                        _PortState = PortState.CONNECTED;
                        // Stop followed by Start resets the 5 s countdown so that it runs from
                        // this reply.
                        _KeepAliveTimer.Stop();
                        _KeepAliveTimer.Start();
                    }
                }
            }
            catch (Exception) {
                _KeepAliveTimer.Stop();
                _PortState = PortState.CLOSED;

                FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
            }
        }

        #endregion
        #region --------  public properties  --------

        #endregion
        #region --------  private properties  --------

        /// <summary>
        /// Checks the socket rather than _PortState, so it is also true while a command is SENDING
        /// or RECEIVING.
        /// </summary>
        public bool IsConnected
        {
            get { return _Socket != null && _Socket.Connected; }
        }

        public bool IsBusy
        {
            get
            {
                if (_PortState == PortState.SENDING || _PortState == PortState.RECEIVING) {
                    return true;
                }
                return false;
            }
        }


        #endregion

        #region --------  Source/Port Operation Routines  --------

        /// <summary>
        /// Programs modulation frequency, frame time and integration time together. It reads the
        /// bank-select bit, the sensor clock and three registers of the active set, then derives
        /// the divider fields, the frame-time count N and the scaled integration time. These go to
        /// the inactive set and one integration bank; bit 0 of 0x100E is then toggled and the
        /// writes are repeated on the other set and bank. Writing the inactive set first means the
        /// registers that become active after the toggle already hold the new values.
        /// </summary>
        Status SetIntegrationFPSFMod(UInt32 newTint, UInt32 newFPS, UInt32 newFMOD)
        {
            Status status;
            UInt32 regValue;
            status = BTAreadRegister(0x100E, out regValue);
            if (status != Status.Success) {
                return status;
            }
            UInt32 preregster = regValue & 0x0001;

            UInt32 tmp = ~ preregster;

            ushort activeSensorActiveModReg;
            ushort inActiveSensorActiveModReg;
            ushort activeSensorFrameCountReg;
            ushort activeSensorStartTimeReg;
            ushort activeSensorActiveFPSReg;
            ushort inActiveSensorActiveFPSReg;
            ushort activeSensorActiveFPSReg2;
            ushort inActiveSensorActiveFPSReg2;
            bool isReg1 = false;

            // Bit 0 = 0 treats the lower group (0x1010 to 0x1020) as active and the upper group
            // (0x1094 to 0x10a4) as inactive; bit 0 = 1 swaps the roles.
            if (preregster == 0)
            {
                activeSensorActiveModReg = 0x1016;
                inActiveSensorActiveModReg = 0x109a;
                activeSensorFrameCountReg = 0x1010;
                activeSensorStartTimeReg = 0x1020;
                activeSensorActiveFPSReg = 0x1012;
                inActiveSensorActiveFPSReg = 0x1096;
                activeSensorActiveFPSReg2 = 0x1014;
                inActiveSensorActiveFPSReg2 = 0x1098;
                isReg1 = true;
            }
            else
            {
                activeSensorActiveModReg = 0x109a;
                inActiveSensorActiveModReg = 0x1016;
                activeSensorFrameCountReg = 0x1094;
                activeSensorStartTimeReg = 0x10a4;
                activeSensorActiveFPSReg = 0x1096;
                inActiveSensorActiveFPSReg = 0x1012;
                activeSensorActiveFPSReg2 = 0x1098;
                inActiveSensorActiveFPSReg2 = 0x1014;
                isReg1 = false;
            }

            //
            UInt32 sensorFreq;
            status = BTAreadRegister( 0xfb, out sensorFreq);
            if (status != Status.Success) {
                return status;
            }
            // Example: a clock register value of 4800 gives sensorFreq 48.
            sensorFreq = sensorFreq / 100;

            // Unsigned arithmetic: 48 / 8 - 3 = 3 in the example, and the result stays meaningful
            // only while sensorFreq is at least 24.
            UInt32 ifactor = (sensorFreq / 8) - 3;
            // Example continued with newFMOD 20: 48.0 / 12 = 4, so ndiv = 20 / 4 - 3 = 2.
            UInt32 ndiv = (UInt32) ( newFMOD / ( ((sensorFreq / 2.0)/(ifactor + 3)) ) - 3);

            UInt32 tmp1;
            status = BTAreadRegister( activeSensorActiveModReg, out tmp1);
            // Replaces bits 9 to 11 with the low 3 bits of ifactor, and bits 6 to 8 with the low 3
            // bits of ndiv. The example's 3 and 2 put 0x600 and 0x080 into those fields.
            tmp1 = (tmp1 & 0xF1FF) | ((ifactor & 7) << 9);
            tmp1 = (tmp1 & 0xFE3F) | ((ndiv & 7) << 6);

            UInt32 tmp2;
            status = BTAreadRegister(activeSensorFrameCountReg, out tmp2);
            // Low 3 bits plus one, so fs runs from 1 to 8.
            UInt32 fs = (tmp2 & 0x07) + 1 ;

            UInt32 tmp3;
            status = BTAreadRegister(activeSensorStartTimeReg, out tmp3);
            // H is the low byte times 16 and Tb is the high byte; tStart multiplies H / 2 by Tb
            // and divides by half the clock, so either byte being 0 makes tStart 0.
            UInt32  H = (tmp3 & 0x00FF) ;
            H *= 0x10;
            UInt32 Tb = (tmp3 >> 8) & 0x00FF;
            double tStart = 1.0 / (sensorFreq / 2.0) * H / 2.0 * Tb;

            // Same integer formula as the divider: (48 / 2) / 6 * (2 + 3) = 20 in the example,
            // converted to double afterwards.
            double multiplyer = ( (sensorFreq / 2) / (ifactor + 3) * (ndiv + 3));
            // Uses the unscaled newTint, so it must stay before newTint is rescaled below. Example
            // with newFPS 20, fs 1, newTint 320 and tStart 0: 1 / 20 * 1000 = 50, minus 1 * 320 /
            // 1000 = 0.32, gives 49.68. Times 1000 truncates to 49680, and times 20 gives 993600.
            double N = (int)((1.0/newFPS*1000 - fs * (newTint + tStart) / 1000)*1000) * multiplyer;

            // 993600 is 0xF2940, so N0 = 0x2940 (10560) and N1 = 0xF (15).
            UInt32 N0 = (UInt32)(N) & 0xFFFF;
            UInt32 N1 = (UInt32)(N) >> 16;
            //
            newTint = (UInt32) (newTint * multiplyer);
            // Integration time in clock units: 320 * 20 = 6400, giving IntTime_INT0 = 6400 and
            // IntTime_INT1 = 0.
            UInt16 IntTime_INT0 = (UInt16)(newTint & 0x000ffff);
            UInt16 IntTime_INT1 = (UInt16)(newTint >> 16);

            // The inactive set is written first, including the modulation word built from the
            // active one, so the set that becomes active after the toggle is complete.
            status = BTAwriteRegisterAndConfirm( inActiveSensorActiveModReg, (UInt16) tmp1);
            status = BTAwriteRegisterAndConfirm( inActiveSensorActiveFPSReg, (UInt16) N0);
            status = BTAwriteRegisterAndConfirm( inActiveSensorActiveFPSReg2, (UInt16) N1);

            // Only this bank write's status decides whether the toggle happens; the results of the
            // three writes above are overwritten.
            status = WriteIntegrationTimeRegisters(isReg1, IntTime_INT0, IntTime_INT1);
            if (status != Status.Success) {
                return status;
            }

            //point to other register
            regValue = (regValue & 0xfffe) | (tmp & 0x0001);
            // Toggles bit 0 as in SetIntegrationTimePort, then mirrors the same values into the
            // set that is now inactive and into the other integration bank, so both copies match.
            status = BTAwriteRegisterAndConfirm(0x100E, (UInt16)regValue);

            status = BTAwriteRegisterAndConfirm(activeSensorActiveModReg, (UInt16) tmp1);
            status = BTAwriteRegisterAndConfirm(activeSensorActiveFPSReg, (UInt16)N0);
            status = BTAwriteRegisterAndConfirm(activeSensorActiveFPSReg2, (UInt16)N1);

            // The method's result is the status of this final bank write.
            status = WriteIntegrationTimeRegisters(!isReg1, IntTime_INT0, IntTime_INT1);

            return status;
        }

        /// <summary>
        /// Picks one of two nibble patterns for four paired registers and applies them with the
        /// inactive-first, toggle, then active sequence. It returns early with no writes when the
        /// active set already holds the requested nibbles.
        /// </summary>
        Status SetPhaseShift(bool SetToDefault)
        {
            Status status;

            UInt32 tmp;
            UInt32 activeSensorMod = 0;
            UInt32 inActiveSensorMod = 0;
            UInt32 activeSensorFPS = 0;
            UInt32 inActiveSensorFPS = 0;

            if (SetToDefault) {
                activeSensorMod = 0x0000;
                inActiveSensorMod = 0x0004;
                activeSensorFPS = 0x0002;
                inActiveSensorFPS = 0x0006;
            }
            else {
                activeSensorMod = 0x0001;
                inActiveSensorMod = 0x0005;
                activeSensorFPS = 0x0003;
                inActiveSensorFPS = 0x0007;
            }


            status = BTAreadRegister(0x100E, out tmp);
            if (status != Status.Success) {
                return status;
            }

            UInt32 preregster = tmp & 0x0001;
            UInt32 tmp3 = ~preregster;

            //
            ushort activeSensorReg0;
            ushort activeSensorReg1;
            ushort activeSensorReg2;
            ushort activeSensorReg3;

            ushort inActiveSensorReg0;
            ushort inActiveSensorReg1;
            ushort inActiveSensorReg2;
            ushort inActiveSensorReg3;

            // Same lower/upper split as SetOutputABMode: bit 0 = 0 treats 0x1024 to 0x104e as
            // active and 0x10a8 to 0x10d2 as inactive.
            if (preregster == 0) {
                activeSensorReg0 = 0x1024;
                activeSensorReg1 = 0x1032;
                activeSensorReg2 = 0x1040;
                activeSensorReg3 = 0x104e;
                inActiveSensorReg0 = 0x10a8;
                inActiveSensorReg1 = 0x10b6;
                inActiveSensorReg2 = 0x10c4;
                inActiveSensorReg3 = 0x10d2;
            }
            else {
                activeSensorReg0 = 0x10a8;
                activeSensorReg1 = 0x10b6;
                activeSensorReg2 = 0x10c4;
                activeSensorReg3 = 0x10d2;
                inActiveSensorReg0 = 0x1024;
                inActiveSensorReg1 = 0x1032;
                inActiveSensorReg2 = 0x1040;
                inActiveSensorReg3 = 0x104e;
            }

            //
            //===========================================
            UInt32 tmp4 = 0;
            UInt32 tmp5 = 0;
            UInt32 tmp6 = 0;
            UInt32 tmp7 = 0;

            UInt32 tmp8 = 0;
            UInt32 tmp9 = 0;
            UInt32 tmp10 = 0;
            UInt32 tmp11 = 0;

            status = BTAreadRegister(activeSensorReg0, out tmp8);
            if (status != Status.Success) {
                return status;
            }

            // The low nibble is kept for the comparison and the upper 12 bits for the rewrite.
            // Registers 0 to 3 pair with activeSensorMod, inActiveSensorMod, activeSensorFPS and
            // inActiveSensorFPS, in that order, in both the check and the rewrite.
            tmp4 = tmp8 & 0x0f;
            tmp8 = tmp8 & 0xfff0;

            status = BTAreadRegister(activeSensorReg1, out tmp9);
            if (status != Status.Success) {
                return status;
            }

            tmp6 = tmp9 & 0x0f;
            tmp9 = tmp9 & 0xfff0;


            status = BTAreadRegister(activeSensorReg2, out tmp10);
            if (status != Status.Success) {
                return status;
            }
            tmp5 = tmp10 & 0x0f;
            tmp10 = tmp10 & 0xfff0;

            status = BTAreadRegister(activeSensorReg3, out tmp11);
            if (status != Status.Success) {
                return status;
            }
            tmp7 = tmp11 & 0x0f;
            tmp11 = tmp11 & 0xfff0;

            if ((tmp4 == activeSensorMod) && (tmp6 == inActiveSensorMod) && (tmp5 == activeSensorFPS) && (tmp7 == inActiveSensorFPS)) {
                //if nothing to update, return.
                return status;
            }

            // Example with SetToDefault false and register 0 reading 0x1230: the masked 0x1230 OR
            // 0x0001 becomes 0x1231.
            tmp8 = tmp8 | activeSensorMod;
            tmp9 = tmp9 | inActiveSensorMod;
            tmp10 = tmp10 | activeSensorFPS;
            tmp11 = tmp11 | inActiveSensorFPS;

            // we need to write the register to the inactive sensor register before we can swap it.
            status = BTAwriteRegisterAndConfirm(inActiveSensorReg0, (UInt16)tmp8);
            status = BTAwriteRegisterAndConfirm(inActiveSensorReg1, (UInt16)tmp9);
            status = BTAwriteRegisterAndConfirm(inActiveSensorReg2, (UInt16)tmp10);
            status = BTAwriteRegisterAndConfirm(inActiveSensorReg3, (UInt16)tmp11);

            // Toggles bit 0 of 0x100E; the same four words then go to the set that was active
            // before, so both sets match.
            tmp = (tmp & 0xfffe) | (tmp3 & 0x0001);
            status = BTAwriteRegisterAndConfirm(0x100E, (UInt16)tmp);

            status = BTAwriteRegisterAndConfirm(activeSensorReg0, (UInt16)tmp8);
            status = BTAwriteRegisterAndConfirm(activeSensorReg1, (UInt16)tmp9);
            status = BTAwriteRegisterAndConfirm(activeSensorReg2, (UInt16)tmp10);
            status = BTAwriteRegisterAndConfirm(activeSensorReg3, (UInt16)tmp11);

            return status;
        }

        /// <summary>
        /// Called after each connect. It reads register 0x1e0 and, only when the value is not
        /// exactly 0x800, writes 0x800 and runs the save sequence, so a sensor already set is not
        /// saved again. A failed read yields 0 and so also triggers the write. The task is not
        /// awaited.
        /// </summary>
        public bool ClearImageProcessRegister()
        {
            bool Done = true;
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (_SemaphoreObject.WaitOne(TimeSpan.FromSeconds(4))) {
                    try {
                    if (_PortState == PortState.CONNECTED) {

                        _KeepAliveTimer.Stop();
                        uint regValue = 0;
                        BTAreadRegister(0x1e0, out regValue);
                        if (regValue != 0x800) {
                            // bit 11 is reduced width
                            BTAwriteRegisterAndConfirm(0x1e0, 0x800);
                            mlx75123ba_SaveRegMap();
                        }
                    }
                    }
                    finally {
                        _KeepAliveTimer.Start();
                        _SemaphoreObject.Release();
                    }
                }
            });
            return Done;
        }

        /// <summary>
        /// Writes the two command values, then polls register 0x00 every 300 ms, at most 50 times
        /// (about 15 s), until it reads 0. A failed read also yields 0 and ends the wait with true.
        /// </summary>
        private bool mlx75123ba_SaveRegMap()
        {
            BTAwriteRegisterAndConfirm(0x06, 0x554C);
            BTAwriteRegisterAndConfirm(0x00, 0x0100);

            // check that the save has now completed
            uint regValue = 0;
            for (int i = 0; i < 50; i++) {
                System.Threading.Thread.Sleep(300);
                BTAreadRegister(0x00, out regValue);

                if (regValue == 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the output mode into bits 9 to 11 of four paired registers, keeping their other
        /// bits, with the inactive-first, toggle, then active sequence. Example: AplusBdiv2 (3)
        /// gives OutputModeValue 0x600, and a register reading 0x0E05 becomes 0x0005 | 0x600 =
        /// 0x0605.
        /// </summary>
        private Status SetOutputABMode(OutputMode modeNumber)
        {
            Status status;
            ushort OutputModeMask = 0xF1FF;
            UInt32 OutputModeValue = (UInt32)((int)modeNumber << 9);
            UInt32 OutputModeMask2 = 0x00e0;

            UInt32 tmp;
            status = BTAreadRegister(0x100E, out tmp);
            if (status != Status.Success) {
                return status;
            }

            UInt32 preregster = tmp & 0x0001;
            UInt32 mskpreregster = ~preregster;

            ushort activeSensorActiveModReg;
            ushort activeSensorActiveFreqReg;
            ushort activeSensorActiveMod2Reg;

            ushort activeSensorActiveFreq2Reg;
            ushort inActiveSensorActiveModReg;
            ushort inActiveSensorActiveFreqReg;

            ushort inActiveSensorActiveMod2Reg;
            ushort inActiveSensorActiveFreq2Reg;

            if (preregster == 0) {
                activeSensorActiveModReg = 0x1024;
                activeSensorActiveFreqReg = 0x1032;
                activeSensorActiveMod2Reg = 0x1040;

                activeSensorActiveFreq2Reg = 0x104e;
                inActiveSensorActiveModReg = 0x10a8;
                inActiveSensorActiveFreqReg = 0x10b6;

                inActiveSensorActiveMod2Reg = 0x10c4;
                inActiveSensorActiveFreq2Reg = 0x10d2;
            }
            else {
                activeSensorActiveModReg = 0x10a8;
                activeSensorActiveFreqReg = 0x10b6;
                activeSensorActiveMod2Reg = 0x10c4;

                activeSensorActiveFreq2Reg = 0x10d2;
                inActiveSensorActiveModReg = 0x1024;
                inActiveSensorActiveFreqReg = 0x1032;

                inActiveSensorActiveMod2Reg = 0x1040;
                inActiveSensorActiveFreq2Reg = 0x104e;
            }
            //===========================================
            UInt32 currentMod = 0;
            UInt32 currentFreq = 0;
            UInt32 currentMod2 = 0;
            UInt32 currentFreq2 = 0;
            //
            UInt32 activeSensorActiveMod = 0;
            UInt32 activeSensorActiveFreq = 0;
            UInt32 activeSensorActiveMod2 = 0;
            UInt32 activeSensorActiveFreq2 = 0;

            status = BTAreadRegister(activeSensorActiveModReg, out activeSensorActiveMod);
            if (status != Status.Success) {
                return status;
            }

            // For the early-return check, the bits under 0x00e0 are compared with OutputModeValue;
            // when all four registers match, nothing is written.
            currentMod = activeSensorActiveMod & OutputModeMask2;
            activeSensorActiveMod = activeSensorActiveMod & OutputModeMask;

            status = BTAreadRegister(activeSensorActiveFreqReg, out activeSensorActiveFreq);
            if (status != Status.Success) {
                return status;
            }

            currentFreq = activeSensorActiveFreq & OutputModeMask2;
            activeSensorActiveFreq = activeSensorActiveFreq & OutputModeMask;

            status = BTAreadRegister(activeSensorActiveMod2Reg, out activeSensorActiveMod2);
            if (status != Status.Success) {
                return status;
            }

            currentMod2 = activeSensorActiveMod2 & OutputModeMask2;
            activeSensorActiveMod2 = activeSensorActiveMod2 & OutputModeMask;

            status = BTAreadRegister(activeSensorActiveFreq2Reg, out activeSensorActiveFreq2);
            if (status != Status.Success) {
                return status;
            }

            currentFreq2 = activeSensorActiveFreq2 & OutputModeMask2;
            activeSensorActiveFreq2 = activeSensorActiveFreq2 & OutputModeMask;

            if ((currentMod == OutputModeValue) &&
                    (currentFreq == OutputModeValue) &&
                    (currentMod2 == OutputModeValue) &&
                    (currentFreq2 == OutputModeValue)) {
                //if nothing to update, return.
                return status;
            }

            activeSensorActiveMod = activeSensorActiveMod | OutputModeValue;
            activeSensorActiveFreq = activeSensorActiveFreq | OutputModeValue;
            activeSensorActiveMod2 = activeSensorActiveMod2 | OutputModeValue;
            activeSensorActiveFreq2 = activeSensorActiveFreq2 | OutputModeValue;

            status = BTAwriteRegisterAndConfirm(inActiveSensorActiveModReg, (UInt16)activeSensorActiveMod);
            status = BTAwriteRegisterAndConfirm(inActiveSensorActiveFreqReg, (UInt16)activeSensorActiveFreq);
            status = BTAwriteRegisterAndConfirm(inActiveSensorActiveMod2Reg, (UInt16)activeSensorActiveMod2);
            status = BTAwriteRegisterAndConfirm(inActiveSensorActiveFreq2Reg, (UInt16)activeSensorActiveFreq2);


            tmp = (tmp & 0xfffe) | (mskpreregster & 0x0001);
            status = BTAwriteRegisterAndConfirm(0x100E, (UInt16)tmp);

            status = BTAwriteRegisterAndConfirm(activeSensorActiveModReg, (UInt16)activeSensorActiveMod);
            status = BTAwriteRegisterAndConfirm(activeSensorActiveFreqReg, (UInt16)activeSensorActiveFreq);
            status = BTAwriteRegisterAndConfirm(activeSensorActiveMod2Reg, (UInt16)activeSensorActiveMod2);
            status = BTAwriteRegisterAndConfirm(activeSensorActiveFreq2Reg, (UInt16)activeSensorActiveFreq2);
            
            return status;
        }

        /// <summary>
        /// Reads the register that bit 0 marks inactive, sets its bit 0 for manual mode or clears
        /// bits 0 and 1 otherwise, and writes it there. It then toggles 0x100E and writes the same
        /// word to the other register. A failed read leaves data at 0, and that 0-based word is
        /// what gets written.
        /// </summary>
        private void SetTriggerMode(bool ManualTrigger)
        {
            UInt32 tmp;

            BTAreadRegister(0x100E, out tmp);

            UInt32 preregster = tmp & 0x0001;
            UInt32 tmp3 = ~ preregster;

            ushort activeSensorTrigReg = 0x0000;
            ushort inActiveSensorTrigReg = 0x0000;

            if (preregster == 0)
            {
                activeSensorTrigReg = 0x1016;
                inActiveSensorTrigReg = 0x109a;
            }
            else
            {
                activeSensorTrigReg = 0x109a;
                inActiveSensorTrigReg = 0x1016;
            }

            UInt32 data;
            BTAreadRegister(inActiveSensorTrigReg, out data);
            if (ManualTrigger == true)
                data = data | 1;
            else
                data = data & 0xFFFC;

            BTAwriteRegisterAndConfirm(inActiveSensorTrigReg, (UInt16) data);

            tmp = (tmp & 0xfffe) | (tmp3 & 0x0001);
            BTAwriteRegisterAndConfirm(0x100E, (UInt16) tmp);

            BTAwriteRegisterAndConfirm(activeSensorTrigReg, (UInt16) data);

            // Leaving manual mode also issues one trigger through SendManualTrigger. Its task
            // waits for the semaphore that this caller's task still holds, so it runs after that
            // release, provided the release comes within 4 s.
            if (ManualTrigger == false) {
                SendManualTrigger();
            }
        }

        /// <summary>
        /// Reads registers 0x1000 through 0x111A inclusive (283 addresses), trying each up to 5
        /// times, and writes one line per readable register to the fixed file path. Registers that
        /// stay unreadable are counted in regErrors and left out of the file.
        /// </summary>
        private void DumpAllRegisterValues()
        {
            UInt16 FirstRegister = 0x1000;
            UInt16 LastRegister = 0x111A;

            uint regValue = 0;
            Status status = Status.Success;
            uint regErrors = 0;
            using (StreamWriter write = new StreamWriter(@"C:\temp\RegisterDump.txt")) {
                
                write.WriteLine("RegisterNum: Register Value");
                for (UInt16 i = FirstRegister; i <= LastRegister; i++) {
                    regValue = 0;
                    for (int loop = 0; loop < 5; loop++) {
                        status = BTAreadRegister(i, out regValue);
                        if (status == Status.Success) {
                            break;
                        }
                    }

                    if (status != Status.Success) {
                        ++regErrors;
                        continue;
                    }
                    // Both numbers in hex, right-aligned in 10 characters.
                    String s = String.Format("0x{0,10:X}: 0x{1,10:X}", i, regValue);
                    write.WriteLine(s);
                }
            }
        }


        /// <summary>
        /// Returns true without reading the sensor; the cached value is available through
        /// Integration_Time.
        /// </summary>
        public Boolean GetIntegrationTime()
        {
            return true;
        }

        public Boolean GetOutputMode()
        {
            return true;
        }
        #endregion
    }
}
