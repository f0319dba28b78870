/*
 * Drives a simple manipulator over the PRO4 protocol as a three-state device: stationary, opening
 * or closing. Control_Open and Control_Close turn button durations into a state change through
 * SetState, which flags a command and arms a retry counter. The polling side reads
 * CountPacketsToSend and NextPacketToSend; the latter builds a custom-command packet whose payload
 * byte 6 encodes the state, then clears the pending flag. After that the same state is resent
 * while retries remain and at least RetryTimeout ms have passed since
 * CommStatistics.LastTransmissionTime.
 */
using System;
using SolviVia.Communication;
using SolviVia.Device;

namespace SolviVia
{
    internal class OverrideInterface
    {

    }

    /// <summary>
    /// Represents the Simple Manipulator
    /// </summary>
    public class Manipulator : Protocol_PRO4_IDevice
    {
        public enum State
        {
            Stationary=0,
            Opening,
            Closing
        }

        public object Lock {get;private set;}
        public CommStats CommStatistics { get; set; }
        private State state;

        public virtual void ResetCommunications()
        {
            // Clearing the consecutive miss count and re-enabling comms lets polling resume for
            // this device.
            this.CommStatistics.ConsecutiveMissedResponseCount = 0;
            CommsDisabled = false;
        }

        /// <summary>
        /// Tells the library to stop sending ALL to this device. Designed to be overwritten.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public virtual bool CommsDisabled { get; set; }

        /// <summary>
        /// With 15 armed, one state change is sent 15 times in all: the first send drops the
        /// counter to 14, and each resend lowers it until it reaches 0.
        /// </summary>
        private const uint Retries = 15;
        private uint RetryCount;
        private bool _CommandPending;

        public bool IsOpening {
            get
            {
                return (this.state == State.Opening) ? true : false;
            }
        }

        public bool IsClosing
        {
            get
            {
                return (this.state == State.Closing) ? true : false;
            }
        }

        private SolviVia.Communication.CSR csr { get; set; }

        /// <summary>
        /// Minimum gap in milliseconds between the last transmission and a resend.
        /// </summary>
        private int RetryTimeout = 100; //ms
        /// <summary>
        /// One buffer is shared by all three packet builders; only byte 6 changes, and the other
        /// bytes stay as set here.
        /// </summary>
        private byte[] Manip_Payload = {0x35, 0x49, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};

        public Manipulator()
        {
            this.Lock = new object();
            CommStatistics = new CommStats();
        }



        #region IDevice Members
        public string DeviceName
        {
            get
            {
                return "Simple Manipulator";
            }
            set
            {
                //Do Nothing
            }
        }

        #endregion

        #region IDevice Members


        public bool UsesRawComms
        {
            get { return false; }
        }

        public byte DeviceType
        {
            get
            {
                return (byte)DeviceTypes.DEVICE_MANIPULATOR;
            }
            set
            {
                //Do Nothing
            }
        }

        public byte NetworkID
        {
            get
            {
                return 0x42;
            }
            set
            {
                // Do Nothing
            }
        }

        public byte NetworkGroupID
        {
            get { return 1; }
            set
            {
                // Do Nothing
            }
        }

        /// <returns>
        ///     true if successful and comms time stamping should continue.
        ///     false if failed and comms time stamping should stop.
        /// </returns>
        public bool HandleResponse_DeviceSpecific(int responseTypeId, byte[] payload)
        {
            return true;
        }

        public void HandleResponse_CSR(uint addr, byte[] payload)
        {
            ;
        }

        

        public bool CommandPending
        {
            // Pending either from an explicit flag set by SetState or because a resend is due, for
            // example RetryCount 5 and 120 ms since the last transmission.
            get { return _CommandPending || (RetryCount > 0 && (DateTime.Now - this.CommStatistics.LastTransmissionTime).TotalMilliseconds >= this.RetryTimeout); }
            set { _CommandPending = value; }
        }

        public uint CountPacketsToSend
        {
            // At most one packet per poll, and none while comms are disabled.
            get { return (CommandPending && !CommsDisabled ? (uint)1 : (uint)0); }
        }

        private Protocol_PRO4_Packet BuildPacket_Open()
        {

            // Byte 6 selects the action: 3 opens, 2 closes, 0 stops.
            this.Manip_Payload[6] = 3;
            Protocol_PRO4_Packet pkt = Protocol_PRO4_Packet.Build_Request(this.NetworkID,
                        0, Protocol_PRO4_Packet.ADDR_CUSTOM_COMMAND, Manip_Payload);
            
            return pkt;
        }

        private Protocol_PRO4_Packet BuildPacket_Close()
        {
            this.Manip_Payload[6] = 2;
            Protocol_PRO4_Packet pkt = Protocol_PRO4_Packet.Build_Request(this.NetworkID,
                        0, Protocol_PRO4_Packet.ADDR_CUSTOM_COMMAND, Manip_Payload);
            return pkt;
        }

        private Protocol_PRO4_Packet BuildPacket_Stationary()
        {
            this.Manip_Payload[6] = 0;
            Protocol_PRO4_Packet pkt = Protocol_PRO4_Packet.Build_Request(this.NetworkID,
                        0, Protocol_PRO4_Packet.ADDR_CUSTOM_COMMAND, Manip_Payload);

            return pkt;
        }


        public Protocol_PRO4_Packet NextPacketToSend
        {
            get
            {
                Protocol_PRO4_Packet pkt = null;
                // The packet is built from the current state, so a state change between resends
                // makes the remaining resends carry the new state.
                if (this.CommandPending || (RetryCount > 0 && (DateTime.Now - this.CommStatistics.LastTransmissionTime).TotalMilliseconds >= this.RetryTimeout))
                {
                    switch (this.state)
                    {
                        case State.Opening:
                            pkt = this.BuildPacket_Open();
                            break;
                        case State.Closing:
                            pkt = this.BuildPacket_Close();
                            break;
                        case State.Stationary:
                            pkt = this.BuildPacket_Stationary();
                            break;
                    }

                    // Clearing the flag here makes later packets depend only on the retry counter
                    // and the timeout.
                    if (RetryCount > 0) RetryCount--;
                    this.CommandPending = false;
                }
                return pkt;
            }
        }

        public bool IsConnected
        {
            get
            {
                return true; // Assumption: if device type is detected then it is connected.
            }
        }

        public uint CommsTimeout
        {
            get {return 250;}
        }

        #endregion
        
        #region Set Methods
        /// <summary>
        /// Only a real change arms a new send, so repeated Control_Open calls while already opening
        /// neither resend nor restart the retries.
        /// </summary>
        private void SetState(State _state)
        {
            if (this.state != _state)
            {
                this.state = _state;
                this.CommandPending = true;
                this.RetryCount = Manipulator.Retries;
            }
        }

        
        /// <summary>
        /// A positive duration means the button is held; zero or less means released.
        /// </summary>
        public void Control_Open(double btn_duration)
        {
            if (btn_duration > 0)
            {
                this.SetState(State.Opening);
            }
            else
            {
                // Releasing open stops the jaw only if it is opening, so a release cannot cancel a
                // close in progress.
                if (this.state == State.Opening)
                {
                    this.SetState(State.Stationary);
                }
            }
        }

        public void Control_Close(double btn_duration)
        {
            if (btn_duration > 0)
            {
                this.SetState(State.Closing);
            }
            else
            {
                if (this.state == State.Closing)
                {
                    this.SetState(State.Stationary);
                }
            }
        }
        #endregion
    }
}
