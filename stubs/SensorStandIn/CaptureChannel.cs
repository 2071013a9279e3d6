// Stands in for the time-of-flight sensor's capture channel (TCP, the sensor's is 32200) that the
// library's BannerCapturePort reads: each export is a standard export header and a payload (type
// 1000 = 3D capture, 1100 = industrial protocol map, 1101 = industrial protocol event). It obeys
// the 72-byte commands that BannerCapturePortCommand builds: 100 = image export (mode, packages),
// 200 = industrial protocol export, 1000 = playback of an uploaded A/X/Y/Z image, 10 = reboot.
// The viewer's own image upload, told apart by its size field (18), is played back as 1000's is.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SensorStandIn
{
    public class CaptureChannel
    {
        private const ushort COMMAND_EXPORT_IMAGES = 100;
        private const ushort COMMAND_EXPORT_INDUSTRIAL = 200;
        private const ushort COMMAND_PLAYBACK_POINT_CLOUD = 1000;
        private const ushort ARGUMENT_PAYLOAD_SIZE_BYTES = 10;
        private const ushort ARGUMENT_EXPORT_CONTROL_MODE = 30;
        private const ushort ARGUMENT_POINT_CLOUD_PACKAGES = 50;
        private const ushort ARGUMENT_IMAGE_WIDTH = 70;
        private const ushort ARGUMENT_IMAGE_HEIGHT = 71;
        private const ushort IMAGE_UPLOAD_HEADER_SIZE = 18;
        private const uint MODE_OFF = 0;
        private const uint MODE_CONTINUOUS = 1;
        private const uint MODE_ONE_SHOT = 2;
        private const uint PACKAGES_ALL = 0;
        private const uint PACKAGES_HEADER_ONLY = 9999;

        /// <summary>
        /// Package selections of the export command and the plane types each one lets through.
        /// </summary>
        private static readonly Dictionary<uint, byte[]> PACKAGE_TYPES = new Dictionary<uint, byte[]>
        {
            { 1, new byte[] { 102 } }, { 2, new byte[] { 101 } }, { 5, new byte[] { 112 } },
            { 20, new byte[] { 102, 101 } }, { 30, new byte[] { 102, 110, 111, 112 } },
            { 40, new byte[] { 102, 101, 110, 111, 112 } }, { 50, new byte[] { 110, 111, 112 } },
            { PACKAGES_HEADER_ONLY, new byte[0] },
        };

        private class Client
        {
            public Socket Socket;
            public uint ExportMode;
            public uint Packages;
            public bool IsIndustrialExport;
        }

        private readonly StandInSensor _Sensor;
        private readonly List<Client> _Clients = new List<Client>();
        private TcpListener _Listener;
        private int _ExportCommandsReceived;

        public int Port { get; private set; }

        public int ExportCommandsReceived { get { return _ExportCommandsReceived; } }

        public CaptureChannel(StandInSensor sensor)
        {
            _Sensor = sensor;
        }

        public void Start(IPAddress address, int port)
        {
            _Listener = new TcpListener(address, port);
            _Listener.Start();
            Port = ((IPEndPoint)_Listener.LocalEndpoint).Port;
            new Thread(AcceptClients) { IsBackground = true, Name = "StandIn capture accept" }.Start();
        }

        public void Stop()
        {
            _Listener?.Stop();
            lock (_Clients)
            {
                foreach (Client client in _Clients)
                {
                    client.Socket.Close();
                }
                _Clients.Clear();
            }
        }

        public int SendFrame(uint frameNumber, ushort width, ushort height, IList<FrameBuilder.Plane> planes, bool damagePayload)
        {
            int sent = 0;
            foreach (Client client in Snapshot())
            {
                if (client.ExportMode == MODE_OFF)
                {
                    continue;
                }
                List<FrameBuilder.Plane> selected = planes as List<FrameBuilder.Plane> ?? new List<FrameBuilder.Plane>(planes);
                byte[] types;
                if (client.Packages != PACKAGES_ALL && PACKAGE_TYPES.TryGetValue(client.Packages, out types))
                {
                    selected = selected.FindAll(p => Array.IndexOf(types, p.Type) >= 0);
                }
                byte[] payload = FrameBuilder.Capture(_Sensor.Parameters, frameNumber, (uint)_Sensor.BootCount, _Sensor.UpTimeMsec,
                                                      width, height, selected, damagePayload);
                if (Send(client, FrameBuilder.PAYLOAD_3D_CAPTURE, frameNumber, payload))
                {
                    sent++;
                }
                if (client.ExportMode == MODE_ONE_SHOT)
                {
                    client.ExportMode = MODE_OFF;
                }
            }
            return sent;
        }

        public int SendIndustrial(ushort payloadType, uint instance, byte[] payload)
        {
            int sent = 0;
            foreach (Client client in Snapshot())
            {
                if (client.IsIndustrialExport && Send(client, payloadType, instance, payload))
                {
                    sent++;
                }
            }
            return sent;
        }

        private List<Client> Snapshot()
        {
            lock (_Clients)
            {
                return new List<Client>(_Clients);
            }
        }

        private bool Send(Client client, ushort payloadType, uint instance, byte[] payload)
        {
            byte[] export = FrameBuilder.Export(payloadType, _Sensor.Parameters.GetInteger("Protocol"), instance, payload);
            try
            {
                lock (client)
                {
                    client.Socket.Send(export);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void AcceptClients()
        {
            try
            {
                while (true)
                {
                    Socket socket = _Listener.AcceptSocket();
                    // from protocol 27 on the client sets the export itself; until then header only
                    bool hasExportControl = _Sensor.Parameters.GetInteger("Protocol") >= 27;
                    Client client = new Client { Socket = socket, ExportMode = MODE_CONTINUOUS, Packages = hasExportControl ? PACKAGES_HEADER_ONLY : PACKAGES_ALL };
                    lock (_Clients)
                    {
                        _Clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "StandIn capture client" }.Start();
                }
            }
            catch (Exception)
            {
                // listener stopped
            }
        }

        /// <summary>
        /// Reads commands: u16 version, u16 size, u16 command, u16 argument count, then argument
        /// slots of u16 id, u16 type, u32 value up to size; a playback payload follows its command.
        /// An image upload has u16 version, u16 size (18), u16 width, u16 height, u16 package
        /// count, the package IDs 102, 110, 111, 112 and zero bytes up to size, then the planes.
        /// </summary>
        private void Serve(Client client)
        {
            try
            {
                using (NetworkStream stream = new NetworkStream(client.Socket, false))
                {
                    BinaryReader reader = new BinaryReader(stream);
                    while (true)
                    {
                        reader.ReadUInt16();
                        ushort size = reader.ReadUInt16();
                        ushort command = reader.ReadUInt16();
                        ushort argumentCount = reader.ReadUInt16();
                        if (size < 8 || size > 1024)
                        {
                            break;
                        }
                        if (size == IMAGE_UPLOAD_HEADER_SIZE)
                        {
                            uint payloadBytes = (uint)(command * argumentCount * 2 * reader.ReadUInt16());
                            reader.ReadBytes(size - 10);
                            Obey(client, COMMAND_PLAYBACK_POINT_CLOUD, new Dictionary<ushort, uint> { { ARGUMENT_PAYLOAD_SIZE_BYTES, payloadBytes },
                                { ARGUMENT_IMAGE_WIDTH, command }, { ARGUMENT_IMAGE_HEIGHT, argumentCount } }, reader);
                            continue;
                        }
                        Dictionary<ushort, uint> arguments = new Dictionary<ushort, uint>();
                        for (int slot = 0; slot < (size - 8) / 8; slot++)
                        {
                            ushort id = reader.ReadUInt16();
                            reader.ReadUInt16();
                            uint value = reader.ReadUInt32();
                            if (id != 0)
                            {
                                arguments[id] = value;
                            }
                        }
                        reader.ReadBytes((size - 8) % 8);
                        Obey(client, command, arguments, reader);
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
                client.Socket.Close();
            }
        }

        private void Obey(Client client, ushort command, Dictionary<ushort, uint> arguments, BinaryReader reader)
        {
            uint value;
            switch (command)
            {
                case COMMAND_EXPORT_IMAGES:
                    if (arguments.TryGetValue(ARGUMENT_EXPORT_CONTROL_MODE, out value))
                    {
                        client.ExportMode = value;
                    }
                    if (arguments.TryGetValue(ARGUMENT_POINT_CLOUD_PACKAGES, out value))
                    {
                        client.Packages = value;
                    }
                    Interlocked.Increment(ref _ExportCommandsReceived);
                    break;

                case COMMAND_EXPORT_INDUSTRIAL:
                    client.IsIndustrialExport = arguments.TryGetValue(ARGUMENT_EXPORT_CONTROL_MODE, out value) && value != MODE_OFF;
                    if (client.IsIndustrialExport)
                    {
                        Send(client, FrameBuilder.PAYLOAD_INDUSTRIAL_MAP, 0, _Sensor.IndustrialMap());
                    }
                    break;

                case COMMAND_PLAYBACK_POINT_CLOUD:
                    uint payloadBytes, width, height;
                    arguments.TryGetValue(ARGUMENT_PAYLOAD_SIZE_BYTES, out payloadBytes);
                    arguments.TryGetValue(ARGUMENT_IMAGE_WIDTH, out width);
                    arguments.TryGetValue(ARGUMENT_IMAGE_HEIGHT, out height);
                    byte[] payload = reader.ReadBytes((int)payloadBytes);
                    if (width * height * 8 == payloadBytes && payloadBytes > 0)
                    {
                        // the uploaded amplitude, X, Y and Z planes become the next exported frame
                        List<FrameBuilder.Plane> planes = new List<FrameBuilder.Plane>();
                        foreach (byte type in new byte[] { 102, 110, 111, 112 })
                        {
                            short[] samples = new short[width * height];
                            Buffer.BlockCopy(payload, planes.Count * samples.Length * 2, samples, 0, samples.Length * 2);
                            planes.Add(new FrameBuilder.Plane(type, samples));
                        }
                        _Sensor.SetPlanes((ushort)width, (ushort)height, planes);
                        _Sensor.PublishFrame();
                    }
                    break;
            }
        }
    }
}
