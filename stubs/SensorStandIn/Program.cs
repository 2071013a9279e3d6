// Stands in for a networked time-of-flight 3D sensor as a console program, so the viewer (or any
// client of the library) can be pointed at it. Everything it reports comes from the arguments:
//
//   mono SensorStandIn.exe --protocol 31 [--bind 127.0.0.1] [--command-port 32000]
//        [--capture-port 32200] [--discovery-port 30303] [--part-number PN] [--name NAME]
//        [--serial SN] [--model MODEL] [--mac MAC] [--password FACTORY_PASSWORD]
//        [--param Name=Value ...] [--reply-delay MSEC]
//        [--width W --height H --plane TYPE=FILE ... [--fps N]]
//
// A plane file holds W x H little-endian 16-bit samples; TYPE is the package code (1 = distance,
// 2 = amplitude, 10/11/12 = X/Y/Z, 50..53 = DCS, 101/102/110..112 = corrected). With --fps the
// planes are exported that many times a second, otherwise on each "do trigger". Ctrl+C stops it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;

namespace SensorStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            List<string> parameters = new List<string>();
            List<string> planeFiles = new List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--param")
                {
                    parameters.Add(args[i + 1]);
                }
                else if (args[i] == "--plane")
                {
                    planeFiles.Add(args[i + 1]);
                }
                else
                {
                    options[args[i]] = args[i + 1];
                }
            }
            if (args.Length % 2 != 0 || !options.ContainsKey("--protocol"))
            {
                Console.Error.WriteLine("usage: SensorStandIn --protocol N [--bind ADDRESS] [--command-port P] [--capture-port P] [--discovery-port P]");
                Console.Error.WriteLine("       [--part-number PN] [--name NAME] [--serial SN] [--model MODEL] [--mac MAC] [--password P]");
                Console.Error.WriteLine("       [--param Name=Value]... [--reply-delay MSEC] [--width W --height H --plane TYPE=FILE... [--fps N]]");
                return 2;
            }

            StandInSensor sensor = new StandInSensor(Number(options, "--protocol", 0), Text(options, "--password", null));
            sensor.ReplyDelayMsec = Number(options, "--reply-delay", 0);
            IPAddress address = IPAddress.Parse(Text(options, "--bind", "127.0.0.1"));
            if (!address.Equals(IPAddress.Any))
            {
                sensor.Parameters.Seed("ipaddr", address.ToString());
            }
            string[][] seeds = { new[] { "--part-number", "DevicePN" }, new[] { "--name", "SensorName" }, new[] { "--serial", "Serial" },
                                 new[] { "--model", "Model" }, new[] { "--mac", "MAC" } };
            foreach (string[] seed in seeds)
            {
                if (options.ContainsKey(seed[0]))
                {
                    sensor.Parameters.Seed(seed[1], options[seed[0]]);
                }
            }
            foreach (string parameter in parameters)
            {
                int equals = parameter.IndexOf('=');
                sensor.Parameters.Seed(parameter.Substring(0, equals), parameter.Substring(equals + 1));
            }

            if (planeFiles.Count > 0)
            {
                ushort width = (ushort)Number(options, "--width", 0);
                ushort height = (ushort)Number(options, "--height", 0);
                List<FrameBuilder.Plane> planes = new List<FrameBuilder.Plane>();
                foreach (string planeFile in planeFiles)
                {
                    int equals = planeFile.IndexOf('=');
                    byte[] bytes = File.ReadAllBytes(planeFile.Substring(equals + 1));
                    short[] samples = new short[width * height];
                    Buffer.BlockCopy(bytes, 0, samples, 0, Math.Min(bytes.Length, samples.Length * 2));
                    planes.Add(new FrameBuilder.Plane(byte.Parse(planeFile.Substring(0, equals), CultureInfo.InvariantCulture), samples));
                }
                sensor.SetPlanes(width, height, planes);
            }

            sensor.Start(Number(options, "--command-port", 32000), Number(options, "--capture-port", 32200),
                         Number(options, "--discovery-port", 30303), address);
            Console.WriteLine("sensor stand-in on " + address + ": command " + sensor.CommandPort + ", capture " + sensor.CapturePort +
                              ", discovery " + (sensor.DiscoveryPort > 0 ? sensor.DiscoveryPort.ToString() : "off") + " (Ctrl+C stops)");

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            int fps = Number(options, "--fps", 0);
            while (!stop.WaitOne(fps > 0 ? 1000 / fps : Timeout.Infinite))
            {
                sensor.PublishFrame();
            }
            sensor.Stop();
            return 0;
        }

        private static int Number(Dictionary<string, string> options, string key, int defaultValue)
        {
            return options.ContainsKey(key) ? int.Parse(options[key], CultureInfo.InvariantCulture) : defaultValue;
        }

        private static string Text(Dictionary<string, string> options, string key, string defaultValue)
        {
            return options.ContainsKey(key) ? options[key] : defaultValue;
        }
    }
}
