using System;

namespace SolviVia.Communication
{
    /// <summary>
    /// Carries a received PRO4 packet to PacketRx subscribers.
    /// </summary>
    public class Protocol_PRO4_Packet_EventArgs : EventArgs
    {
        public Protocol_PRO4_Packet packet { get; private set; }
        public Protocol_PRO4_Packet_EventArgs(Protocol_PRO4_Packet p)
        {
            this.packet = p;
        }
    }
}
