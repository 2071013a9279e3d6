/*
 * Runs one background loop that, while enabled, sends request packets through a UDP socket bound
 * to each IPv4 interface and then waits up to 100 ms on those same sockets for replies, parsing
 * each reply into a DiscoveryPacket. Replies, manual injections and interface refreshes change the
 * lock-guarded lists first and then repeat the change on the observable collections through
 * OnGUIThread. A settings change reuses the same sockets and framing. Enabling starts the thread,
 * and disabling blocks until the loop finishes its current pass.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TOF3DLibrary
{
    /// <summary>
    /// Finds sensors over UDP. While enabled, it sends a discovery request from every available
    /// network interface once a second and turns each reply (a DiscoveryPacket) into a
    /// SensorDescriptor, one per sensor key.
    /// Request and reply share the DiscoveryPacket framing: a reversed 4-char tag, the reversed
    /// "DISC" header, a big-endian 32-bit ID, then NUL-terminated "key=value," ASCII data. The
    /// request's tag is "TofQ", a settings change is "TofS", and a sensor replies with "TofR".
    /// </summary>
    public class BannerDiscoveryService
    {
        /// <summary>
        /// Port that SendPacket sends to unless DiscoveryPortNumber is changed.
        /// </summary>
        public const int DEFAULT_DISCOVERY_PORT_NUMBER = 30303;
        /// <summary>
        /// Tags go out reversed, so CreatePacket writes this one as "QfoT".
        /// </summary>
        public const string REQUEST_TAG = "TofQ";
        public const string CHANGE_SETTINGS_TAG = "TofS";
        /// <summary>
        /// Requests are sent only when this interval has elapsed, and each pass waits up to 100 ms,
        /// so requests go out about 1000 to 1100 ms apart.
        /// </summary>
        public const int DISCOVERY_INTERVAL_MSEC = 1000;
        /// <summary>
        /// ThreadBody calls the refresh once, unforced, when the loop starts.
        /// </summary>
        public const int INTERFACE_REFRESH_INTERVAL_MSEC = 10000;

        /// <summary>
        /// Raised only when a descriptor is newly added, never when an existing descriptor is
        /// updated in place.
        /// </summary>
        public class DiscoverListUpdatedEventArgs : EventArgs
        {
            public readonly SensorDescriptor DescriptorNew;

            public DiscoverListUpdatedEventArgs(SensorDescriptor descriptorNew)
            {
                DescriptorNew = descriptorNew;
            }
        }

        public event EventHandler<DiscoverListUpdatedEventArgs> Updated;

        /// <summary>
        /// Where requests go: the broadcast address by default, or one sensor's address.
        /// </summary>
        public string DiscoveryIPAddress { get; set; } = "255.255.255.255";
        /// <summary>
        /// SendPacket reads this on every send, so a change applies to the next request.
        /// </summary>
        public int DiscoveryPortNumber { get; set; } = DEFAULT_DISCOVERY_PORT_NUMBER;

        /// <summary>
        /// When set, the observable collections and Updated are handed to the synchronization
        /// context (the GUI thread) that created the service.
        /// </summary>
        public bool SupportsGUIThread { get; set; } = true;

        /// <summary>
        /// Master list, searched by KeyValue and written only under _Lock;
        /// ObservableDiscoveredSensors mirrors it later through OnGUIThread.
        /// </summary>
        public readonly List<SensorDescriptor> MultiThreadedDiscoveredSensors = new List<SensorDescriptor>();
        public readonly ObservableCollection<SensorDescriptor> ObservableDiscoveredSensors = new ObservableCollection<SensorDescriptor>();
        public readonly ObservableCollection<NetworkInterface> ObservableNetworkInterfaces = new ObservableCollection<NetworkInterface>();

        /// <summary>
        /// Guards both lists and _InterfacesRefreshed, and is held while packets are sent so the
        /// interface list cannot change mid-send.
        /// </summary>
        private readonly object _Lock = new object();
        /// <summary>
        /// Captured from the constructing thread; when it is null, OnGUIThread runs actions inline
        /// on the calling thread.
        /// </summary>
        private readonly SynchronizationContext _GUIContext = SynchronizationContext.Current;
        /// <summary>
        /// Matched to adapters by Id on each refresh.
        /// </summary>
        private readonly List<NetworkInterface> _NetworkInterfaces = new List<NetworkInterface>();
        /// <summary>
        /// MinValue makes the first unforced refresh always run.
        /// </summary>
        private DateTime _InterfacesRefreshed = DateTime.MinValue;
        private Thread _Thread;
        /// <summary>
        /// Volatile so the loop sees the cleared flag set from another thread.
        /// </summary>
        private volatile bool _IsEnabled;
        /// <summary>
        /// Pre-incremented in CreatePacket, so the first packet carries ID 1.
        /// </summary>
        private uint _PacketID;

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                // Setting the current value again does nothing, so a second true never starts a
                // second thread.
                if (value == _IsEnabled)
                {
                    return;
                }
                _IsEnabled = value;
                if (value)
                {
                    // A background thread does not keep the process alive.
                    _Thread = new Thread(ThreadBody) { IsBackground = true, Name = "Discovery" };
                    _Thread.Start();
                }
                else
                {
                    // Blocks the caller until the loop sees the cleared flag and returns.
                    _Thread.Join();
                }
            }
        }

        /// <summary>
        /// While the loop is enabled, the next reply from a sensor adds it again.
        /// </summary>
        public void RemoveAllSensorDescriptors()
        {
            lock (_Lock)
            {
                MultiThreadedDiscoveredSensors.Clear();
            }
            OnGUIThread(() => ObservableDiscoveredSensors.Clear());
        }

        /// <summary>
        /// Re-reads the host's IPv4 interfaces and opens a socket on each new one. Without force
        /// this happens at most every INTERFACE_REFRESH_INTERVAL_MSEC.
        /// </summary>
        public void RefreshAvailableNetworkInterfaces(bool force)
        {
            lock (_Lock)
            {
                // Example: a refresh made 3000 ms ago gives 3000 < 10000, so an unforced call
                // returns at once.
                if (!force && (DateTime.Now - _InterfacesRefreshed).TotalMilliseconds < INTERFACE_REFRESH_INTERVAL_MSEC)
                {
                    return;
                }
                _InterfacesRefreshed = DateTime.Now;
                // Mark-and-sweep: every known interface is marked, each one still present is
                // unmarked below, and those left marked are removed afterwards.
                foreach (NetworkInterface known in _NetworkInterfaces)
                {
                    known.Refreshing = true;
                }
                foreach (var adapter in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    var properties = adapter.GetIPProperties();
                    // Adapters without an IPv4 unicast address are skipped, so they stay marked
                    // and get removed.
                    var unicast = properties.UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                    if (unicast == null)
                    {
                        continue;
                    }
                    NetworkInterface networkInterface = _NetworkInterfaces.FirstOrDefault(n => n.Id == adapter.Id);
                    if (networkInterface == null)
                    {
                        networkInterface = new NetworkInterface(adapter.Id);
                        _NetworkInterfaces.Add(networkInterface);
                        OnGUIThread(() => ObservableNetworkInterfaces.Add(networkInterface));
                    }
                    networkInterface.Refreshing = false;
                    networkInterface.Name = adapter.Name;
                    networkInterface.Description = adapter.Description;
                    networkInterface.Type = adapter.NetworkInterfaceType;
                    networkInterface.OperationalStatus = adapter.OperationalStatus;
                    networkInterface.MACAddress = adapter.GetPhysicalAddress().ToString();
                    networkInterface.SubnetMask = unicast.IPv4Mask == null ? null : unicast.IPv4Mask.ToString();
                    var gateway = properties.GatewayAddresses.FirstOrDefault(g => g.Address.AddressFamily == AddressFamily.InterNetwork);
                    networkInterface.Gateway = gateway == null ? null : gateway.Address.ToString();
                    networkInterface.Dns = string.Join(",", properties.DnsAddresses.Select(a => a.ToString()));
                    try
                    {
                        // If the IPv4 properties throw, DHCPEnabled keeps its earlier value.
                        networkInterface.DHCPEnabled = adapter.GetIPProperties().GetIPv4Properties().IsDhcpEnabled;
                    }
                    catch (Exception)
                    {
                    }
                    // The socket is reopened only when the address changes or no socket exists, so
                    // a failed bind is retried on every refresh.
                    if (networkInterface.IPAddress != unicast.Address.ToString() || networkInterface.TransmitSocket == null)
                    {
                        networkInterface.IPAddress = unicast.Address.ToString();
                        OpenTransmitSocket(networkInterface);
                    }
                }
                // ToList copies the matches so that the list can be modified while iterating.
                foreach (NetworkInterface gone in _NetworkInterfaces.Where(n => n.Refreshing).ToList())
                {
                    gone.TransmitSocket?.Close();
                    _NetworkInterfaces.Remove(gone);
                    OnGUIThread(() => ObservableNetworkInterfaces.Remove(gone));
                }
            }
        }

        /// <summary>
        /// Adds a hand-entered sensor unless one with the same key is known; returns the
        /// descriptor that the list holds.
        /// </summary>
        public SensorDescriptor InjectManualSensorDescriptor(SensorDescriptor descriptor)
        {
            lock (_Lock)
            {
                // A duplicate key returns the held descriptor and raises no Updated event.
                SensorDescriptor known = MultiThreadedDiscoveredSensors.FirstOrDefault(d => d.KeyValue == descriptor.KeyValue);
                if (known != null)
                {
                    return known;
                }
                MultiThreadedDiscoveredSensors.Add(descriptor);
            }
            // Runs outside the lock so that, with no GUI context, handlers running inline do not
            // hold _Lock.
            OnGUIThread(() =>
            {
                ObservableDiscoveredSensors.Add(descriptor);
                Updated?.Invoke(this, new DiscoverListUpdatedEventArgs(descriptor));
            });
            return descriptor;
        }

        /// <summary>
        /// Broadcasts new name and network settings to the sensor with the descriptor's MAC address,
        /// which applies them even while it is on another subnet. No reply is awaited.
        /// </summary>
        public void ChangeSensorPropertiesViaUDP(SensorDescriptor descriptor, string sensorName, string ipAddress, string subnetMask, string gatewayAddress, int dhcpMode, int industrialProtocolMode)
        {
            // Fields go out in this order as one "key=value" list, and CreatePacket adds the
            // terminating NUL.
            string data = "MAC=" + descriptor.MACAddress + ",Name=" + sensorName + ",IP=" + ipAddress + ",NetMask=" + subnetMask +
                ",Gateway=" + gatewayAddress + ",DHCPMode=" + dhcpMode + ",IndustrialProtocolMode=" + industrialProtocolMode;
            byte[] packet = CreatePacket(CHANGE_SETTINGS_TAG, data);
            lock (_Lock)
            {
                foreach (NetworkInterface networkInterface in _NetworkInterfaces)
                {
                    // Sent to DiscoveryIPAddress through every interface, not to the descriptor's
                    // own address.
                    SendPacket(networkInterface, packet);
                }
            }
        }

        private void ThreadBody()
        {
            RefreshAvailableNetworkInterfaces(false);
            // MinValue makes the first pass send a request immediately.
            DateTime nextRequest = DateTime.MinValue;
            byte[] buffer = new byte[2048];
            while (_IsEnabled)
            {
                List<Socket> sockets;
                lock (_Lock)
                {
                    if (DateTime.Now >= nextRequest)
                    {
                        nextRequest = DateTime.Now.AddMilliseconds(DISCOVERY_INTERVAL_MSEC);
                        byte[] request = CreatePacket(REQUEST_TAG, "");
                        foreach (NetworkInterface networkInterface in _NetworkInterfaces)
                        {
                            SendPacket(networkInterface, request);
                        }
                    }
                    // The socket list is copied under the lock so that waiting happens without
                    // holding it, and the copy is fresh each pass because Socket.Select trims it.
                    sockets = _NetworkInterfaces.Where(n => n.TransmitSocket != null).Select(n => n.TransmitSocket).ToList();
                }
                if (sockets.Count == 0)
                {
                    Thread.Sleep(100);
                    continue;
                }
                try
                {
                    // 100000 microseconds is 100 ms; on return, the list holds only the sockets
                    // that have data to read.
                    Socket.Select(sockets, null, null, 100000);
                }
                catch (Exception)
                {
                    // A failed wait, for example on a socket closed by a refresh, skips to the
                    // next pass.
                    continue;
                }
                foreach (Socket socket in sockets)
                {
                    int length;
                    try
                    {
                        // The socket was reported readable, so this does not block.
                        length = socket.Receive(buffer);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    // The reader covers only the bytes received, so parsing cannot read stale data
                    // from earlier datagrams.
                    using (BinaryReader reader = new BinaryReader(new MemoryStream(buffer, 0, length), Encoding.ASCII))
                    {
                        DiscoveryPacket packet;
                        try
                        {
                            // Truncated datagrams end in EndOfStreamException and are dropped, and
                            // null results are ignored.
                            packet = DiscoveryPacket.ParsePacket(reader, length);
                        }
                        catch (EndOfStreamException)
                        {
                            continue;
                        }
                        if (packet != null)
                        {
                            try
                            {
                                AddOrUpdateSensor(packet);
                            }
                            catch (FormatException)
                            {
                                // a reply whose fields don't parse describes no sensor
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Known keys are updated in place without events; new keys are added to both lists and
        /// announced.
        /// </summary>
        private void AddOrUpdateSensor(DiscoveryPacket packet)
        {
            SensorDescriptor descriptor;
            lock (_Lock)
            {
                descriptor = MultiThreadedDiscoveredSensors.FirstOrDefault(d => d.KeyValue == packet.KeyValue);
                if (descriptor != null)
                {
                    // The observable collection holds this same instance, so the update reaches it
                    // without a post.
                    descriptor.UpdateDynamicPacketData(packet);
                    return;
                }
                descriptor = new SensorDescriptor(packet);
                MultiThreadedDiscoveredSensors.Add(descriptor);
            }
            OnGUIThread(() =>
            {
                ObservableDiscoveredSensors.Add(descriptor);
                Updated?.Invoke(this, new DiscoverListUpdatedEventArgs(descriptor));
            });
        }

        /// <summary>
        /// Example: a request with ID 1 becomes "QfoT", "CSID", the 32-bit ID, then a single NUL
        /// because the data is empty.
        /// </summary>
        private byte[] CreatePacket(string tag, string data)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(Encoding.ASCII.GetBytes(new string(tag.Reverse().ToArray())));
            writer.Write(Encoding.ASCII.GetBytes(new string("DISC".Reverse().ToArray())));
            writer.WriteUInt32BigEndian(++_PacketID);
            writer.Write(Encoding.ASCII.GetBytes(data));
            writer.Write((byte)0);
            return stream.ToArray();
        }

        private void OpenTransmitSocket(NetworkInterface networkInterface)
        {
            // The old socket is closed before its replacement is opened, so one interface never
            // holds two sockets.
            networkInterface.TransmitSocket?.Close();
            networkInterface.TransmitSocket = null;
            try
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                socket.EnableBroadcast = true;
                // Port 0 lets the OS choose a port; sensors reply to that port, which is why the
                // same socket is read for replies.
                socket.Bind(new IPEndPoint(IPAddress.Parse(networkInterface.IPAddress), 0));
                // Assigned only after a successful bind, so on failure the interface has no
                // socket, sends nothing and is left out of the wait.
                networkInterface.TransmitSocket = socket;
            }
            catch (Exception)
            {
            }
        }

        private void SendPacket(NetworkInterface networkInterface, byte[] packet)
        {
            try
            {
                // An unparsable DiscoveryIPAddress throws here, and the exception is swallowed, so
                // nothing is sent.
                networkInterface.TransmitSocket?.SendTo(packet, new IPEndPoint(IPAddress.Parse(DiscoveryIPAddress), DiscoveryPortNumber));
            }
            catch (Exception)
            {
            }
        }

        private void OnGUIThread(Action action)
        {
            if (SupportsGUIThread && _GUIContext != null)
            {
                // Post is asynchronous, so the discovery thread never waits for the GUI thread.
                _GUIContext.Post(state => action(), null);
            }
            else
            {
                // Without a context, Updated handlers run on the caller's thread, which for
                // replies is the discovery thread.
                action();
            }
        }
    }
}
