// Stands in for the parameter store of the time-of-flight sensor that the library's
// BannerCommandPort talks to: the values its text command channel reads ("get") and changes
// ("set"). Identity values are read-only and come from whoever starts the stand-in; factory
// values change only after the factory password that the starter gave has been sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace SensorStandIn
{
    public class ParameterTable
    {
        public const string INVALID_ARGS = "INVALID ARGS";
        public const string VALUE_OUT_OF_RANGE = "VALUE OUT OF RANGE";
        public const string TARGET_OBJECT_NOT_FOUND = "TARGET OBJECT NOT FOUND";
        public const string NOT_SUPPORTED = "NOT SUPPORTED";

        private enum Kind { Integer, Real, Address, Text }

        private class Entry
        {
            public Kind Kind;
            public double Minimum;
            public double Maximum;
            public bool IsReadOnly;
            public bool IsFactory;
            public string Value;
            public string Initial;
        }

        private readonly Dictionary<string, Entry> _Entries = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
        private readonly object _Lock = new object();

        public ParameterTable()
        {
            // identity: read-only, seeded by the starter
            foreach (string name in new[] { "DevicePN", "Model", "Serial", "DeviceUniqueID", "BLVersion", "FWVersionExt", "BuildSHA", "MAC",
                "Vendor", "FWVersion", "CPUVersion", "IlluminationVersion", "FirmwarePN", "BootloaderPN" })
            {
                Add(name, Kind.Text, 0, 0, "", true, false);
            }
            foreach (string name in new[] { "Protocol", "PlatformID", "PlatformRev", "TestFlags", "SystemStatus" })
            {
                Add(name, Kind.Integer, 0, 65535, "0", true, false);
            }
            // 10: a sensor with no application (no bin fill, flow, teach/locate or datums)
            Add("ApplicationID", Kind.Integer, 0, 65535, "10", true, false);

            // network and names
            Add("ipaddr", Kind.Address, 0, 0, "127.0.0.1", false, false);
            Add("Mask", Kind.Address, 0, 0, "255.0.0.0", false, false);
            Add("Gateway", Kind.Address, 0, 0, "0.0.0.0", false, false);
            // the same settings under the names the sensor's edit dialog uses
            _Entries["IP"] = _Entries["ipaddr"];
            _Entries["SUBNET"] = _Entries["Mask"];
            Add("SensorName", Kind.Text, 0, 32, "", false, false);
            Add("DHCPMode", Kind.Integer, 0, 1, "0", false, false);
            Add("IndustrialProtocolMode", Kind.Integer, 0, 10, "0", false, false);

            // image and output settings
            Add("integration", Kind.Integer, 1, 4000, "1000", false, false);
            Add("IlluminationPower", Kind.Integer, 0, 100, "100", false, false);
            Add("TriggerMode", Kind.Integer, 0, 255, "6", false, false);
            Add("TriggerDelay", Kind.Integer, 0, 60000, "0", false, false);
            Add("TriggerDelayOffset", Kind.Integer, 0, 60000, "0", false, false);
            Add("OutputMode", Kind.Integer, 0, 2200, "0", false, false);
            Add("DiscreteOutputMode", Kind.Integer, 0, 2, "0", false, false);
            Add("PointCloudPitchDegrees", Kind.Real, -180, 180, "0", false, false);
            Add("PointCloudRollDegrees", Kind.Real, -180, 180, "0", false, false);
            Add("PointCloudYawDegrees", Kind.Real, -180, 180, "0", false, false);
            Add("FlowROIMode", Kind.Integer, 0, 10, "0", false, false);
            Add("FlowSurfaceFindLength", Kind.Integer, 0, 65535, "0", false, false);
            Add("FlowSurfaceFindAmplitude", Kind.Integer, 0, 65535, "0", false, false);
            Add("mailboxmetricsmode", Kind.Integer, 0, 1, "0", false, false);
            Add("FrameAverageEnable", Kind.Integer, 0, 1, "0", false, false);
            Add("FrameAverageNumber", Kind.Integer, 1, 64, "1", false, false);
            Add("BinFillInputs", Kind.Text, 0, 0, "{1:0:0:0:0:0:0:0:0:0:0}", false, false);

            // teach / locate and flow applications
            Add("LocateMode", Kind.Integer, 0, 65535, "0", false, false);
            Add("TeachLocateLengthXMargin", Kind.Integer, -500, 500, "0", false, false);
            Add("TeachLocateWidthYMargin", Kind.Integer, -500, 500, "0", false, false);
            foreach (string name in new[] { "TeachLocateToleranceXmm", "TeachLocateToleranceYmm",
                "TeachLocateMaxDistanceMM", "FlowBeltWidth", "FlowBeltScanLength", "FlowSensorHeightZ", "FlowContentMaximumHeight", "FlowContentPeakHeightLimit" })
            {
                Add(name, Kind.Integer, 0, 65535, "0", false, false);
            }
            Add("TeachLocateToleranceYawAngleDeg", Kind.Real, -180, 180, "0", false, false);
            Add("FlowBeltDirection", Kind.Integer, 0, 359, "0", false, false);
            Add("FlowBeltSpeed", Kind.Real, 0, 10000, "0", false, false);
            Add("FlowSensorLateralOffset", Kind.Integer, -32768, 32767, "0", false, false);
            Add("FlowContentLoadPercentLimit", Kind.Integer, 0, 100, "0", false, false);

            // factory settings
            Add("FMOD", Kind.Integer, 8, 40000, "20", false, false);
            Add("DutyCycle", Kind.Integer, 0, 3, "0", false, true);
            Add("DCSMode", Kind.Integer, 0, 10, "0", false, true);
            Add("PhaseShift", Kind.Integer, -360, 360, "0", false, true);
            Add("GainMode", Kind.Integer, 0, 10, "0", false, true);
            foreach (string name in new[] { "IlluminationPreHeat", "IlluminationPreMix", "IlluminationPOT", "IlluminationDAC", "LowerLimit", "UpperLimit", "FOVHeight" })
            {
                Add(name, Kind.Integer, 0, 65535, "0", false, true);
            }
            Add("LaserSafetyLock", Kind.Integer, 0, 1, "0", false, true);
            Add("FocalLength", Kind.Real, 0, 100, "0", false, true);
            Add("PixelPitchX", Kind.Real, 0, 100, "0", false, true);
            Add("PixelPitchY", Kind.Real, 0, 100, "0", false, true);
            Add("FOV", Kind.Text, 0, 0, "0 0 288 224", false, true);
        }

        private void Add(string name, Kind kind, double minimum, double maximum, string value, bool isReadOnly, bool isFactory)
        {
            _Entries[name] = new Entry { Kind = kind, Minimum = minimum, Maximum = maximum, Value = value, Initial = value, IsReadOnly = isReadOnly, IsFactory = isFactory };
        }

        /// <summary>
        /// The value, or null for a name the table does not hold.
        /// </summary>
        public string Get(string name)
        {
            lock (_Lock)
            {
                Entry entry;
                return _Entries.TryGetValue(name, out entry) ? entry.Value : null;
            }
        }

        public int GetInteger(string name)
        {
            return Convert.ToInt32(Get(name), CultureInfo.InvariantCulture);
        }

        public double GetReal(string name)
        {
            return Convert.ToDouble(Get(name), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Changes a value as a client asks; null on success, otherwise the sensor's error text.
        /// </summary>
        public string Set(string name, string value, bool isFactoryUnlocked)
        {
            lock (_Lock)
            {
                Entry entry;
                if (!_Entries.TryGetValue(name, out entry))
                {
                    return TARGET_OBJECT_NOT_FOUND;
                }
                if (entry.IsReadOnly || (entry.IsFactory && !isFactoryUnlocked))
                {
                    return NOT_SUPPORTED;
                }
                string normalized;
                string error = Check(entry, value, out normalized);
                if (error == null)
                {
                    entry.Value = normalized;
                }
                return error;
            }
        }

        /// <summary>
        /// Sets a value at start-up, read-only ones included; the value must still fit the entry.
        /// </summary>
        public void Seed(string name, string value)
        {
            lock (_Lock)
            {
                Entry entry;
                if (!_Entries.TryGetValue(name, out entry))
                {
                    throw new ArgumentException("unknown parameter " + name);
                }
                string normalized;
                string error = Check(entry, value, out normalized);
                if (error != null)
                {
                    throw new ArgumentException(name + ": " + error);
                }
                entry.Value = normalized;
                entry.Initial = normalized;
            }
        }

        /// <summary>
        /// Puts every user setting (not identity, not factory) back to its start-up value.
        /// </summary>
        public void EraseUserSettings()
        {
            lock (_Lock)
            {
                foreach (Entry entry in _Entries.Values)
                {
                    if (!entry.IsReadOnly && !entry.IsFactory)
                    {
                        entry.Value = entry.Initial;
                    }
                }
            }
        }

        private static string Check(Entry entry, string value, out string normalized)
        {
            normalized = value;
            switch (entry.Kind)
            {
                case Kind.Integer:
                    long integer;
                    if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
                    {
                        return INVALID_ARGS;
                    }
                    normalized = integer.ToString(CultureInfo.InvariantCulture);
                    return (integer < entry.Minimum || integer > entry.Maximum) ? VALUE_OUT_OF_RANGE : null;
                case Kind.Real:
                    double real;
                    if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
                    {
                        return INVALID_ARGS;
                    }
                    normalized = real.ToString(CultureInfo.InvariantCulture);
                    return (real < entry.Minimum || real > entry.Maximum) ? VALUE_OUT_OF_RANGE : null;
                case Kind.Address:
                    IPAddress address;
                    if (!IPAddress.TryParse(value, out address) || address.AddressFamily != AddressFamily.InterNetwork)
                    {
                        return INVALID_ARGS;
                    }
                    normalized = address.ToString();
                    return null;
                default:
                    return (entry.Maximum > 0 && value.Length > entry.Maximum) ? VALUE_OUT_OF_RANGE : null;
            }
        }
    }
}
