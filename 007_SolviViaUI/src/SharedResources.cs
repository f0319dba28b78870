using System;
using System.Collections.Generic;
using System.Windows;

namespace SolviVia.UI
{
    /// <summary>
    /// 1.5x scale to standard UI dimensions
    /// </summary>
    public static class SharedResources
    {
        /// <summary>
        /// UI Scaling factor for high res UI environments
        /// </summary>
        public const double StdUIScaleFactor = 1.5;

        /// <summary>
        /// the static dictionary of the ui instances
        /// </summary>
        private static ResourceDictionary _sharedDictionary;

        /// <summary>
        /// static getter of the resource decictionary instance
        /// </summary>
        public static ResourceDictionary Resources
        {
            // Built once on first read. Every later read returns the same instance, so each
            // SharedMergedResourceDictionary merges this one object.
            get
            {
                //lazy instantiation build the first time
                if (_sharedDictionary == null)
                {
                    BuildDictionary();
                    // Must follow BuildDictionary, because it reads keys that only exist once the
                    // files are loaded.
                    SetDefaultStyles();
                }
                return _sharedDictionary;
            }
        }

        private static void BuildDictionary()
        {
            // ButtonStyles.xaml is the root and the others are merged into it. Root keys win over
            // merged ones, and among the merged files the one added last wins.
            Uri uri = new Uri("/vrLibUI;component/ButtonStyles.xaml", UriKind.Relative);
            _sharedDictionary = (ResourceDictionary)Application.LoadComponent(uri);

            uri = new Uri("/vrLibUI;component/BrushesStd.xaml", UriKind.Relative);
            _sharedDictionary.MergedDictionaries.Add((ResourceDictionary)Application.LoadComponent(uri));

            uri = new Uri("/vrLibUI;component/PanelStyles.xaml", UriKind.Relative);
            _sharedDictionary.MergedDictionaries.Add((ResourceDictionary)Application.LoadComponent(uri));

            uri = new Uri("/vrLibUI;component/IconBitmaps.xaml", UriKind.Relative);
            _sharedDictionary.MergedDictionaries.Add((ResourceDictionary)Application.LoadComponent(uri));
        }

        private static void SetDefaultStyles()
        {
            //we use Dictionary.Add instead of instead of Dictionary.Item[] = value because .Add fails if the key exists.
            //Otherwise, the merged dictionary will happily override (careful with controls!)

            Style btn = (Style)_sharedDictionary["StyleStdButton"];
            // Re-keying the style by type makes it the implicit style for every Button under these
            // resources. The StyleStdButton key no longer resolves afterwards.
            _sharedDictionary.Remove("StyleStdButton");
            _sharedDictionary.Add(typeof(System.Windows.Controls.Button), btn);

            Style cc = (Style)_sharedDictionary["StyleStdPanel"];
            _sharedDictionary.Remove("StyleStdPanel");
            _sharedDictionary.Add(typeof(System.Windows.Controls.ContentControl), cc);

            // The read searches the merged dictionaries and the write stores in the root, so this
            // copies the brush into the root dictionary.
            _sharedDictionary["StdPopUpBackground"] = _sharedDictionary["StdPopUpBackground"];
            _sharedDictionary["StdBackground"] = _sharedDictionary["BrushesStdBlueGradient"];
            _sharedDictionary["StdForeground"] = _sharedDictionary["BrushesStdForeground"];

            //generic font sizes, d.p. = product dependent
            _sharedDictionary["FontBig"] = 48.0;
            // Stored as doubles because FontSize is a double, and a boxed int resource is not
            // accepted for it.
            _sharedDictionary["FontMedium"] = 24.0;
            _sharedDictionary["FontSmall"] = 16.0;
            _sharedDictionary["FontTiny"] = 8.0;
        }
    }

    //a wrapper dictionary to make merging easier
    public class SharedMergedResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Gives XAML a type to instantiate for merging, since the static class cannot be declared
        /// there.
        /// </summary>
        public SharedMergedResourceDictionary()
        {
            MergedDictionaries.Add(SharedResources.Resources);
        }
    }
}
