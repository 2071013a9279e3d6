/*
 * Drives BannerCommandPort against a StandInSensor that each test gets anew, with its ports picked
 * at start and read back from _Sensor.CommandPort. Tests first wait for the protocol version, so
 * the handshake is done before any command is sent. They then check the port's return values, its
 * Updated events and the parameters the sensor stored. Poll, defined here, is the bounded wait
 * that the capture, discovery and firmware tests also use for results delivered on other threads.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SensorStandIn;
using Xunit;

namespace TOF3DLibrary.Tests
{
    /// <summary>
    /// The sensor's text command channel through BannerCommandPort, against the stand-in.
    /// </summary>
    public class SensorCommandTests : IDisposable
    {
        /// <summary>
        /// The version 29 is checked in RawCommandSetsAndGetsValueAndReportsRejection, and
        /// "FACTORY" is the same string that is later sent with set password.
        /// </summary>
        private readonly StandInSensor _Sensor = new StandInSensor(29, "FACTORY");
        private readonly BannerCommandPort _Port = new BannerCommandPort();

        public SensorCommandTests()
        {
            _Sensor.Start(0, 0, -1);
        }

        public void Dispose()
        {
            _Port.Disconnect();
            _Sensor.Stop();
        }

        private void ConnectAndReadProtocol()
        {
            _Port.Connect("127.0.0.1", "", _Sensor.CommandPort);
            Assert.True(Poll.Until(() => _Port.ProtocolVersion != 0), "no protocol version read");
        }

        /// <summary>
        /// Verbs and setting names match regardless of case ("set IlluminationPower", then "GET
        /// illuminationpower"), and replies end in CRLF. A rejected set or an unknown name makes
        /// ExecuteRawCommand return false with the error text as its response. The stored 55 stays
        /// in place afterwards.
        /// </summary>
        [Fact]
        public void RawCommandSetsAndGetsValueAndReportsRejection()
        {
            ConnectAndReadProtocol();
            Assert.Equal(29, _Port.ProtocolVersion);

            string response;
            Assert.True(_Port.ExecuteRawCommand("set IlluminationPower 55", out response));
            Assert.Equal("OK\r\n", response);
            Assert.True(_Port.ExecuteRawCommand("GET illuminationpower", out response));
            Assert.Equal("55\r\n", response);

            Assert.False(_Port.ExecuteRawCommand("set IlluminationPower 250", out response));
            Assert.Equal("VALUE OUT OF RANGE\r\n", response);
            Assert.False(_Port.ExecuteRawCommand("get NoSuchSetting", out response));
            Assert.Equal("TARGET OBJECT NOT FOUND\r\n", response);
            Assert.True(_Port.ExecuteRawCommand("get IlluminationPower", out response));
            Assert.Equal("55\r\n", response);
        }

        [Fact]
        public void SettingIsReportedCompletedOrFailed()
        {
            ConnectAndReadProtocol();
            System.Collections.Generic.List<CommandPortEventType> events = new System.Collections.Generic.List<CommandPortEventType>();
            // The handler is attached after connecting, so the list holds exactly one event per
            // setter call: completed for 50, and failed for 500, which the sensor rejects and
            // leaves at 50.
            _Port.Updated += (sender, e) => events.Add(e.EventType);

            Assert.True(_Port.SetIlluminationPower(50));
            Assert.Equal(50, _Sensor.Parameters.GetInteger("IlluminationPower"));
            Assert.False(_Port.SetIlluminationPower(500));
            Assert.Equal(50, _Sensor.Parameters.GetInteger("IlluminationPower"));
            Assert.Equal(new[] { CommandPortEventType.COMMAND_COMPLETED, CommandPortEventType.COMMAND_FAILED }, events.ToArray());
        }

        [Fact]
        public void FieldOfViewIsReadWithFactoryParametersAndSentAligned()
        {
            ConnectAndReadProtocol();
            // Copies each command's result into its CInputData input, and the null-conditionals
            // skip events that have no command or another input type. The FOV poll below depends
            // on this.
            _Port.Updated += (sender, e) => (e.Cmd?.CmdInput as CInputData)?.Set(e.Cmd.CmdRst);
            string response;
            // The factory parameter read is sent only after the password command.
            Assert.True(_Port.ExecuteRawCommand("set password FACTORY", out response));

            _Port.GetAllFactoryParameters(0);
            Assert.True(Poll.Until(() => _Port.FOV.Width == 288), "field of view not read");
            // Setting Left to 37 leaves Left at 32 and also cuts Width from 288 to 256.
            // SendToSensor writes those adjusted values, as the expected "32 0 256 224" shows.
            _Port.FOV.Left = 37;
            Assert.Equal(32, _Port.FOV.Left);
            Assert.Equal(256, _Port.FOV.Width);
            _Port.FOV.SendToSensor();
            Assert.Equal("32 0 256 224", _Sensor.Parameters.Get("FOV"));
        }

        [Fact]
        public void CommandWithoutTimelyReplyTimesOut()
        {
            ConnectAndReadProtocol();
            bool timedOut = false;
            _Port.Updated += (sender, e) => timedOut |= e.EventType == CommandPortEventType.RECEIVE_TIMEOUT;
            // The 2000 ms reply delay is ten times the 200 ms override. The 150 to 1900 ms range
            // below therefore shows the call ended on the override, not on a late reply, and it
            // left the response empty.
            _Sensor.ReplyDelayMsec = 2000;
            _Port.CommandResponseTimeoutOverrideMsec = 200;

            Stopwatch watch = Stopwatch.StartNew();
            string response;
            Assert.False(_Port.ExecuteRawCommand("get IlluminationPower", out response));
            Assert.True(timedOut);
            Assert.Equal("", response);
            Assert.InRange(watch.ElapsedMilliseconds, 150, 1900);
        }

        [Fact]
        public void ConnectingWhereNobodyListensFails()
        {
            // Binding port 0 gets a free port from the system. Stopping the listener at once
            // leaves a port where nothing listens, so the connect is refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            bool failed = false;
            _Port.Updated += (sender, e) => failed |= e.EventType == CommandPortEventType.CONNECTION_FAILED;
            _Port.Connect("127.0.0.1", "", closedPort);
            Assert.True(Poll.Until(() => failed), "no CONNECTION_FAILED");
            Assert.False(_Port.IsConnected);
        }
    }

    /// <summary>
    /// Bounded polling for what other threads deliver.
    /// </summary>
    internal static class Poll
    {
        /// <summary>
        /// Checks the condition before each 20 ms sleep, so a condition already true returns at
        /// once. After a failed check past timeoutMsec it returns false, which with the default
        /// 10000 ms is after about 500 checks.
        /// </summary>
        public static bool Until(Func<bool> condition, int timeoutMsec = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMsec)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
