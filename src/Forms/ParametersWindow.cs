/*
 * Modal picker that lists the engine's parameters that are supported and have "A" in ViewMode. It
 * dims its parent while open. On OK or double-click it stores the choice in selParam, sets its
 * IsOnGauge and closes. selParam stays null when the window closes without a choice, which can be
 * checked after ShowDialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using VALNEBEX.Common;
using VALNEBEX.Data;
using VALNEBEX.UI;

namespace VALNEBEX.Forms
{
    /// <summary>
    /// Логика взаимодействия для ParametersWindow.xaml
    /// </summary>
    public partial class ParametersWindow : Window
    {
        private OBDEngine engine;
        private List<OBDParameter> paramList;
        private Window parent;

        public OBDParameter selParam
        {
            get;
            set;
        }

        public ParametersWindow(OBDEngine engine, Window parent)
        {
            this.engine = engine;
            // The owner is the engine's main window, while the parent argument is the window
            // dimmed to 0.4 here and restored to 1 in Window_Closed.
            this.Owner = engine.main;
            InitializeComponent();
            selParam = null;
            this.parent = parent;
            this.parent.Opacity = 0.4;
            paramList = new List<OBDParameter>();
            foreach (OBDParameter param in engine.parameters)
            {
                if (param.IsSupported && param.ViewMode.Contains("A"))
                    paramList.Add(param);
            }
            selectParamGrid.ItemsSource = paramList;
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void butOk_Click(object sender, RoutedEventArgs e)
        {
            // Pressing OK with nothing selected shows a warning and leaves the window open.
            if (selectParamGrid.SelectedItem == null)
            {
                System.Windows.MessageBox.Show(this, DictHelper.GetString("Please select parameter"), DictHelper.GetString("Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            
            selParam = (OBDParameter)selectParamGrid.SelectedItem;
            selParam.IsOnGauge = true;
            this.Close();
        }

        private void selectParamGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (selectParamGrid.SelectedItem == null)
                return;
            // A previously stored choice has its IsOnGauge cleared before the new one is marked.
            if (selParam != null)
                selParam.IsOnGauge = false;
            selParam = (OBDParameter)selectParamGrid.SelectedItem;
            selParam.IsOnGauge = true;
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            parent.Opacity = 1;
        }
    }
}
