/*
 * A checklist window that loads items from a text file, lets the user mark each one Pass, Fail or
 * NA with notes, and writes the result to a text log. Each loaded line becomes a CheckListItem in
 * the list box and a CheckListDatum in checks at the same index, and every state change writes to
 * both. Buttons, Return with modifiers and mouse double-clicks all go through SetState or set the
 * state directly, and SetState moves the selection down. Notes live in a rich text box and are
 * copied back to the item that was last selected whenever the selection changes and when Done is
 * pressed; Done then saves the log and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Forms = System.Windows.Forms;
using System.IO;

namespace SolviVia.UI
{
    /// <summary>
    /// Holds what is saved for one checklist line: its text, its state and its notes.
    /// </summary>
    public class CheckListDatum
    {
        public string Name { get; set; }
        public CheckListItem.StateType State { get; set; }
        public string Notes { get; set; }
        public CheckListDatum(string name, CheckListItem.StateType state, string notes) { Name = name; State = state; Notes = notes; }
    }

    /// <summary>
    /// Interaction logic for CheckList.xaml
    /// </summary>
    public partial class CheckList : Window
    {
        /// <summary>
        /// Runs parallel to CheckList_List.Items; LoadList appends to both together, so index i
        /// refers to the same line in each.
        /// </summary>
        List<CheckListDatum> checks;
        public CheckList()
        {
            checks = new List<CheckListDatum>();
            InitializeComponent();
            KeyDown += new KeyEventHandler(ListKeyDown);
        }
        public void LoadList(string fname)
        {
            try
            {
                StreamReader reader = new StreamReader(fname);
                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    // Anything after the first ';' is ignored: "  Check oil ; comment" gives
                    // "Check oil". Split always returns at least one element, so lines are skipped
                    // only when that first part is empty.
                    string[] split = line.Trim().Split(';');
                    if (split.Length > 0)
                    {
                        string itemtext = split[0].Trim();
                        if (itemtext.Length > 0)
                        {
                            CheckListItem item = new CheckListItem();
                            item.HorizontalAlignment = HorizontalAlignment.Stretch;
                            item.Text = itemtext;
                            item.State = CheckListItem.StateType.NA;
                            item.MouseDoubleClick += new MouseButtonEventHandler(ListMouseDoubleClick);
                            item.KeyDown += new KeyEventHandler(ListKeyDown);
                            checks.Add(new CheckListDatum(itemtext, CheckListItem.StateType.NA, ""));
                            CheckList_List.Items.Add(item);
                        }
                    }
                }
                // Selecting the first item raises SelectionChanged, which loads that item's notes
                // into the box.
                CheckList_List.SelectedIndex = 0;
                CheckList_List.Focus();
            }
            catch
            {
                // Any failure shows this message; items added before the failure stay in the list.
                MessageBox.Show("Could not load checklist", "Error");
            }
        }
        void ListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {

                // Modifiers are compared exactly, so Ctrl+Shift+Return matches neither branch and
                // marks the item Pass.
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                {
                    SetState(CheckListItem.StateType.NA);
                    return;
                }

                if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                {
                    SetState(CheckListItem.StateType.Fail);
                    return;
                }
                
                SetState(CheckListItem.StateType.Pass);
            }
        }

        /// <summary>
        /// The timestamp and the checklist name taken from the file name go into the header labels
        /// and later into the log file name.
        /// </summary>
        public void SetData(string fname, string operatorName, DateTime date)
        {
            timestamp = date;
            checklist_name = System.IO.Path.GetFileNameWithoutExtension(fname);
            operator_name = operatorName;
            ChecklistName.Content = checklist_name;
            Date.Content = timestamp.ToShortDateString() + " " + timestamp.ToLongTimeString();
        }

        /// <summary>
        /// Hides Window.Show with a version that fills the header and loads the list before showing
        /// the window.
        /// </summary>
        public void Show(string filename, string operatorName)
        {
            SetData(filename, operatorName, System.DateTime.Now);
            LoadList(filename);
            Show();
        }
        public bool? ShowDialog(string filename, string operatorName)
        {
            SetData(filename, operatorName, System.DateTime.Now);
            LoadList(filename);
            return base.ShowDialog();
        }
        /// <summary>
        /// Index of the item whose notes are currently in NotesBox; UpdateText writes the box back
        /// to this item.
        /// </summary>
        int OldIndex;
        private void ListMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int index = CheckList_List.SelectedIndex;
            // Acts only when the clicked selection is still the item whose notes are shown: left
            // marks Pass, right Fail, middle NA, and the item display is then synced from the
            // datum.
            if (index == OldIndex)
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    checks[index].State = CheckListItem.StateType.Pass;
                }
                else if (e.ChangedButton == MouseButton.Right)
                {
                    checks[index].State = CheckListItem.StateType.Fail;
                }
                else if (e.ChangedButton == MouseButton.Middle)
                {
                    checks[index].State = CheckListItem.StateType.NA;
                }
                ((CheckListItem)CheckList_List.Items[index]).State = checks[index].State;
            }
        }
        /// <summary>
        /// Records the state on the selected item, then moves the selection down one so repeated
        /// keys or clicks walk through the list.
        /// </summary>
        void SetState(CheckListItem.StateType state)
        {
            int i = CheckList_List.SelectedIndex;

            checks[i].State = state;
            ((CheckListItem)CheckList_List.Items[i]).State = checks[i].State;
            
            if (CheckList_List.SelectedIndex < CheckList_List.Items.Count)
            {
                CheckList_List.SelectedIndex = CheckList_List.SelectedIndex + 1;
                CheckList_List.ScrollIntoView(CheckList_List.SelectedItem);
            }
        }
        private void NotApp_Click(object sender, RoutedEventArgs e)
        {
             SetState(CheckListItem.StateType.NA);
        }
        private void Fail_Click(object sender, RoutedEventArgs e)
        {
            SetState(CheckListItem.StateType.Fail);
        }
        private void Pass_Click(object sender, RoutedEventArgs e)
        {
            SetState( CheckListItem.StateType.Pass );
        }
        public void SaveList()
        {
            // No log is written for an empty list.
            if (checks.Count == 0) return;
           // write out log
            string dirname = Environment.GetFolderPath( Environment.SpecialFolder.Personal) + @"\SolviVia\CheckLists\";
            if( !Directory.Exists(dirname))
                Directory.CreateDirectory(dirname);
            // The name joins checklist, operator and timestamp with double underscores; the
            // timestamp is month_day_two-digit-year_hour_minute_second in 24-hour time, for
            // example "List__Op__MM_dd_yy_HH_mm_ss.txt".
            string filename = checklist_name + "__" + operator_name + "__" +
                timestamp.ToString("MM_dd_yy_HH_mm_ss") + ".txt";
            StreamWriter writer;
            try
            {
                writer = new StreamWriter(dirname + filename);

                foreach (CheckListDatum check in checks)
                {
                    // Each item is written as its state, two tabs, then its text; items that have
                    // notes are set off by blank lines, with the notes underneath.
                    string notes = check.Notes.Trim();
                    if (notes.Length > 0)
                    {
                        writer.WriteLine("\n");
                    }
                    writer.WriteLine(check.State.ToString() + "\t\t" + check.Name);
                    if (notes.Length > 0)
                    {
                        writer.Write(notes);
                        writer.WriteLine("\n");
                    }
                }

                writer.Close();
            }
            catch
            {
                MessageBox.Show("Could not write checklist to file");
            }
        }

        public Visibility OperatorVisible
        { 
            set { OperatorPane.Visibility = value; }
            get{ return OperatorPane.Visibility; }
        }

        private void Done_Click(object sender, RoutedEventArgs e)
        {
            // The notes for the current item are stored first, so edits made since the last
            // selection change go into the log.
            UpdateText();
            SaveList();
            // Setting DialogResult closes a window shown with ShowDialog, which then returns true.
            // A window shown with Show refuses it, and is closed here.
            try
            {
                DialogResult = true;
            }
            catch (InvalidOperationException)
            {
                this.Close();
            }
        }

        private void CheckList_List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs before OldIndex moves on, so the text in the box is saved to the item that was
            // previously selected.
            UpdateText();
            int index = CheckList_List.SelectedIndex;
            OldIndex = index;
            string notes = checks[index].Notes;
            NotesBox.Document.Blocks.Clear();
            NotesBox.Document.Blocks.Add(new Paragraph(new Run(notes)));
        }
        void UpdateText()
        {
            if (checks.Count > 0)
            {
                // The text taken from the whole document includes a trailing line break, which
                // SaveList trims before writing.
                TextRange t = new TextRange(NotesBox.Document.ContentStart, NotesBox.Document.ContentEnd);
                checks[OldIndex].Notes = t.Text;
            }
        }

        DateTime timestamp { get; set; }
        private void OperatorEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            operator_name = OperatorEntry.Text;
        }

        string _operatorName;
        string operator_name
        {
            get { return _operatorName; }
            // Keeps the "Performed by" label in step with the name, and skips the update while the
            // label is still null.
            set { _operatorName = value; if (OperatorName != null) OperatorName.Content = "Performed by: " + _operatorName; }
        }
        string checklist_name { get; set; }
    }
}
