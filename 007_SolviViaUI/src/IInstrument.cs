/*
 * Defines the contract for plugin instruments: names, a long description, an optional default
 * rectangle, config load and save by path, showing a Window, a visibility flag with its change
 * event, a settings UserControl, and Stop. Each derived interface adds an Update that takes one
 * device type, or no argument. IMessageDisplay stands apart, showing a message display against a
 * parent element.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SolviVia.UI
{
    /*! \brief Generic interface for plugin instruments
     * 
     * Interface to allow for multiple instruments aka Instrument Clusters.
     * 
     */
    public interface IInstrument
    {
        /// <summary>
        /// Plugin name for title bar
        /// </summary>
        string ApplicationName { get; set; }
        /// <summary>
        /// Plugin name displayed on i-command
        /// </summary>
        string InstrumentName { get; }
        string LongDescription{get;}
        /// <summary>
        /// Being Nullable, an implementation can return no rectangle at all.
        /// </summary>
        Nullable<Rect> DefaultLocation{get;}
        bool LoadConfig(string path);
        bool SaveConfig(string path);
        
        Window Show();

        bool InstrumentIsVisible { get; set; }

        UserControl GetSettingsControl();

        void Stop();
        
        /// <summary>
        /// The signature matches the IsVisibleChanged event on WPF's UIElement.
        /// </summary>
        event System.Windows.DependencyPropertyChangedEventHandler IsVisibleChanged;

    }

    public interface IIInstrumentSonyCamera : IInstrument
    {
        void Update(SolviVia.Camera camera);
    }

    public interface IInstrumentGenericNoParam : IInstrument
    {
        /// <summary>
        /// Takes no device object, unlike the other Update members.
        /// </summary>
        void Update();
    }

    public interface IInstrumentROV : IInstrument
    {
        void Update(SolviVia.ROV rov);
    }

    /// <summary>
    /// IInstrument already comes through IInstrumentROV, so implementers supply both Setup and
    /// Update for an ROV.
    /// </summary>
    public interface IInstrumentROV_RequiresSetup : IInstrumentROV, IInstrument
    {
        void Setup(SolviVia.ROV rov);
    }

    public interface IInstrumentLaser : IInstrument
    {
        void Update(SolviVia.Laser laser);
    }

    public interface IInstrumentManipulator : IInstrument
    {
        void Update(SolviVia.Manipulator manip);
    }

    public interface IInstrumentLyynHawk : IInstrument
    {
        void Update(SolviVia.LyynHawk lyyn);
    }

    public interface IInstrumentPAM : IInstrument
    {
        void Update(SolviVia.PAM_AccessoryModule pam);
    }

    public interface IInstrumentExternalPowerControl : IInstrument
    {
        void Update(SolviVia.ExternalPowerControl externalPowerControl);
    }

    public interface IInstrumentExternalThruster : IInstrument
    {
        void Update(SolviVia.ExternalThruster thruster);
    }

    public interface IMessageDisplay
    {
        void ShowMessageDisplay(FrameworkElement parent);
        void HideMessageDisplay();
    }
}
