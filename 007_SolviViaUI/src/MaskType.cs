/*
 * Names three input masks: any text, integer or decimal.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;

namespace SolviVia.UI
{
    public enum MaskType
    {
        Any,
        Integer,
        Decimal
    }
}
