using System.Linq;
using System.Timers;
using System.Xml.Serialization;
using SolviVia.Device;


namespace SolviVia.Communication
{
    // a device consumes packets; sends packets; and tells the driver what to do with them

    public interface Protocol_PRO4_IDevice
    {
        // characteristics of a type
        // used to create new instances (red, green, ...)
        // used to set up expectations for number of instances
        // Devices don't always have this - they may specify via a string

        string DeviceName { get; set; }
        /// <summary>
        /// Network and group ids are used for proxy addressing.
        /// </summary>
        bool UsesRawComms { get; }

        // restored these for proxy support
        byte DeviceType { get; set; }
        byte NetworkID { get; set; }
        byte NetworkGroupID { get; set; }

        /// <summary>
        /// USB_Other uses this to tell the device type so that it can create appropriate
        /// shelve objects. It also calls this to have the device pass back a region of bytes
        /// that's being sent by the remote unit.
        /// </summary>
        /// <param name="responseTypeId"></param>
        /// <param name="buf"></param>
        bool HandleResponse_DeviceSpecific(int responseTypeId, byte[] buf);

        // implementation must set device type and net id
        // can check and discard 
        // this is for addresses 0-0x100 - which are assigned to all devices

        void HandleResponse_CSR(uint addr, byte[] buf);

        // how many packets are there in the TX queue?
        uint CountPacketsToSend { get; }

        // provide a new packet to send
        Protocol_PRO4_Packet NextPacketToSend { get; }

        // can set by device, but there is a default
        // USB_Other takes shortest
        uint CommsTimeout { get; }

        [XmlIgnore]
        CommStats CommStatistics { get; set; }

        [XmlIgnore]
        bool IsConnected { get; }

        // what to do if we get out of sync -> for example, alternate comm ports when 
        // connecting to an old unit that's been powered off
        // first, just an attempt to resync from the other end
        void ResetCommunications();

        [XmlIgnore]
        bool CommsDisabled { get; set; }
    }
}

namespace SolviVia.Device
{
    // shorthand - device numbers that don't need an actual scan (and a connection) to fill out 
    // all of the fields of DeviceDescription

    // for now we're only used for Controller types (OPS)
    // the only current use is address decoding for net ID and proxy ID (primary is 1)
    public enum DeviceTypes
    {
        DEVICE_HOST_COMPUTER,
        DEVICE_PRO4_ROV,
        DEVICE_MANIPULATOR,
        DEVICE_CAMERA,
        DEVICE_THRUSTER_MODULE,
        DEVICE_RADIATION_SENSOR,
        DEVICE_CP_PROBE,
        DEVICE_LIGHT,
        DEVICE_LASER,
        DEVICE_EXTERNAL_POWER,
        DEVICE_DVL,
        DEVICE_DSS_TRANSPONDER,
        DEVICE_ALTIMETER,
        /// <summary>
        /// Values before this are implicit, 0 to 12; these ones are set explicitly.
        /// </summary>
        DEVICE_PROTOCOL_ADAPTER_MUX = 16,
        DEVICE_GENERIC_SENSOR_MODULE = 32,
        /// <summary>
        /// This is an alias of DEVICE_PRO4_ROV (1), and the accessory group shares the value 2 with
        /// DEVICE_MANIPULATOR.
        /// </summary>
        DEVICE_GROUP_ROV = DEVICE_PRO4_ROV,
        DEVICE_GROUP_ACCESSORY = 2,
    }
}
