/*
 * A message dialog: the caller picks buttons with setButtons, shows the window, then reads result,
 * which names the button that was clicked ("Try", "Ok", "Yes", "No" or "Cancel"). The parent is
 * dimmed while it is open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using VALNEBEX.Common;
using VALNEBEX.Data;

namespace VALNEBEX.Forms
{
    public partial class MsgWindow : Window
    {
        private Window parent;
        /// <summary>
        /// Stays null when the window is closed without a button, for example from the title bar.
        /// </summary>
        public string result { get; set; }

        public MsgWindow(Window parent)
        {
            InitializeComponent();

            this.parent = parent;
            this.parent.Opacity = 0.4;
        }

        /// <summary>
        /// Only makes the chosen buttons visible and sets their width, 120 for Try and 70 for the
        /// rest. A false flag leaves that button as the markup defined it, so a second call can add
        /// buttons but never removes one.
        /// </summary>
        public void setButtons(bool bTry, bool bOk, bool bCancel, bool bYes, bool bNo)
        {
            if (bTry)
            {
                butTry.Visibility = Visibility.Visible;
                butTry.Width = 120;
            }

            if (bOk)
            {
                butOk.Visibility = Visibility.Visible;
                butOk.Width = 70;
            }

            if (bCancel)
            {
                butCancel.Visibility = Visibility.Visible;
                butCancel.Width = 70;
            }

            if (bYes)
            {
                butYes.Visibility = Visibility.Visible;
                butYes.Width = 70;
            }

            if (bNo)
            {
                butNo.Visibility = Visibility.Visible;
                butNo.Width = 70;
            }
        }

        private void butTry_Click(object sender, RoutedEventArgs e)
        {
            result = "Try";
            this.Close();
        }

        private void butOk_Click(object sender, RoutedEventArgs e)
        {
            result = "Ok";
            this.Close();
        }

        private void butYes_Click(object sender, RoutedEventArgs e)
        {
            result = "Yes";
            this.Close();
        }

        private void butNo_Click(object sender, RoutedEventArgs e)
        {
            result = "No";
            this.Close();
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            result = "Cancel";
            this.Close();
        }

        private void msgWindow_Closed(object sender, EventArgs e)
        {
            parent.Opacity = 1;
        }
    }
}
