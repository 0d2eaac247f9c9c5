/*
 * Dialog for choosing a mark: it fills cbMark from DictHelper.getMarkList, uses the given Settings
 * as DataContext, and dims its parent until closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using VALNEBEX.Common;
using VALNEBEX.Data;

namespace VALNEBEX.Forms
{
    /// <summary>
    /// Interaction logic for SelectMarkWindow.xaml
    /// </summary>
    public partial class SelectMarkWindow : Window
    {
        private Settings settings;
        private Window parent;
        /// <summary>
        /// Becomes true only when OK is pressed; cancelling or closing the window leaves it false,
        /// so it shows whether the dialog was confirmed.
        /// </summary>
        public bool save{get; set;}

        public SelectMarkWindow(Settings settings, Window parent)
        {
            InitializeComponent();

            this.parent = parent;
            this.parent.Opacity = 0.4;
            // getMarkList returns its cached list after the first load, so calling it on every
            // iteration rereads nothing.
            for (int i = 0; i < DictHelper.getMarkList().Count; i++)
            {
                cbMark.Items.Add(DictHelper.getMarkList()[i]);
            }

            this.settings = settings;
            selectMarkWindow.DataContext = this.settings;
            save = false;
        }

        private void butOk_Click(object sender, RoutedEventArgs e)
        {
            save = true;
            this.Close();
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void selectMarkWindow_Closed(object sender, EventArgs e)
        {
            parent.Opacity = 1;
        }
    }
}
