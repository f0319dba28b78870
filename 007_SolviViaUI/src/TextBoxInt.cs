/*
 * A WPF TextBox that applies the integer mask from TextBoxMaskBehavior when it is constructed, and
 * keeps its Min and Max limits in that behavior.
 */
namespace SolviVia.UI
{
    public class TextBoxInt : System.Windows.Controls.TextBox
    {
        public TextBoxInt()
            :base()
        {
            TextBoxMaskBehavior.SetMask(this, MaskType.Integer);
        }

        public int Min
        {
            // The cast to int truncates any fractional part of the stored limit toward zero.
            get { return (int)TextBoxMaskBehavior.GetMinimumValue(this); }
            set { TextBoxMaskBehavior.SetMinimumValue(this, value); }
        }

        public int Max
        {
            get { return (int)TextBoxMaskBehavior.GetMaximumValue(this); }
            set { TextBoxMaskBehavior.SetMaximumValue(this, value); }
        }

    }
}
