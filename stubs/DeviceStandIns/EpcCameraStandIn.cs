// Stands in for the EPC / MIDEVIO time-of-flight camera's command port (TCP, 192.168.7.2:50660 on
// the camera): it answers the line-feed ended ASCII requests "getBWSorted" with the grayscale plane
// and "getDCSSorted" with the four DCS planes one after another, all as 16-bit little-endian
// words, taken from the planes the caller gives it. Other requests get no answer.
using System.IO;
using System.Net.Sockets;

namespace DeviceStandIns
{
    public class EpcCameraStandIn : TcpDeviceStandIn
    {
        readonly object _PlanesLock = new object();
        ushort[] _Grayscale = new ushort[0];
        ushort[][] _DCSFrames = new ushort[0][];

        public EpcCameraStandIn(int port)
            : base(port)
        {
        }

        /// <summary>
        /// Grayscale plane returned by the next getBWSorted requests.
        /// </summary>
        public void SetGrayscale(ushort[] pixels)
        {
            lock (_PlanesLock)
            {
                _Grayscale = pixels;
            }
        }

        /// <summary>
        /// DCS planes (raw sensor words, 0x800 = zero) returned by the next getDCSSorted requests.
        /// </summary>
        public void SetDCSFrames(ushort[] dcs0, ushort[] dcs1, ushort[] dcs2, ushort[] dcs3)
        {
            lock (_PlanesLock)
            {
                _DCSFrames = new[] { dcs0, dcs1, dcs2, dcs3 };
            }
        }

        protected override void Serve(NetworkStream stream)
        {
            string request;
            while ((request = ReadLine(stream)) != null)
            {
                ushort[][] planes;
                lock (_PlanesLock)
                {
                    if (request == "getBWSorted")
                    {
                        planes = new[] { _Grayscale };
                    }
                    else if (request == "getDCSSorted")
                    {
                        planes = _DCSFrames;
                    }
                    else
                    {
                        continue;
                    }
                }

                MemoryStream reply = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(reply);
                foreach (ushort[] plane in planes)
                {
                    foreach (ushort value in plane)
                    {
                        writer.Write(value);
                    }
                }
                stream.Write(reply.ToArray(), 0, (int)reply.Length);
            }
        }
    }
}
