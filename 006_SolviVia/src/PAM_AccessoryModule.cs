using System;
using System.Linq;
using SolviVia.Communication;
using System.Xml.Serialization;
using System.IO;

namespace SolviVia
{
    /// <summary>
    /// Accessory module driven through a six-byte CSR block: GPIO direction and data, servo
    /// position, and a timer value that carries the external power level.
    /// </summary>
    public class PAM_AccessoryModule : Protocol_PRO4_IDevice
    {
        #region Internal

        /// <summary>
        /// Gets or sets the csr.
        /// </summary>
        /// <value>The csr.</value>
        CSR csr { get; set; }

        #endregion

        #region Communication

        /// <summary>
        /// Gets or sets the communication statistics.
        /// </summary>
        /// <value>The communication statistics.</value>
        public CommStats CommStatistics { get; set; }

        /// <summary>
        /// Locks this instance.
        /// </summary>
        /// <returns></returns>
        [XmlIgnore]
        public Object Lock { get; private set; }

        #endregion

        #region CSR

        /// <summary>
        /// Gets or sets the state of the gpio direction.
        /// </summary>
        /// <value>The state of the gpio direction.</value>
        [XmlIgnore]
        public int GPIO_DIRECTION { get; set; }

        /// <summary>
        /// Gets or sets the state of the gpio data.
        /// </summary>
        /// <value>The state of the gpio data.</value>
        [XmlIgnore]
        public int GPIO_DATA { get; set; }
        
        /// <summary>
        /// Gets or sets the servo.
        /// </summary>
        /// <value>The servo.</value>
        [XmlIgnore]
        public double Servo { get; set; }

        /// <summary>
        /// Gets or sets the servo target.
        /// </summary>
        /// <value>The servo target.</value>
        [XmlIgnore]
        public double ServoTarget { get; set; }

        /// <summary>
        /// Gets or sets the slew.
        /// </summary>
        /// <value>The slew.</value>
        [XmlIgnore]
        public double Slew { get; set; }

        /// <summary>
        /// Gets or sets the max limit.
        /// </summary>
        /// <value>The max limit.</value>
        [XmlIgnore]
        public double ServoMaxLimit { get; set; }

        /// <summary>
        /// Gets or sets the deadband.
        /// </summary>
        /// <value>The deadband.</value>
        [XmlIgnore]
        public double ServoDeadBand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [invert servo].
        /// </summary>
        /// <value><c>true</c> if [invert servo]; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool InvertServo { get; set; }

        /// <summary>
        /// Setting to false cuts power to this motor
        /// </summary>
        [XmlIgnore]
        bool _ExternalPowerOn = false;
        [XmlIgnore]
        public bool ExternlPowerOn
        {
            get { return _ExternalPowerOn; }
            set
            {
                if (value != _ExternalPowerOn)
                {
                    _ExternalPowerOn = value;
                    // Only a real change queues a control packet, so setting the same state again
                    // sends nothing.
                    CommandPending = true;
                }

            }
        }


        /// <summary>
        /// Gets or sets the max limit of the external power supply.
        /// </summary>
        /// <value>The max limit.</value>
        [XmlIgnore]
        public double ExternalPowerMaxLimit { get; set; }

        /// <summary>
        /// Gets or sets the timer out.
        /// </summary>
        /// <value>The timer out.</value>
        [XmlIgnore]
        public double TimerOut { get; set; }

        /// <summary>
        /// Gets or sets the analog.
        /// </summary>
        /// <value>The analog.</value>
        [XmlIgnore]
        public double Analog { get; set; }

        /// <summary>
        /// Gets or sets the event count.
        /// </summary>
        /// <value>The event count.</value>
        [XmlIgnore]
        public double EventCount { get; set; }

        #endregion

        #region Constructors

        public PAM_AccessoryModule()
            : base()
        {
            Lock = new Object();
            CommStatistics = new CommStats();
            csr = new CSR();
            CommandInitiatedComms = false;
            // Starts pending so the first poll sends the initial CSR state to the module.
            CommandPending = true;
            ServoMaxLimit = 0.75;
            Slew = 0.005;
            ServoDeadBand = 0.1;
            ExternalPowerMaxLimit = 1.0;
            // The field already defaults to false, so this assignment is a change and also marks a
            // command as pending.
            ExternlPowerOn = true;
        }

        #endregion

        #region IDevice

        #region IPRO4Device 

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        /// <value>The name of the device.</value>
        public virtual string DeviceName { get; set; }

        /// <summary>
        /// Gets a value indicating whether [uses raw comms].
        /// </summary>
        /// <value><c>true</c> if [uses raw comms]; otherwise, <c>false</c>.</value>
        public virtual bool UsesRawComms
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets the type of the device.
        /// </summary>
        /// <value>The type of the device.</value>
        public virtual byte DeviceType
        {
            // Fixed device type; the setter ignores assignments so the value cannot change.
            get { return 0x10; }
            set { }
        }

        /// <summary>
        /// The device will only accept commands from the host computer at this network id.
        /// The host computer should be 0.
        /// </summary>
        /// <value>The network ID.</value>
        public byte NetworkID { get; set; }

        /// <summary>
        /// Gets or sets the network group ID.
        /// </summary>
        /// <value>The network group ID.</value>
        public byte NetworkGroupID { get; set; }

        /// <summary>
        /// Handles the response_ device specific.
        /// </summary>
        /// <param name="responseTypeId">The response type id.</param>
        /// <param name="payload">The payload.</param>
        /// <returns></returns>
        public virtual bool HandleResponse_DeviceSpecific(int responseTypeId, byte[] payload)
        {
            // A reply clears the pending command only when comms are command initiated. Otherwise
            // the command stays pending and is sent again on every poll.
            if (CommandInitiatedComms == true)
            {
                CommandPending = false;
            }
            return (true);
        }

        /// <summary>
        /// Handles the response_ CSR registers.
        /// </summary>
        /// <param name="addr">The addr.</param>
        /// <param name="payload">The payload.</param>
        public virtual void HandleResponse_CSR(uint addr, byte[] payload)
        {
            // Reply bytes are stored first, so PropagateCSR reads the values the device just
            // reported.
            csr.CSR_SetData(addr, payload);

            if (CommandInitiatedComms == true)
            {
                CommandPending = false;
            }

            PropagateCSR();
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is host initiated.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is host initiated; otherwise, <c>false</c>.
        /// </value>
        public bool CommandInitiatedComms { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is command pending.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is command pending; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public virtual bool CommandPending { get; set; }

        /// <summary>
        /// Counts the send packets to send.
        /// </summary>
        /// <value>The count packets to send.</value>
        [XmlIgnore]
        public virtual uint CountPacketsToSend
        {
            get
            {
                // One packet at most, and none once the device counts as disconnected or comms are
                // disabled. A pending command survives until the link recovers.
                if (  (CommandPending == true) && (IsConnected == true) && (CommsDisabled == false))
                {
                    return (1);
                }
                else
                {
                    return (0);
                }
            }
        }

        /// <summary>
        /// Builds the standard control command.
        /// </summary>
        /// <returns></returns>
        protected virtual Protocol_PRO4_Packet BuildStandardControlCommand()
        {
            Protocol_PRO4_Packet packet;

            // Sends CSR bytes 0 to 5 (two GPIO bytes, servo short, timer ushort), the same layout
            // UpdateCSR writes.
            packet = Protocol_PRO4_Packet.Build_Request(NetworkID, 0x8C, 0x00, csr.CSR_GetDataCopy(0x00, 0x06));
            return (packet);
        }

        /// <summary>
        /// Gets the next packet to send.
        /// </summary>
        /// <value>The next packet to send.</value>
        [XmlIgnore]
        public virtual Protocol_PRO4_Packet NextPacketToSend
        {
            get
            {
                Protocol_PRO4_Packet packet = null;

                // Returns null when nothing is pending, so callers must check for null.
                if (CommandPending == true)
                {
                    packet = BuildStandardControlCommand();
                }

                return (packet);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsConnected
        {
            // Fifteen missed replies in a row mark the device disconnected; ResetCommunications
            // clears the count.
            get { return CommStatistics.ConsecutiveMissedResponseCount < 15; }
        }

        /// <summary>
        /// Resets the communications.
        /// </summary>
        public virtual void ResetCommunications()
        {
            CommStatistics.ConsecutiveMissedResponseCount = 0;
            CommsDisabled = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether communications are disabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is disabled; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public virtual bool CommsDisabled {  get; set; }

        /// <summary>
        /// Gets the device's T out (Turn Around Time) in u sec.
        /// </summary>
        /// <value>The device T out; Turn Around Time in u sec.</value>
        public virtual uint CommsTimeout
        {
            get { return 250; }
        }
        
        #endregion IPRO4Device

        /// <summary>
        /// Propagates the CSR.
        /// </summary>
        public virtual void PropagateCSR()
        {
            // Reads a copy of the whole CSR buffer, so later writes by UpdateCSR do not affect
            // this read.
            var Data = new MemoryStream(csr.CSR_GetDataCopy(0, (uint)csr.csr_buffer.Length));
            var ioReader = new BinaryReader(Data);

            // UpdateCSR runs before the read, so the servo and timer fields just received are
            // overwritten by local values first. Only the fields after them come from the device.
            UpdateCSR();
            GPIO_DIRECTION = ioReader.ReadByte();
            GPIO_DATA = ioReader.ReadByte();
            // Servo position field, skipped. The servo value is kept locally and not read back.
            ioReader.ReadInt16();
            TimerOut = ioReader.ReadInt16();
            Analog = ioReader.ReadUInt16();
            // Analog arrives in thousandths, so a raw 3300 becomes 3.3.
            Analog /= 1000.0;
            EventCount = ioReader.ReadUInt32();
        }

        /// <summary>
        /// Updates the CSR.
        /// </summary>
        public virtual void UpdateCSR()
        {
            // Each CSR_SetData call advances addr by the width written, so the write order below
            // fixes the byte layout.
            uint addr = 0;

            // Slew control on servo
            if (ServoTarget == 0)
            {
                // If target is 0, snap
                Servo = 0;
            }
            else
            {
                // adjust to deadband
                double max = ServoMaxLimit - ServoDeadBand;

                // Maps the target range (0, 1] onto [deadband, max limit] so the output skips the
                // deadband. With the defaults, 0.5 gives 0.1 + 0.65 * 0.5 = 0.425.
                double wish = ServoTarget;
                if (wish != 0)
                {
                    if (wish > 0)
                    {
                        wish = ServoDeadBand + max * wish;
                    }
                    else
                    {
                        wish = -ServoDeadBand + max * wish;
                    }
                }
                // end deadband


                if (Servo != wish)
                {
                    // Deadband cross events
                    if ((Math.Abs(ServoTarget) > ServoDeadBand) && (Math.Abs(Servo) < ServoDeadBand))
                    {
                        // When leaving the deadband, jump straight to its edge instead of slewing
                        // through the dead region.
                        if (wish > 0)
                        {
                            Servo = ServoDeadBand;
                        }
                        else
                        {
                            Servo = -ServoDeadBand;
                        }
                    }
                    else if (wish > Servo)
                    {
                        // Moves at most Slew per update, 0.005 by default, and clamps so the servo
                        // does not overshoot the wish.
                        Servo += Slew;
                        if (Servo > wish)
                        {
                            Servo = wish;
                        }
                    }
                    else
                    {
                        Servo -= Slew;
                        if (Servo < wish)
                        {
                            Servo = wish;
                        }
                    }
                }
            }

            // Update CSR
            csr.CSR_SetData(ref addr, (byte)GPIO_DIRECTION);
            csr.CSR_SetData(ref addr, (byte)GPIO_DATA);
            // Servo is sent in thousandths as a signed short, so 0.425 is sent as 425.
            csr.CSR_SetData(ref addr, (short)(Servo * 1000));

            // -1 is sent as 0xFFFF. Any other value is cast straight to ushort.
            if (TimerOut == -1)
            {
                csr.CSR_SetData(ref addr, System.UInt16.MaxValue);
            }
            else
            {
                csr.CSR_SetData(ref addr, (ushort)TimerOut);
            }
        }

        /// <summary>
        /// Last requested servo value, used to drop repeated identical requests.
        /// </summary>
        double servo_value_prev = 0;
             
        /// <summary>
        /// Controls the servo.
        /// </summary>
        /// <param name="servo_value">The servo_value.</param>
        public virtual void Control_Servo(double servo_value)
        {
            // Optimize to prevent flooding with sam control packets 
            if (servo_value != servo_value_prev)
            {
                servo_value_prev = servo_value;

                // Limit 
                servo_value = Math.Min(ServoMaxLimit, servo_value);
                // Clamps to plus or minus ServoMaxLimit. A value equal to the previous request
                // skips this, including the 0 first seen at start.
                servo_value = Math.Max(-ServoMaxLimit, servo_value);
                ServoTarget = servo_value;

                // Prepare to send out the control packet.
                CommandPending = true;
            }
        }

        double servo_actual_value_prev = 0;

        public virtual void Control_Servo_actual(double servo_actual_value)
        {
            if(servo_actual_value != servo_actual_value_prev)
            {
                servo_actual_value_prev = servo_actual_value;

                // Sets both position and target, so the next UpdateCSR does no slewing.
                Servo = servo_actual_value;
                ServoTarget = servo_actual_value;

                // Prepare to send out the control packet.
                CommandPending = true;
            }
        }
        double power_value_prev = 0;

        /// <summary>
        /// Controls the power_FET.
        /// </summary>
        /// <param name="power_value">The power_value.</param>
        public virtual void Control_Power_FET(double power_value)
        {
            // Optimize to prevent flooding with sam control packets 
            if (power_value != power_value_prev)
            {
                // Only a change queues a packet, but TimerOut is recomputed below on every call.
                power_value_prev = power_value;

                // Prepare to send out the control packet.
                CommandPending = true;
            }

            // Scale the control to max limit

            // Offset from 50% power..
            if (ExternlPowerOn == true)
            {
                // Moves the input from -0.5..0.5 to 0..1 before scaling, so 0 gives half power.
                power_value += 0.5;

                double wish = ExternalPowerMaxLimit * power_value;

                // Limit 
                wish = Math.Max(0, wish);

                // Scales to a 0 to 255 range. With limit 1.0, input 0 gives 0.5 * 255 = 127.5,
                // which is truncated when cast to ushort. There is no upper clamp.
                TimerOut = wish * 255;
            }
            else
            {
                TimerOut = 0;
            }

        }
        #endregion
    }
}
