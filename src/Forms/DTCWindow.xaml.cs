/*
 * Shows the details of one trouble code in its own window. The constructor copies the code's texts
 * into labels and text boxes, removes every tab whose text is empty, and builds a line describing
 * the read mode and category. While the window is open the parent is dimmed to 40% opacity, and
 * dtcWindow_Closed restores it. Escape or the close button closes the window.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VALNEBEX.Data;
using VALNEBEX.Common;

namespace VALNEBEX.Forms
{
    /// <summary>
    /// Interaction logic for DTCWindow.xaml
    /// </summary>
    public partial class DTCWindow : Window
    {
        private Window parent;
        public DTCWindow(DTCCode dtc, String mark, Window parent)
        {
            InitializeComponent();

            this.parent = parent;
            this.parent.Opacity = 0.4;

            labPID.Content = dtc.code;
            labName.Content = dtc.name;

            tbDescription.Text = dtc.Description;
            tbPossibleSymptoms.Text = dtc.possibleSymptoms;
            tbPossibleCauses.Text = dtc.possibleCauses;
            tbWhenCodeDetected.Text = dtc.whenCodeDetected;
            tbTechNotes.Text = dtc.techNotes;

            // Hidden alone keeps the tab's space in the layout, so Width is also set to 0 to close
            // the gap in the tab strip.
            if (String.IsNullOrEmpty(tbDescription.Text))
            {
                tabDescription.Visibility = Visibility.Hidden;
                tabDescription.Width = 0;
            }
            if (String.IsNullOrEmpty(tbPossibleSymptoms.Text))
            {
                tabPossibleSymptoms.Visibility = Visibility.Hidden;
                tabPossibleSymptoms.Width = 0;
            }
            if (String.IsNullOrEmpty(tbPossibleCauses.Text))
            {
                tabPossibleCauses.Visibility = Visibility.Hidden;
                tabPossibleCauses.Width = 0;
            }
            if (String.IsNullOrEmpty(tbWhenCodeDetected.Text))
            {
                tabWhenCodeDetected.Visibility = Visibility.Hidden;
                tabWhenCodeDetected.Width = 0;
            }
            if (String.IsNullOrEmpty(tbTechNotes.Text))
            {
                tabTechNotes.Visibility = Visibility.Hidden;
                tabTechNotes.Width = 0;
            }

            // The mode phrase uses its own "Lp" dictionary keys, not DTCCode.modeDesc, and an
            // unrecognised mode leaves it empty. Example: mode "07", category Manufacturer and
            // mark "M" give the Pending text, " / ", the Manufacturer text and " (M)".
            String strMode = "";

            if (dtc.mode == "03")
            {
                strMode = DictHelper.GetString("StoredLp");
            }
            else if (dtc.mode == "07")
            {
                strMode = DictHelper.GetString("PendingLp");
            }
            else if (dtc.mode == "0A")
            {
                strMode = DictHelper.GetString("PermanentLp");
            }
            strMode = strMode + " / " + DictHelper.GetString(dtc.category);
            // The make is appended only when mark is non-empty and the category is not Generic.
            if (!String.IsNullOrEmpty(mark)&& dtc.category!="Generic")
            {   
                strMode = strMode + " (" + mark + ")";
            }
            labTyp.Content = strMode;
            this.KeyDown += new System.Windows.Input.KeyEventHandler(DTCWindow_KeyDown);
        }

        void DTCWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void butClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Undoes the dimming applied to the parent in the constructor.
        /// </summary>
        private void dtcWindow_Closed(object sender, EventArgs e)
        {
            this.parent.Opacity = 1;
        }
    }
}
