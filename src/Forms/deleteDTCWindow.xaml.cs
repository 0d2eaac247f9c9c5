/*
 * Asks whether to erase the stored trouble codes and, on yes, sets the engine's deleteDTC flag and
 * starts two storyboards taken from the window resources. The parent is dimmed while this window
 * is open and restored when it closes. When the message animation ends, the image and text switch
 * to the erased state; when the pulse animation ends, the window closes.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using VALNEBEX.Common;
using VALNEBEX.Data;

namespace VALNEBEX.Forms
{
    public partial class DeleteDTCWindow : Window
    {
        OBDEngine engine;
        private Storyboard pulseSb;
        private DoubleAnimation pulseAn;
        private Storyboard msgSb;
        private DoubleAnimation msgAn;
        private Window parent;

        public DeleteDTCWindow(OBDEngine engine, Window parent)
        {
            InitializeComponent();

            this.engine = engine;
            this.parent = parent;
            this.parent.Opacity = 0.4;
            
            pulseSb = (Storyboard)TryFindResource("pulseSb");
            pulseAn = (DoubleAnimation)TryFindResource("pulseAn");
            // The animations are attached to their storyboards and get their Completed handlers
            // here, before any Begin call. If a resource is not found, TryFindResource returns
            // null and these lines throw.
            pulseSb.Children.Add(pulseAn);
            pulseAn.Completed += new EventHandler(pulseAn_Completed);

            msgSb = (Storyboard)TryFindResource("msgSb");
            msgAn = (DoubleAnimation)TryFindResource("msgAn");
            msgSb.Children.Add(msgAn);
            msgAn.Completed += new EventHandler(msgAn_Completed);
        }

        private void msgAn_Completed(object sender, EventArgs e)
        {
            imgInfo.Source = new BitmapImage(new Uri("/VALNEBEX;component/Images/del02.png", UriKind.RelativeOrAbsolute));
            // The compound assignment reads the old text before the inner assignment runs, so the
            // net effect is the old text with this line appended.
            labInf2.Text += (labInf2.Text = DictHelper.GetString("Error codes have been erased") + ".\n");
            labInf2.Text += (labInf2.Text = DictHelper.GetString("Re-reading DTC codes") + " ...\n");
        }

        private void pulseAn_Completed(object sender, EventArgs e)
        {
            this.Close();
        }

        private void butYes_Click(object sender, RoutedEventArgs e)
        {
            engine.deleteDTC = true;

            butNo.IsEnabled = false;
            butYes.IsEnabled = false;

            labTitle.Content = DictHelper.GetString("Deleting");
            labInf1.Text = "";
            labInf1.Height = 0;
            labInf2.Text = DictHelper.GetString("Deleting DTC codes") + " ...\n";

            pulseSb.Begin();
            msgSb.Begin();
        }

        private void butNo_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void deleteDTCWindow_Closed(object sender, EventArgs e)
        {
            parent.Opacity = 1;
        }
    }
}
