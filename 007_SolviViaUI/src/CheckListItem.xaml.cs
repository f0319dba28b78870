/*
 * A WPF user control showing a label beside a pass, fail or N/A image. Text reads and writes the
 * label's content directly. State stores its value, then swaps the image and tooltip using a named
 * bitmap resource.
 */
using System.Windows.Controls;

namespace SolviVia.UI
{
    public partial class CheckListItem : UserControl
    {
        #region Enums

        public enum StateType
        {
            Pass,
            Fail,
            NA
        };
        #endregion

        #region Private Member Variables

        private StateType _state;

        #endregion

        #region Constructor

        public CheckListItem()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Properties

        public string Text
        {
            // The cast assumes the label's content is a string, so other content throws
            // InvalidCastException.
            get { return (string)TextLabel.Content; }
            set { TextLabel.Content = value; }
        }

        public StateType State
        {
            get { return _state; }
            set
            {
                // The field is stored before the lookups, so if FindResource throws on a missing
                // key, State still reports the new value while the image stays unchanged.
                _state = value;
                // A value outside the three members, such as (StateType)5, matches no case and
                // leaves the image and tooltip as they were.
                switch (value)
                {
                    case StateType.Pass:
                        StateImage.Source = (System.Windows.Media.Imaging.BitmapImage)FindResource("Image_Pass");
                        StateImage.ToolTip = "Pass";
                        break;
                    case StateType.Fail:
                        StateImage.Source = (System.Windows.Media.Imaging.BitmapImage)FindResource("Image_Fail");
                        StateImage.ToolTip = "Fail";
                        break;
                    case StateType.NA:
                        StateImage.Source = (System.Windows.Media.Imaging.BitmapImage)FindResource("Image_NA");
                        StateImage.ToolTip = "N/A";
                        break;
                }
            }
        }

     
        #endregion
    }
}
