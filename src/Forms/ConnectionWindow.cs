/*
 * Connection dialog bound to an OBDEngine as its DataContext. Its buttons call the engine's
 * Connect(), Connect(port) and Stop. The status text box is scrolled to its end after every text
 * change.
 */
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using VALNEBEX.Common;

namespace VALNEBEX.Forms
{
    /// <summary>
    /// Логика взаимодействия для ConnectionWindow.xaml
    /// </summary>
    public partial class ConnectionWindow : Window
    {
        private OBDEngine engine;

        public ConnectionWindow(OBDEngine engine)
        {
            this.engine = engine;
            InitializeComponent();

            InitBinding();
            // Port names are read only once here, so ports that appear later are not listed until
            // a new window is opened.
            cbCOMList.ItemsSource = SerialPort.GetPortNames();

            tbStatus.TextChanged += new TextChangedEventHandler(tbStatus_TextChanged);
        }

        void tbStatus_TextChanged(object sender, TextChangedEventArgs e)
        {
            scrollStatus.ScrollToEnd();
        }

        private void InitBinding()
        {
            connectionWindow.DataContext = engine;
        }

        private void butSearch_Click(object sender, RoutedEventArgs e)
        {
            engine.Connect();
        }

        private void butConnect_Click(object sender, RoutedEventArgs e)
        {
            // When no port is selected, the button does nothing.
            if (cbCOMList.SelectedItem != null)
                engine.Connect((string)cbCOMList.SelectedItem);
        }

        private void butDisconnect_Click(object sender, RoutedEventArgs e)
        {
            engine.Stop();
        }

        private void butClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
