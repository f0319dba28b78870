/*
 * Pairs an IPEndPoint with a UdpClient in two public fields.
 */
using System.Net.Sockets;
using System.Net;

namespace SolviVia
{
	namespace Communication
	{
        public class UdpState
        {
            public IPEndPoint e;
            public UdpClient u;
        }

	}
}
