/*
 * Holds the remote link settings that are serialized to XML. Addresses are stored as strings and
 * exposed as IPAddress through properties the serializer ignores. The defaults are a loopback
 * server, TCP port 11000, UDP ports 11001 and 11002, a 3000 negotiation timeout, server capability
 * on and auto-connect off.
 */
using System;
using System.Net;

namespace SolviVia.Communication
{
    [Serializable()]
    [System.Xml.Serialization.XmlRootAttribute("NetworkCommsPipe_Config")]
    public class NetworkCommsPipeConfig
    {
        public string My_IPAddressString;
        public string Server_IPAddressString;
        public int UDP_port_in;
        public int UDP_port_out;
        public int TCP_connect_port;
        public int NegotiationRxTimeout;
        public bool CanBeServer;
        public bool AutoConnectToServer;

        public NetworkCommsPipeConfig()
        {
            Server_IPAddressString = IPAddress.Loopback.ToString();
            TCP_connect_port = 11000;
            UDP_port_in = 11001;
            UDP_port_out = 11002;
            NegotiationRxTimeout = 3000;
            CanBeServer = true;
            AutoConnectToServer = false;
        }
        /// <summary>
        /// Ignored by the serializer; only Server_IPAddressString is written.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IPAddress Server_IPAddress
        {
            get
            {
                // An unparseable string yields null, which ConnectToRemoteServer treats as having
                // no server.
                try
                {
                    return IPAddress.Parse(Server_IPAddressString);
                }
                catch (FormatException)
                {
                    return null;
                }
            }
            set
            {
                Server_IPAddressString = value.ToString();
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public IPAddress My_IPAddress
        {
            get
            {
                IPAddress addr = null;
                try { if (My_IPAddressString != null) addr = IPAddress.Parse(My_IPAddressString); }
                catch (FormatException) { addr = null; }

                // With no parseable local address, the first IPv4 address of this host is used,
                // then loopback if there is none.
                if (addr == null)
                {
                    var host = Dns.GetHostEntry(Dns.GetHostName());
                    foreach (var ip in host.AddressList)
                    {
                        if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            return ip;
                    }
                    return IPAddress.Loopback;
                }
                else
                    return addr;
            }
            set
            {
                My_IPAddressString = value.ToString();
            }
        }
    }
}
