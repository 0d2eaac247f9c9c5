/*
 * Serves as the launch screen: it loads settings from XML, switches the UI culture, builds the
 * main window and the OBD engine around it, and can connect at once if auto-search is on. State
 * codes passed to applyConnStatus drive the startup animation and decide which of the five buttons
 * are enabled. Picking a mode sets it on the main window, shows that window and closes this one.
 * The close button closes this window only after the main window has actually closed.
 */
using System.Windows;
using System.Windows.Input;
using VALNEBEX.Common;
using VALNEBEX.Data;
using VALNEBEX.UI;

namespace VALNEBEX.Forms
{
	public partial class StartWindow : Window
	{
		#region Declarations

		private MainWindow mainWindow;
		private OBDEngine engine;
		private Settings settings;

		#endregion

		#region Constructors

		public StartWindow()
		{
			InitializeComponent();
			// The animation gets its back reference before anything can call into it.
			startupAnimation.startWindow = this;

			settings = new Settings();
			// Passed by ref so the call can set the settings variable itself.
			Settings.deserializeFromXML(ref settings);

			DictHelper.SwitchApplicationCulture(settings.language.cultName);

			// Order matters: the engine needs the main window, and Initialize has to bind the
			// engine before any DTCCodes mode switch, because that branch reads engine.
			mainWindow = new MainWindow(settings, this);
			engine = new OBDEngine(mainWindow);
			mainWindow.Initialize(engine);
			mainWindow.turnOnMode("CurrentParameters");

			InitBinding();
			// All five buttons stay disabled until the connection outcome is known.
			setButtonsState("Start");

			if (settings.autoSearch) {
				engine.Connect();
			}

			// Whenever the engine is not connected at this point, whether auto-search was off or
			// the attempt did not connect, only Settings and Help are enabled.
			if (!engine.connected) {
				setButtonsState("NotConnect");
			}
		}

		#endregion

		#region Bindings

		private void InitBinding()
		{
			startWindow.DataContext = engine;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Codes 0, 1, 2, 3, 4 and 6 have effects here; any other value, including 5, does nothing.
		/// </summary>
		public void applyConnStatus(int state)
		{
			//sprawdzanie czy okno jest widoczne, żeby nie aktualizować zawartości i nie powodować błędów
			if (!this.IsVisible) {
				return;
			}

			switch (state) {
				case 0: {
						setButtonsState("Start");
						break;
					}

				case 1: {
						setButtonsState("NotConnect");
						startupAnimation.reset();
						break;
					}

				case 2: {
						startupAnimation.startPulse();
						break;
					}

				case 3: {
						startupAnimation.stopPulse();
						startupAnimation.startLoad();
						break;
					}

				case 4: {
						startupAnimation.stopPulse();
						setButtonsState("NotConnect");
						startupAnimation.reset();
						break;
					}

				// This switches the main window to DTC mode, which also backdates the engine's DTC
				// read time.
				case 6: {
						mainWindow.turnOnMode("DTCCodes");
						break;
					}
			}
		}

		#region hasDTCCodes

		/// <summary>
		/// A null list counts as empty; the method returns true as soon as any of the three lists
		/// holds a code.
		/// </summary>
		public bool hasDTCCodes()
		{
			if (engine.dtcCodes03 != null && engine.dtcCodes03.Count > 0) {
				return true;
			}
			if (engine.dtcCodes07 != null && engine.dtcCodes07.Count > 0) {
				return true;
			}
			if (engine.dtcCodes0A != null && engine.dtcCodes0A.Count > 0) {
				return true;
			}

			return false;
		}

		#endregion

		#endregion

		#region Local methods

		#region Showing

		/// <summary>
		/// The wait cursor covers the time the main window takes to show, and this window closes
		/// right after.
		/// </summary>
		internal void showMainWindow()
		{
			setButtonsState("Start");
			this.Cursor = Cursors.Wait;
			mainWindow.Show();
			this.Close();
			this.Cursor = null;
		}

		#endregion

		#region Set button states

		/// <summary>
		/// Any state string other than the three handled leaves the buttons as they are.
		/// </summary>
		public void setButtonsState(string state)
		{
			if (state == "Start") {
				btnDTCC.IsEnabled = false;
				btnPara.IsEnabled = false;
				btnDash.IsEnabled = false;
				btnSett.IsEnabled = false;
				btnHelp.IsEnabled = false;
			}
			else if (state == "NotConnect") {
				btnDTCC.IsEnabled = false;
				btnPara.IsEnabled = false;
				btnDash.IsEnabled = false;
				btnSett.IsEnabled = true;
				btnHelp.IsEnabled = true;
			}
			else if (state == "Connect") {
				btnDTCC.IsEnabled = true;
				btnPara.IsEnabled = true;
				btnDash.IsEnabled = true;
				btnSett.IsEnabled = true;
				btnHelp.IsEnabled = true;
				// With mark selection on, the first code in any list whose category is not
				// "Generic" opens the mark window once and stops scanning; for example, one
				// non-generic code in dtcCodes07 opens it a single time.
				if (settings.selectMark) {
					foreach (DTCCode dtc in engine.dtcCodes03) {
						if (dtc.category != "Generic") {
							engine.main.showSelectMarkWindow(this);
							return;
						}
					}
					foreach (DTCCode dtc in engine.dtcCodes07) {
						if (dtc.category != "Generic") {
							engine.main.showSelectMarkWindow(this);
							return;
						}
					}
					foreach (DTCCode dtc in engine.dtcCodes0A) {
						if (dtc.category != "Generic") {
							engine.main.showSelectMarkWindow(this);
							return;
						}
					}
				}
			}
		}

		#endregion

		#endregion

		#region Buttons events

		#region Buttons display modes

		private void btnDTCC_Click(object sender, RoutedEventArgs e)
		{
			mainWindow.turnOnMode("DTCCodes");
			this.showMainWindow();
		}

		private void btnPara_Click(object sender, RoutedEventArgs e)
		{
			mainWindow.turnOnMode("CurrentParameters");
			this.showMainWindow();
		}

		private void btnDash_Click(object sender, RoutedEventArgs e)
		{
			mainWindow.turnOnMode("DigitalDashboard");
			this.showMainWindow();
		}

		#endregion

		#region Other buttons

		private void btnSett_Click(object sender, RoutedEventArgs e)
		{
			mainWindow.showSettingWindow(this);
		}

		private void btnHelp_Click(object sender, RoutedEventArgs e)
		{
			mainWindow.showHelpWindow(this);
		}

		#region Title buttons

		/// <summary>
		/// mainWindow.Close raises its confirmation prompt; WasClosed becomes true only if the user
		/// confirms, so a declined prompt leaves this window open.
		/// </summary>
		private void btnClos_Click(object sender, RoutedEventArgs e)
		{
			mainWindow.Close();
			if (mainWindow.WasClosed == true) {
				Close();
			}
		}

		/// <summary>
		/// Any state other than Normal, including Minimized, is restored to Normal.
		/// </summary>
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

		#endregion
	}
}
