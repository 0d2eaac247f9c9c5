/*
 * Hosts three display modes: current parameters, DTC lists and a gauge dashboard. It switches
 * between them by toggling grid visibility and button highlights. The window is built before the
 * engine; Initialize then binds the grids and the five gauges to the engine's collections. Helper
 * methods open modal dialogs for connection, settings, mark selection, help, DTC details and
 * deletion, and they write settings to XML on save or reload them on cancel. Closing asks for
 * confirmation and records the answer in WasClosed, so the start window can tell a real close from
 * a cancelled one.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VALNEBEX.Data;
using VALNEBEX.Common;

namespace VALNEBEX
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		private OBDEngine engine;
		private Settings settings;
		
		//początkowy rozmiar startWindow, do obliczania skali wskazówki wykresów
		Size startWindowSize;

		#region Public properties

		public string displayMode { get; set; }

		public Forms.StartWindow startWindow { get; set; }

		public Forms.SettingsWindow settingsWindow { get; set; }

	    /// <summary>
	    /// Set only in Window_Closing, and only after the user answers "Yes".
	    /// </summary>
	    public bool WasClosed { get; set; }

		#endregion

		#region Constructors

		public MainWindow(Settings settings, Forms.StartWindow startWindow)
		{
			InitializeComponent();

			this.startWindow = startWindow;

			Status.Text = DictHelper.GetString("Not connected");

			// ustawienie zmiennej ustalającej czy okno zostało zamknięte czy tylko ukryte
			this.WasClosed = false;

			// This call works before Initialize because the CurrentParameters branch does not
			// touch engine.
			turnOnMode("CurrentParameters");
			
			Title = "VALNEBEX [ver. 1.0 (2014-06-13]";

			// The window is centred on the primary screen using its designed size; for example, a
			// 1920-pixel-wide screen and a 1000-pixel-wide window give Left = 960 - 500 = 460.
			Left = SystemParameters.PrimaryScreenWidth / 2 - this.Width / 2;
			Top = SystemParameters.PrimaryScreenHeight / 2 - this.Height / 2;

			// zapamiętanie szerokości początkowej okna, do obliczania skali wskazówki wykresów
			startWindowSize.Width = this.Width;
			// This baseline is recorded once and never updated; Window_SizeChanged scales every
			// gauge relative to it.
			startWindowSize.Height = this.Height;

			this.settings = settings;
			
			//info o aktualnie wybranej marce auta
			Mark.Text = settings.currentMark;
		}

		/// <summary>
		/// The grids share the engine's collection instances rather than copies. Initialize must
		/// run before turnOnMode("DTCCodes") or applySettings can reach engine.
		/// </summary>
		public void Initialize(OBDEngine engine)
		{
			this.engine = engine;
			
			// Wyświetl tabele dla odpowiednich trybów pracy
			currentParamsGrid.ItemsSource = engine.supportedParameters;
			dtcGrid03.ItemsSource = engine.dtcCodes03;
			dtcGrid07.ItemsSource = engine.dtcCodes07;
			dtcGrid0A.ItemsSource = engine.dtcCodes0A;
			
			//deklaracja, że silnik będzie używany
			ag1.engine = engine;
			ag2.engine = engine;
			ag3.engine = engine;
			ag4.engine = engine;
			ag5.engine = engine;
		}

		#endregion

		#region Public functions

		/// <summary>
		/// An unrecognised mode changes no grid or highlight, but it is still stored in
		/// displayMode.
		/// </summary>
		public void turnOnMode(string mode)
		{
			if (mode == "CurrentParameters") {
				gridDashboard.Visibility = Visibility.Hidden;
				gridCurrentParams.Visibility = Visibility.Visible;
				gridDTC.Visibility = Visibility.Hidden;
				butCurrentParams.IsLighting = true;
				butDTCCodes.IsLighting = false;
				butGauge.IsLighting = false;
			} else if (mode == "DigitalDashboard") { 
				gridDashboard.Visibility = Visibility.Visible;
				gridCurrentParams.Visibility = Visibility.Hidden;
				gridDTC.Visibility = Visibility.Hidden;
				butCurrentParams.IsLighting = false;
				butDTCCodes.IsLighting = false;
				butGauge.IsLighting = true;
			} else if (mode == "DTCCodes") { 
				// This branch sets engine.readTimeDTC to five seconds in the past, so engine must
				// already be set.
				gridDashboard.Visibility = Visibility.Hidden;
				gridCurrentParams.Visibility = Visibility.Hidden;
				gridDTC.Visibility = Visibility.Visible;
				
				//ustawienie odczytu po wyświetleniu pierwszym okna kodów błędów
				engine.readTimeDTC = DateTime.Now.AddSeconds(-5);
				
				butCurrentParams.IsLighting = false;
				butDTCCodes.IsLighting = true;
				butGauge.IsLighting = false;
			}
			
			displayMode = mode;
		}

		public Settings getSettings()
		{
			return settings;
		}

		/// <summary>
		/// The culture is switched first, so that the values re-read below come from the new
		/// language. If engine is null, only the culture changes and the mark is left as it is.
		/// </summary>
		private void applySettings()
		{
			DictHelper.SwitchApplicationCulture(settings.language.cultName);

			// Zmiana opisów parametrów w zależności od języka
			if (engine != null) {
				// change params
				foreach (OBDParameter param in engine.parameters) {
					// Each property is assigned to itself, which runs its setter again without
					// changing the value.
					param.Description = param.Description;
					param.Unit = param.Unit;
				}

				// change mark
				settings.currentMark = settings.car.Mark;
				//info o aktualnie wybranej marce
				Mark.Text = settings.currentMark;

				// change dtc details
				foreach (DTCCode dtc in engine.dtcCodes03) {
					// Each code is refreshed against the newly chosen mark before its visibility
					// setter runs again.
					dtc.Refresh(settings.currentMark);
					dtc.DetailsVisibility = dtc.DetailsVisibility;
				}

				foreach (DTCCode dtc in engine.dtcCodes07) {
					dtc.Refresh(settings.currentMark);
					dtc.DetailsVisibility = dtc.DetailsVisibility;
				}

				foreach (DTCCode dtc in engine.dtcCodes0A) {
					dtc.Refresh(settings.currentMark);
					dtc.DetailsVisibility = dtc.DetailsVisibility;
				}
			}
		}
		#endregion

		#region Showing windows

		/// <summary>
		/// The wait cursor stays on the parent until the modal dialog closes.
		/// </summary>
		internal void showConnectionWindow(Window parent)
		{
			parent.Cursor = Cursors.Wait;
			Forms.ConnectionWindow connWindow = new Forms.ConnectionWindow(engine);
			connWindow.Owner = parent;
			connWindow.ShowDialog();
			parent.Cursor = null;
		}

		internal void showSettingWindow(Window parent)
		{
			parent.Cursor = Cursors.Wait;
			settingsWindow = new Forms.SettingsWindow(settings, engine, parent);
			settingsWindow.Owner = parent;
			settingsWindow.ShowDialog();

			// Cancelling reloads the saved file, so changes the dialog made in memory are dropped.
			// Saving applies the new language and mark first, so the file keeps the chosen mark.
			if (settingsWindow.save) {
				applySettings();
				Settings.serializeToXML(settings);
			} else {
				Settings.deserializeFromXML(ref settings);
			}

			parent.Cursor = null;
		}

		/// <summary>
		/// The parent is dimmed like SendLogWindow does. Saving writes settings, updates the mark
		/// label and sets engine.markSet; cancelling reloads settings from file.
		/// </summary>
		internal void showSelectMarkWindow(Window parent)
		{
			parent.Cursor = Cursors.Wait;
			parent.Opacity = 0.4;
			Forms.SelectMarkWindow markWindow = new Forms.SelectMarkWindow(settings, parent);
			markWindow.Owner = parent;
			markWindow.ShowDialog();

			if (markWindow.save) {
				Settings.serializeToXML(settings);
				Mark.Text = settings.currentMark;
				engine.markSet = true;
			} else {
				Settings.deserializeFromXML(ref settings);
			}

			parent.Cursor = null;
			parent.Opacity = 1.0;
		}

		internal void showHelpWindow(Window parent)
		{
			parent.Cursor = Cursors.Wait;
			Forms.HelpWindow helpWindow = new Forms.HelpWindow(parent);
			helpWindow.Owner = parent;
			helpWindow.ShowDialog();
			parent.Cursor = null;
		}

		#endregion

		#region Local methods

		/// <summary>
		/// Passing true sets IsNotReadable to true on every parameter; the select-all and
		/// unselect-all handlers pass true and false respectively.
		/// </summary>
		private void selectAllAprams(bool select)
		{
			for (int i = 0; i < engine.parameters.Count; i++) {
				engine.parameters[i].IsNotReadable = select;
			}
		}

		#endregion

		#region Buttons events

		private void butConnection_Click(object sender, RoutedEventArgs e)
		{
			showConnectionWindow(this);
		}

		private void butDTCCodes_Click(object sender, RoutedEventArgs e)
		{
			turnOnMode("DTCCodes");
		}

		private void butCurrentParams_Click(object sender, RoutedEventArgs e)
		{
			turnOnMode("CurrentParameters");
		}

		private void butGauge_Click(object sender, RoutedEventArgs e)
		{
			turnOnMode("DigitalDashboard");
		}

		private void butSettings_Click(object sender, RoutedEventArgs e)
		{
			showSettingWindow(this);
		}

		private void butHelp_Click(object sender, RoutedEventArgs e)
		{
			showHelpWindow(this);
		}

		private void butDeleteDTC_Click(object sender, RoutedEventArgs e)
		{
			this.Cursor = Cursors.Wait;
			Forms.DeleteDTCWindow deleteWindow = new Forms.DeleteDTCWindow(engine, this);
			deleteWindow.Owner = this;
			deleteWindow.ShowDialog();
			this.Cursor = null;
		}

		private void currentParamsSelectAll_Click(object sender, RoutedEventArgs e)
		{
			selectAllAprams(true);
		}

		private void currentParamsUnselectAll_Click(object sender, RoutedEventArgs e)
		{
			selectAllAprams(false);
		}

		private void chbSelectAll_Click(object sender, RoutedEventArgs e)
		{
			selectAllAprams(chbSelectAll.IsChecked.Value);
		}

		private void butMore_Click(object sender, RoutedEventArgs e)
		{
			// The clicked button's DataContext is expected to be its row's DTCCode; any other
			// context is ignored.
			DTCCode dtc = ((FrameworkElement)sender).DataContext as DTCCode;
			if (dtc == null) {
				return;
			}

			this.Cursor = Cursors.Wait;
			Forms.DTCWindow dtcWindow = new Forms.DTCWindow(dtc, settings.currentMark, this);
			dtcWindow.Owner = this;
			dtcWindow.ShowDialog();
			this.Cursor = null;
		}

		#region Title buttons

		private void butClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void butMax_Click(object sender, RoutedEventArgs e)
		{
			if (this.WindowState == System.Windows.WindowState.Normal) {
				this.WindowState = System.Windows.WindowState.Maximized;
			} else {
				this.WindowState = System.Windows.WindowState.Normal;
			}
		}

		private void butMin_Click(object sender, RoutedEventArgs e)
		{
			this.WindowState = System.Windows.WindowState.Minimized;
		}

		#endregion

		#endregion

		#region Window events

		/// <summary>
		/// Each gauge group uses the smaller of the width and height ratios, so it keeps its
		/// aspect. For example, a 1000×700 start resized to 1200×700 gives 0.336 and 0.28, and the
		/// large gauges get 0.28.
		/// </summary>
		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// duże wskaźniki
			double scaleW = e.NewSize.Width * 0.28 / startWindowSize.Width;
			double scaleH = e.NewSize.Height * 0.28 / startWindowSize.Height;
			double scale = scaleW < scaleH ? scaleW : scaleH;
			ag1.Scale = scale;
			ag2.Scale = scale;

			// małe wskaźniki
			scaleW = e.NewSize.Width * 0.16 / startWindowSize.Width;
			scaleH = e.NewSize.Height * 0.16 / startWindowSize.Height;
			scale = scaleW < scaleH ? scaleW : scaleH;
			ag3.Scale = scale;
			ag4.Scale = scale;
			ag5.Scale = scale;
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// When the close comes from StartWindow, this window is not active, so the prompt is
			// owned by startWindow instead.
			Window owner = this;
			if (!IsActive) {
				owner = startWindow;
			}

			Forms.MsgWindow msgForm = new Forms.MsgWindow(owner);
			msgForm.Width = 300;
			msgForm.Height = 120;
			msgForm.labTitle.Content = DictHelper.GetString("Confirmation");
			msgForm.labMsg.Text = DictHelper.GetString("Really exit the program?");
			msgForm.setButtons(false, false, false, true, true);
			msgForm.ShowDialog();

			// Any answer other than "Yes", including dismissing the prompt, cancels the close and
			// leaves WasClosed false.
			if (msgForm.result != "Yes") {
				e.Cancel = true;
				return;
			}

			WasClosed = true;
		}

		#endregion
	}
}
