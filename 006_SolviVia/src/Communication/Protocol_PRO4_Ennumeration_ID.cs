/*
 * Plain data holder pairing a node ID, group ID, device type byte and serial string with a
 * Protocol_PRO4_IDevice reference; it has no behaviour of its own.
 */
using System;


using SolviVia.Communication;


namespace SolviVia.Communication
{
    public class Protocol_PRO4_Ennumeration_ID {
        
        public byte nodeID { get; set; }
        public byte groupID { get; set; }
		public byte deviceType { get; set; }
		public String sn { get; set; }

        public Protocol_PRO4_IDevice deviceActual;
        
        public Protocol_PRO4_Ennumeration_ID() {
            
        }
    }
}
