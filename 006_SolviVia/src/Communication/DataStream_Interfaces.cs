using System;

namespace SolviVia.Communication
{
    public interface IInputDataStream
    {
        string Designation { get; set; }

        CommPortName PortName { get; set; }

        // just use this string, don't change in other places
        // - this is the type of object that's ultimately transmitted to the ROV
        // "NMEA", "DEPTH", "GPS", "PNOZ"...etc.
        // check in code to assign to the correct dispatch or queue in instrumentation
        // or other ROV object consumer
        // this gets set by the config file when the stream is created
        string Function { get; }

        string Type { get; set; }

        int BaudRate { get; set; }

        DateTime LastRxTime { get; }

        bool Open(string portName, int param);
    }

    public interface IOutputDataStream
    {
        string Designation { get; set; }

        CommPortName PortName { get; set; } // "USB", "USB-PC", "ETHERNET", "COM"

        // just use this string, don't change in other places
        // - format of ultimate output
        // "NMEA", "VRND", "????shortprotocol" - whatever you need
        // could also be protocol messages like "Read_DSR" or whatever
        string Format { get; set; }

        int BaudRate { get; set; }

        double MinDelay { get; set; }

        bool Open(string portName, int param);
    }

    public interface IOutputDataStream_ROV
    {
        /// <summary>
        /// Lets an output stream be given the vehicle object it reports on.
        /// </summary>
        void SetROV(SolviVia.ROV rov);
    }

    // interface for drivers that want to generate strings for the overlay
    public interface IOverlayStringSource
    {
        string OutputString { get; }
    } ;
}
