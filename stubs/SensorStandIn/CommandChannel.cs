// Stands in for the time-of-flight sensor's text command channel (TCP, the sensor's is 32000)
// that the library's BannerCommandPort speaks: one line per command (CR LF or LF), one reply line
// per command. Verbs and names are matched without regard to case: "get <name>",
// "set|setv <name> <value>", "set password <p>", "set eraseusersettings <n>", "do <action>", and
// "Upload <location> <length> <crc>" followed by the bytes, which are checked against the CRC.
// Datums ("set datum {...}", "get datum <slot>", "do datumDisable <slot mask>", 255 for all) are
// kept as the text they were set with: a datum replaces the one with its ID (the last of its 19
// fields), or takes the first free of MAXIMUM_DATUMS slots.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SensorStandIn
{
    public class CommandChannel
    {
        public const string OK = "OK";
        public const string INVALID_COMMAND = "INVALID COMMAND";
        public const string COMMAND_NOT_FOUND = "COMMAND NOT FOUND";
        public const string FAILED_UPLOAD = "FAILED UPLOAD";
        private const int MAXIMUM_UPLOAD_BYTES = 64 * 1024 * 1024;
        public const int MAXIMUM_DATUMS = 32;

        private readonly string[] _Datums = new string[MAXIMUM_DATUMS];

        private readonly StandInSensor _Sensor;
        private readonly List<Socket> _Clients = new List<Socket>();
        private TcpListener _Listener;

        public int Port { get; private set; }

        public CommandChannel(StandInSensor sensor)
        {
            _Sensor = sensor;
        }

        public void Start(IPAddress address, int port)
        {
            _Listener = new TcpListener(address, port);
            _Listener.Start();
            Port = ((IPEndPoint)_Listener.LocalEndpoint).Port;
            new Thread(AcceptClients) { IsBackground = true, Name = "StandIn command accept" }.Start();
        }

        public void Stop()
        {
            _Listener?.Stop();
            lock (_Clients)
            {
                foreach (Socket client in _Clients)
                {
                    client.Close();
                }
                _Clients.Clear();
            }
        }

        private void AcceptClients()
        {
            try
            {
                while (true)
                {
                    Socket client = _Listener.AcceptSocket();
                    lock (_Clients)
                    {
                        _Clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "StandIn command client" }.Start();
                }
            }
            catch (Exception)
            {
                // listener stopped
            }
        }

        private void Serve(Socket client)
        {
            bool isFactoryUnlocked = false;
            try
            {
                using (NetworkStream network = new NetworkStream(client, false))
                {
                    // reads go through a buffer, replies straight to the socket
                    Stream input = new BufferedStream(network);
                    string line;
                    while ((line = ReadLine(input)) != null)
                    {
                        string reply = Execute(line.Trim(), input, network, ref isFactoryUnlocked);
                        if (reply == null)
                        {
                            continue;
                        }
                        if (_Sensor.ReplyDelayMsec > 0)
                        {
                            Thread.Sleep(_Sensor.ReplyDelayMsec);
                        }
                        byte[] bytes = Encoding.ASCII.GetBytes(reply + "\r\n");
                        network.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            catch (Exception)
            {
                // client went away or the channel stopped
            }
            finally
            {
                lock (_Clients)
                {
                    _Clients.Remove(client);
                }
                client.Close();
            }
        }

        /// <summary>
        /// The reply line to one command line; null for an empty line.
        /// </summary>
        private string Execute(string line, Stream input, Stream output, ref bool isFactoryUnlocked)
        {
            if (line.Length == 0)
            {
                return null;
            }
            string[] parts = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
            switch (parts[0].ToUpperInvariant())
            {
                case "GET":
                    if (parts.Length < 2)
                    {
                        return ParameterTable.INVALID_ARGS;
                    }
                    if (parts[1].Equals("datum", StringComparison.OrdinalIgnoreCase))
                    {
                        int slot;
                        if (parts.Length < 3 || !int.TryParse(parts[2], out slot) || slot < 0 || slot >= MAXIMUM_DATUMS)
                        {
                            return ParameterTable.INVALID_ARGS;
                        }
                        lock (_Datums)
                        {
                            return _Datums[slot] ?? "{NOT USED: " + slot + "}";
                        }
                    }
                    return _Sensor.Parameters.Get(parts[1]) ?? ParameterTable.TARGET_OBJECT_NOT_FOUND;

                case "SET":
                case "SETV":
                    if (parts.Length < 3)
                    {
                        return ParameterTable.INVALID_ARGS;
                    }
                    string value = parts[2].Trim();
                    if (value.Length >= 2 && value.StartsWith("\"") && value.EndsWith("\""))
                    {
                        value = value.Substring(1, value.Length - 2);
                    }
                    if (parts[1].Equals("password", StringComparison.OrdinalIgnoreCase))
                    {
                        isFactoryUnlocked = _Sensor.FactoryPassword != null && value == _Sensor.FactoryPassword;
                        return isFactoryUnlocked ? OK : ParameterTable.INVALID_ARGS;
                    }
                    if (parts[1].Equals("datum", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!value.StartsWith("{") || !value.EndsWith("}"))
                        {
                            return ParameterTable.INVALID_ARGS;
                        }
                        lock (_Datums)
                        {
                            int slot = Array.FindIndex(_Datums, datum => datum != null && DatumID(datum) == DatumID(value));
                            if (slot < 0)
                            {
                                slot = Array.IndexOf(_Datums, null);
                            }
                            if (slot < 0)
                            {
                                return ParameterTable.VALUE_OUT_OF_RANGE;
                            }
                            _Datums[slot] = value;
                        }
                        return OK;
                    }
                    if (parts[1].Equals("eraseusersettings", StringComparison.OrdinalIgnoreCase))
                    {
                        _Sensor.Parameters.EraseUserSettings();
                        return OK;
                    }
                    return _Sensor.Parameters.Set(parts[1], value, isFactoryUnlocked) ?? OK;

                case "DO":
                    if (parts.Length < 2)
                    {
                        return ParameterTable.INVALID_ARGS;
                    }
                    switch (parts[1].ToUpperInvariant())
                    {
                        case "REBOOT":
                            isFactoryUnlocked = false;
                            _Sensor.Reboot();
                            return OK;
                        case "TRIGGER":
                            _Sensor.PublishFrame();
                            return OK;
                        case "SAVEFACTORY":
                            return isFactoryUnlocked ? OK : ParameterTable.NOT_SUPPORTED;
                        case "DATUMDISABLE":
                            int mask;
                            if (parts.Length < 3 || !int.TryParse(parts[2], out mask))
                            {
                                return ParameterTable.INVALID_ARGS;
                            }
                            lock (_Datums)
                            {
                                for (int slot = 0; slot < MAXIMUM_DATUMS; slot++)
                                {
                                    if (mask == 255 || (mask & (1 << slot)) != 0)
                                    {
                                        _Datums[slot] = null;
                                    }
                                }
                            }
                            return OK;
                        default:
                            return COMMAND_NOT_FOUND;
                    }

                case "UPLOAD":
                    return ReceiveUpload(line, input, output);

                default:
                    return INVALID_COMMAND;
            }
        }

        private static string DatumID(string datum)
        {
            string[] fields = datum.TrimStart('{').TrimEnd('}').Split(new[] { ',' }, 19);
            return fields[fields.Length - 1];
        }

        /// <summary>
        /// "Upload location length crc": answers OK, takes length bytes, then answers OK when
        /// their CRC-32 is the announced one and FAILED UPLOAD when it is not.
        /// </summary>
        private string ReceiveUpload(string line, Stream input, Stream output)
        {
            string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            int length;
            uint announcedCrc;
            if (parts.Length != 4 ||
                !int.TryParse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture, out length) ||
                !uint.TryParse(parts[3], NumberStyles.None, CultureInfo.InvariantCulture, out announcedCrc) ||
                length <= 0 || length > MAXIMUM_UPLOAD_BYTES)
            {
                return ParameterTable.INVALID_ARGS;
            }
            byte[] ok = Encoding.ASCII.GetBytes(OK + "\r\n");
            output.Write(ok, 0, ok.Length);

            byte[] bytes = new byte[length];
            int received = 0;
            while (received < length)
            {
                int count = input.Read(bytes, received, length - received);
                if (count <= 0)
                {
                    throw new IOException("upload cut short");
                }
                received += count;
            }
            if (Crc32.Update(Crc32.SEED, bytes, 0, length) != announcedCrc)
            {
                return FAILED_UPLOAD;
            }
            _Sensor.RecordUpload(parts[1], bytes, announcedCrc);
            return OK;
        }

        /// <summary>
        /// One line without its CR LF (or LF); null once the client has closed.
        /// </summary>
        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return line.Length > 0 ? line.ToString() : null;
                }
                if (b == '\n')
                {
                    return line.ToString().TrimEnd('\r');
                }
                line.Append((char)b);
            }
        }
    }
}
