/*
 * Tests BannerDiscoveryService against a StandInSensor seeded with identity values. Each test
 * enables the service and waits until an Updated event hands over a descriptor in _Found. It then
 * compares the descriptor with the seeded values or uses it to send a settings change over UDP.
 */
using System;
using SensorStandIn;
using Xunit;

namespace TOF3DLibrary.Tests
{
    /// <summary>
    /// Finding sensors over UDP with BannerDiscoveryService, pointed at the stand-in on 127.0.0.1.
    /// </summary>
    public class SensorDiscoveryTests : IDisposable
    {
        private readonly StandInSensor _Sensor = new StandInSensor(31);
        /// <summary>
        /// DiscoveryIPAddress aims the search at loopback; the port is filled in by the constructor
        /// once the sensor has started.
        /// </summary>
        private readonly BannerDiscoveryService _Service = new BannerDiscoveryService { SupportsGUIThread = false, DiscoveryIPAddress = "127.0.0.1" };
        private SensorDescriptor _Found;

        public SensorDiscoveryTests()
        {
            _Sensor.Parameters.Seed("MAC", "00:A0:50:12:34:56");
            _Sensor.Parameters.Seed("Serial", "SN0777");
            _Sensor.Parameters.Seed("DevicePN", "PN-3105");
            _Sensor.Parameters.Seed("SensorName", "Dock 4");
            // Unlike the other test classes, Start gets 0 as its third argument, after which
            // _Sensor.DiscoveryPort holds the port handed to the service.
            _Sensor.Start(0, 0, 0);
            _Service.DiscoveryPortNumber = _Sensor.DiscoveryPort;
            _Service.Updated += (sender, e) => _Found = e.DescriptorNew;
        }

        public void Dispose()
        {
            _Service.IsEnabled = false;
            _Sensor.Stop();
        }

        [Fact]
        public void DiscoveryFindsTheSensorAndDescribesIt()
        {
            _Service.IsEnabled = true;
            Assert.True(Poll.Until(() => _Found != null), "no sensor discovered");

            Assert.Equal("127.0.0.1", _Found.IPAddress);
            Assert.Equal("00:A0:50:12:34:56", _Found.MACAddress);
            // KeyValue is expected as the MAC followed directly by the serial.
            Assert.Equal("00:A0:50:12:34:56SN0777", _Found.KeyValue);
            Assert.Equal("SN0777", _Found.SerialNumber);
            Assert.Equal("PN-3105", _Found.DevicePartNumber);
            Assert.Equal("Dock 4", _Found.Name);
            Assert.Equal(31, _Found.ProtocolNumber);
            // With one sensor answering, the service's list holds exactly one entry.
            Assert.Single(_Service.MultiThreadedDiscoveredSensors);
        }

        [Fact]
        public void SettingsChangeReachesTheSensorWithThatMac()
        {
            _Service.IsEnabled = true;
            Assert.True(Poll.Until(() => _Found != null), "no sensor discovered");

            // The assertions show the argument order: name, then address, mask and gateway, then 1
            // stored as DHCPMode and 2 as IndustrialProtocolMode.
            _Service.ChangeSensorPropertiesViaUDP(_Found, "Dock 5", "127.0.0.1", "255.255.0.0", "0.0.0.0", 1, 2);
            // Only the name is polled; the other values are asserted right after it, so all of
            // them are expected to be applied together.
            Assert.True(Poll.Until(() => _Sensor.Parameters.Get("SensorName") == "Dock 5"));
            Assert.Equal("255.255.0.0", _Sensor.Parameters.Get("Mask"));
            Assert.Equal("1", _Sensor.Parameters.Get("DHCPMode"));
            Assert.Equal("2", _Sensor.Parameters.Get("IndustrialProtocolMode"));
        }
    }
}
