using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolviVia.UI
{
    /// <summary>
    /// Attached Mask, MinimumValue and MaximumValue for a TextBox. With a mask other than Any,
    /// typed and pasted text is refused when the resulting text is not a number of that kind,
    /// has a sign while MinimumValue is not negative, or lies past a limit that further digits
    /// could only move it farther from (above MaximumValue when positive, below MinimumValue
    /// when negative).
    /// </summary>
    public static class TextBoxMaskBehavior
    {
        public static readonly DependencyProperty MaskProperty = DependencyProperty.RegisterAttached("Mask", typeof(MaskType),
            typeof(TextBoxMaskBehavior), new FrameworkPropertyMetadata(MaskType.Any, MaskChanged));
        public static readonly DependencyProperty MinimumValueProperty = DependencyProperty.RegisterAttached("MinimumValue", typeof(double),
            typeof(TextBoxMaskBehavior), new FrameworkPropertyMetadata(double.MinValue));
        public static readonly DependencyProperty MaximumValueProperty = DependencyProperty.RegisterAttached("MaximumValue", typeof(double),
            typeof(TextBoxMaskBehavior), new FrameworkPropertyMetadata(double.MaxValue));

        public static MaskType GetMask(DependencyObject obj) { return (MaskType)obj.GetValue(MaskProperty); }
        public static void SetMask(DependencyObject obj, MaskType value) { obj.SetValue(MaskProperty, value); }
        public static double GetMinimumValue(DependencyObject obj) { return (double)obj.GetValue(MinimumValueProperty); }
        public static void SetMinimumValue(DependencyObject obj, double value) { obj.SetValue(MinimumValueProperty, value); }
        public static double GetMaximumValue(DependencyObject obj) { return (double)obj.GetValue(MaximumValueProperty); }
        public static void SetMaximumValue(DependencyObject obj, double value) { obj.SetValue(MaximumValueProperty, value); }

        private static void MaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox box = d as TextBox;
            if (box == null)
                return;
            box.PreviewTextInput -= box_PreviewTextInput;
            DataObject.RemovePastingHandler(box, box_Pasting);
            if ((MaskType)e.NewValue != MaskType.Any)
            {
                box.PreviewTextInput += box_PreviewTextInput;
                DataObject.AddPastingHandler(box, box_Pasting);
            }
        }

        private static void box_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox box = (TextBox)sender;
            if (!IsAllowed(box, Proposed(box, e.Text)))
                e.Handled = true;
        }

        private static void box_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            TextBox box = (TextBox)sender;
            string pasted = e.DataObject.GetData(typeof(string)) as string;
            if (pasted == null || !IsAllowed(box, Proposed(box, pasted)))
                e.CancelCommand();
        }

        /// <summary>The text the box would hold once input replaces its selection.</summary>
        private static string Proposed(TextBox box, string input)
        {
            return box.Text.Remove(box.SelectionStart, box.SelectionLength).Insert(box.SelectionStart, input);
        }

        private static bool IsAllowed(TextBox box, string text)
        {
            double min = GetMinimumValue(box), max = GetMaximumValue(box);
            if (text.StartsWith("-"))
            {
                if (min >= 0)
                    return false;
                // A lone sign is the start of a negative number.
                if (text == "-")
                    return true;
            }
            if (text.Length == 0)
                return true;

            double value;
            if (GetMask(box) == MaskType.Integer)
            {
                long l;
                if (!long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
                    return false;
                value = l;
            }
            else if (!double.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value))
                return false;

            if (value > max && value > 0)
                return false;
            if (value < min && value < 0)
                return false;
            return true;
        }
    }
}
