/*
 * Gives each instrument control a floating window whose position, size, opacity and visibility are
 * saved to and loaded from an XML file. LoadConfig replaces the stored configuration, and Show
 * applies it to a TransparentFloatingWindow it creates if needed. SaveConfig copies the window's
 * current state back before writing. Show must run before SaveConfig, Left, Top or
 * InstrumentIsVisible, since each of them uses the window.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Xml.Serialization;

namespace SolviVia.UI
{
    public class InstrumentBase : UserControl
    {
        protected InstrumentConfigData ConfigData;
        protected TransparentFloatingWindow tw;
        protected Viewbox vb;
        public string ApplicationName { get; set; }
        protected Boolean useViewBox = true;
        public InstrumentBase()
        {
            ConfigData = new InstrumentConfigData();
        }
        public virtual Nullable<Rect> DefaultLocation
        {
            get { return null; }
        }
        /// <summary>
        /// Any failure returns false and keeps the previous configuration, because ConfigData is
        /// replaced only after a full successful read.
        /// </summary>
        public virtual bool LoadConfig(string path)
        {
            bool pass = true;
            StreamReader sr = null;
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(InstrumentConfigData));
                sr = new StreamReader(path);
                InstrumentConfigData tempData = (InstrumentConfigData)deserializer.Deserialize(sr);
                sr.Close();
                ConfigData = tempData;
            }
            catch { pass = false; }
            if (sr != null) sr.Close();
            return pass;
        }
        /// <summary>
        /// Reads the window's actual size and position, so it fails if Show has not yet created the
        /// window.
        /// </summary>
        public virtual bool SaveConfig(string path)
        {
            ConfigData.Opacity = Opacity;
            ConfigData.Left = tw.Left;
            ConfigData.Top = tw.Top;
            ConfigData.Width = tw.ActualWidth;
            ConfigData.Height = tw.ActualHeight;
            ConfigData.Visible = InstrumentIsVisible;
            XmlSerializer serializer = new XmlSerializer(typeof(InstrumentConfigData));
            TextWriter textWriter = new StreamWriter(path);
            serializer.Serialize(textWriter, ConfigData);
            textWriter.Close();
            return true;
        }
        public virtual UserControl GetSettingsControl() { return null; }
        public virtual Window Show()
        {
            if (tw == null)
                tw = new TransparentFloatingWindow();

            // Size is chosen in this order: saved values if the saved width or height is non-zero,
            // then DefaultLocation, then a 250 by 250 square at the origin.
            Rect displayRect = new Rect(0, 0, 250, 250);
            if (ConfigData.Width != 0 || ConfigData.Height != 0)
            {
                displayRect = new Rect(ConfigData.Left,ConfigData.Top,ConfigData.Width,ConfigData.Height);
            } else if (DefaultLocation != null)
                displayRect = DefaultLocation.Value;

            // The rectangle is passed by reference, so any change made by
            // ScreenEnumerator.BoundToDesktop is what the window gets.
            ScreenEnumerator.BoundToDesktop(ref displayRect);
            tw.Left = displayRect.X;
            tw.Top = displayRect.Y;
            tw.Width = displayRect.Width;
            tw.Height = displayRect.Height;
            Opacity = ConfigData.Opacity;
            // A control that already has a parent is not wrapped again, so calling Show a second
            // time does not rebind it.
            if (Parent != null) { } // things have already bound to window
            else if (useViewBox)
            {
                // Stretch.Fill scales the control to fill the window exactly, even if its aspect
                // ratio differs.
                vb = new Viewbox();
                vb.Stretch = Stretch.Fill;
                vb.Child = this;
                tw.Bind(this, vb);
            }
            else
                tw.Bind(this);
            if (ConfigData.Visible) tw.Show();
            // Sets the control and the window together, so a hidden instrument still has its
            // window created.
            InstrumentIsVisible = ConfigData.Visible;
            return tw;
        }
        public double Left { get { return tw.Left; } set { tw.Left = value; } }
        public double Top { get { return tw.Top; } set { tw.Top = value; } }
        public virtual void Stop()
        {
        }
        public virtual Boolean InstrumentIsVisible
        {
            get
            {
                // Anything other than Hidden counts as visible, including Collapsed.
                return tw.Visibility != Visibility.Hidden;
            }
            set
            {
                if (value == true)
                {
                    tw.Visibility = Visibility.Visible;
                    this.Visibility = Visibility.Visible;
                }
                else
                {
                    tw.Visibility = Visibility.Hidden;
                    this.Visibility = Visibility.Hidden;
                }
            }
        }
    }
}
