/*
 * A WPF TextBox that applies the decimal mask from TextBoxMaskBehavior when it is constructed, and
 * reads and writes its Min and Max limits as Double values through that behavior.
 */
using System;

namespace SolviVia.UI
{
    public class TextBoxFloat : System.Windows.Controls.TextBox
    {
        public TextBoxFloat()
            :base()
        {
            TextBoxMaskBehavior.SetMask(this, MaskType.Decimal);
        }

        public Double Min
        {
            get{return TextBoxMaskBehavior.GetMinimumValue(this);}
            set{TextBoxMaskBehavior.SetMinimumValue(this, value);}
        }

        public Double Max
        {
            get { return TextBoxMaskBehavior.GetMaximumValue(this); }
            set { TextBoxMaskBehavior.SetMaximumValue(this, value); }
        }

    }
}
