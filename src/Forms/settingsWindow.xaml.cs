/*
 * Edits a Settings object through data binding and lets the user connect, disconnect or open the
 * log-sending dialog. The bindings point at the settings and engine passed in, not at copies. save
 * becomes true only through OK; Escape, Cancel and the title bar leave it false, and the caller
 * decides what to keep. The parent is dimmed while the window is open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VALNEBEX.Common;
using VALNEBEX.Data;

namespace VALNEBEX.Forms
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Puts engine and settings side by side so the markup can bind to both through one
        /// DataContext.
        /// </summary>
        class BindingContext
        {
            public OBDEngine engine { get; set; }
            public Settings settings { get; set; }

            public BindingContext(OBDEngine e, Settings s)
            {
                engine = e;
                settings = s;
            }
        }

        private Settings settings;
        private OBDEngine engine;
        public bool save { get; set; }
        private Window parent;

        public SettingsWindow(Settings settings, OBDEngine engine, Window parent)
        {
            InitializeComponent();

            this.parent = parent;
            this.parent.Opacity = 0.4;

            cbLang.Items.Add(new Language("English (US)", "en-US"));
            cbLang.Items.Add(new Language("Polski", "pl-PL"));
            for (int i = 0; i < DictHelper.getMarkList().Count; i++ )
                cbMark.Items.Add(DictHelper.getMarkList()[i]);
            
            this.settings = settings;
            this.engine = engine;

            settingsWindow.DataContext = 
                new BindingContext(engine, settings);

            save = false;
            // Shows the current language by its langName, which is also the text each listed
            // Language displays through ToString.
            cbLang.Text = settings.language.langName;

            this.KeyDown += new KeyEventHandler(SettingsWindow_KeyDown);
        }

        private void SettingsWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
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

        private void butConnect_Click(object sender, RoutedEventArgs e)
        {
            engine.Connect();
        }

        private void butDisconnect_Click(object sender, RoutedEventArgs e)
        {
            engine.Stop();
        }

        private void settingsWindow_Closed(object sender, EventArgs e)
        {
            parent.Opacity = 1;
        }

        /// <summary>
        /// Shows the log dialog modally with a wait cursor on the given parent; the cursor is reset
        /// only after the dialog closes.
        /// </summary>
        internal void showSendLogWindow(Window parent)
        {
            parent.Cursor = Cursors.Wait;
            SendLogWindow dialogWindow = new SendLogWindow(parent);
            dialogWindow.Owner = parent;
            dialogWindow.ShowDialog();
            parent.Cursor = null;
        }

        private void butSendLog_Click(object sender, RoutedEventArgs e)
        {
            showSendLogWindow(this);
        }
    }
}
