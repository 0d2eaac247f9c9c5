/*
 * Runs one worker thread that opens the adapter, fills the supported-PID masks, reads the VIN,
 * fuel type and fault codes, and then polls in a loop until stopped. The UI starts it with Connect
 * and steers it through flags that the loop checks on each 50 ms pass: stop, deleteDTC and
 * markSet. main.displayMode chooses what each pass reads. A null reply from the adapter sets stop,
 * so a lost adapter ends the worker the same way Stop does. Each UI update goes through a
 * synchronous Dispatcher.Invoke, so the worker waits until the UI thread has applied it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Threading;
using VALNEBEX.Data;
using VALNEBEX.UI;

namespace VALNEBEX.Common
{
    /// <summary>
    /// Talks to the ELM327 adapter on a background thread: finds it, reads the first data and then
    /// the parameters or fault codes that the main window shows. Everything that touches the
    /// windows, the code texts or the bound collections runs on the UI thread.
    /// </summary>
    public class OBDEngine : NotifyPropertyChanged
    {
        /// <summary>
        /// Replaced with a new ComPort for each port that open tries; after open succeeds it is the
        /// one connection that send, and so every read, uses until work closes it.
        /// </summary>
        private ComPort comPort;
        private Thread thread;
        /// <summary>
        /// Volatile because Stop sets it from the UI thread while the worker reads it; send also
        /// sets it on the worker when a reply is null.
        /// </summary>
        private volatile bool stop;
        /// <summary>
        /// Masks of the supported PIDs 01-20, 21-40, 41-60 and 61-80.
        /// </summary>
        private uint[] masks;

        /// <summary>
        /// Gives the loop its displayMode, the gauges, the Dispatcher and the settings.
        /// </summary>
        public MainWindow main { get; set; }
        /// <summary>
        /// Holds the full table of known parameters; readSupported copies those the car supports
        /// into supportedParameters.
        /// </summary>
        public List<OBDParameter> parameters { get; set; }
        public ObservableCollection<OBDParameter> supportedParameters { get; set; }
        public ObservableCollection<DTCCode> dtcCodes03 { get; set; }
        public ObservableCollection<DTCCode> dtcCodes07 { get; set; }
        public ObservableCollection<DTCCode> dtcCodes0A { get; set; }
        /// <summary>
        /// Set only after the first reads succeed, and cleared after the port closes.
        /// </summary>
        public bool connected { get; set; }
        /// <summary>
        /// Set from outside and cleared by the loop after it sends mode 04 and reads the codes
        /// again.
        /// </summary>
        public bool deleteDTC { get; set; }
        /// <summary>
        /// Makes the loop read and decode the codes again, so they use the current
        /// settings.currentMark.
        /// </summary>
        public bool markSet { get; set; }
        /// <summary>
        /// Starts at construction time, so DTCCodes mode waits 5 s before its first periodic read.
        /// </summary>
        public DateTime readTimeDTC { get; set; }

        private string _status;
        public string status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged("status"); }
        }

        private string _statusLog;
        public string statusLog
        {
            get { return _statusLog; }
            set { _statusLog = value; OnPropertyChanged("statusLog"); }
        }

        /// <summary>
        /// Read through main on each use, so a settings object that main swaps in is picked up
        /// without a restart.
        /// </summary>
        private Settings settings
        {
            get { return main.getSettings(); }
        }

        public OBDEngine(MainWindow main)
        {
            this.main = main;
            supportedParameters = new ObservableCollection<OBDParameter>();
            dtcCodes03 = new ObservableCollection<DTCCode>();
            dtcCodes07 = new ObservableCollection<DTCCode>();
            dtcCodes0A = new ObservableCollection<DTCCode>();
            readTimeDTC = DateTime.Now;

            // Wzory według SAE J1979; A, B i C to kolejne bajty danych odpowiedzi.
            parameters = new List<OBDParameter>();
            // Each pattern turns reply bytes into a value. For example, RPM reply bytes 1A F8 give
            // (26*256+248)/4 = 1726. ScanCycle 10 reads slow signals only every tenth pass of the
            // loop.
            parameters.Add(new OBDParameter { Mode = "01", PID = "04", ByteCount = 1, MinValue = 0, MaxValue = 100, Pattern = "A*100/255", ValueFormat = "{0:0}", ShortName = "LOAD_PCT", Description = "Calculated engine load", Unit = "%", ViewMode = "A", ScanCycle = 1 });
            parameters.Add(new OBDParameter { Mode = "01", PID = "05", ByteCount = 1, MinValue = -40, MaxValue = 215, Pattern = "A-40", ValueFormat = "{0:0}", ShortName = "ECT", Description = "Engine coolant temperature", Unit = "°C", ViewMode = "A", ScanCycle = 10 });
            parameters.Add(new OBDParameter { Mode = "01", PID = "0B", ByteCount = 1, MinValue = 0, MaxValue = 255, Pattern = "A", ValueFormat = "{0:0}", ShortName = "MAP", Description = "Intake manifold absolute pressure", Unit = "kPa", ViewMode = "A", ScanCycle = 1 });
            parameters.Add(new OBDParameter { Mode = "01", PID = "0C", ByteCount = 2, MinValue = 0, MaxValue = 8000, Pattern = "(A*256+B)/4", ValueFormat = "{0:0}", ShortName = "RPM", Description = "Engine speed", Unit = "rpm", ViewMode = "A", ScanCycle = 1 });
            parameters.Add(new OBDParameter { Mode = "01", PID = "0D", ByteCount = 1, MinValue = 0, MaxValue = 255, Pattern = "A", ValueFormat = "{0:0}", ShortName = "VSS", Description = "Vehicle speed", Unit = "km/h", ViewMode = "A", ScanCycle = 1 });
            parameters.Add(new OBDParameter { Mode = "01", PID = "0F", ByteCount = 1, MinValue = -40, MaxValue = 215, Pattern = "A-40", ValueFormat = "{0:0}", ShortName = "IAT", Description = "Intake air temperature", Unit = "°C", ViewMode = "A", ScanCycle = 10 });
            parameters.Add(new OBDParameter { Mode = "01", PID = "10", ByteCount = 2, MinValue = 0, MaxValue = 300, Pattern = "(A*256+B)/100", ValueFormat = "{0:0.00}", ShortName = "MAF", Description = "Mass air flow rate", Unit = "g/s", ViewMode = "A", ScanCycle = 1 });
            parameters.Add(new OBDParameter { Mode = "01", PID = "11", ByteCount = 1, MinValue = 0, MaxValue = 100, Pattern = "A*100/255", ValueFormat = "{0:0}", ShortName = "TP", Description = "Absolute throttle position", Unit = "%", ViewMode = "A", ScanCycle = 1 });
            parameters.Add(new OBDParameter { Mode = "01", PID = "22", ByteCount = 2, MinValue = 0, MaxValue = 5177, Pattern = "(A*256+B)*0.079", ValueFormat = "{0:0}", ShortName = "FRP", Description = "Fuel rail pressure relative to manifold vacuum", Unit = "kPa", ViewMode = "A", ScanCycle = 1 });
            parameters.Add(new OBDParameter { Mode = "01", PID = "33", ByteCount = 1, MinValue = 0, MaxValue = 255, Pattern = "A", ValueFormat = "{0:0}", ShortName = "BARO", Description = "Barometric pressure", Unit = "kPa", ViewMode = "A", ScanCycle = 10 });
            parameters.Add(new OBDParameter { Mode = "01", PID = "42", ByteCount = 2, MinValue = 0, MaxValue = 20, Pattern = "(A*256+B)/1000", ValueFormat = "{0:0.0}", ShortName = "VPWR", Description = "Control module voltage", Unit = "V", ViewMode = "A", ScanCycle = 10 });
            parameters.Add(new OBDParameter { Mode = "01", PID = "46", ByteCount = 1, MinValue = -40, MaxValue = 215, Pattern = "A-40", ValueFormat = "{0:0}", ShortName = "AAT", Description = "Ambient air temperature", Unit = "°C", ViewMode = "A", ScanCycle = 10 });
            // Both entries share PID 6F; their patterns take the second and the third data byte.
            parameters.Add(new OBDParameter { Mode = "01", PID = "6F", ByteCount = 3, MinValue = 0, MaxValue = 255, Pattern = "B", ValueFormat = "{0:0}", ShortName = "TCA_CINP", Description = "Turbocharger compressor inlet pressure A", Unit = "kPa", ViewMode = "A", ScanCycle = 1 });
            parameters.Add(new OBDParameter { Mode = "01", PID = "6F", ByteCount = 3, MinValue = 0, MaxValue = 255, Pattern = "C", ValueFormat = "{0:0}", ShortName = "TCB_CINP", Description = "Turbocharger compressor inlet pressure B", Unit = "kPa", ViewMode = "A", ScanCycle = 1 });
            // Wartości obliczane: {0}, {1} to wartości parametrów wejściowych, {2} stała paliwa.
            parameters.Add(new OBDParameter { Mode = "CP", PID = "01", ByteCount = 0, MinValue = 0, MaxValue = 30, Pattern = "{0}*{2}/{1}/100", ValueFormat = "{0:0.0}", ShortName = "FUEL", Description = "Fuel consumption", Unit = "l/100km", ViewMode = "A", ScanCycle = 1 });
            // BOOST is the manifold pressure minus the barometric pressure, the pair that inputs
            // returns for any CP PID other than 01.
            parameters.Add(new OBDParameter { Mode = "CP", PID = "02", ByteCount = 0, MinValue = -100, MaxValue = 150, Pattern = "{0}-{1}", ValueFormat = "{0:0}", ShortName = "BOOST", Description = "Boost pressure", Unit = "kPa", ViewMode = "A", ScanCycle = 1 });
        }

        #region Connecting

        /// <summary>
        /// Tries the saved port first, then every other port of the machine.
        /// </summary>
        public void Connect()
        {
            // The saved port is removed and put back at index 0, so it is tried first and only
            // once, and it is tried even when the machine no longer lists it.
            List<string> ports = new List<string>(SerialPort.GetPortNames());
            ports.Remove(settings.comName);
            ports.Insert(0, settings.comName);
            start(ports);
        }

        public void Connect(string portName)
        {
            start(new List<string> { portName });
        }

        /// <summary>
        /// The worker closes the port and reports 1 once the loop ends.
        /// </summary>
        public void Stop()
        {
            stop = true;
        }

        private void start(List<string> ports)
        {
            // A second Connect while the worker is alive does nothing, so two threads never share
            // comPort.
            if (thread != null && thread.IsAlive)
                return;

            stop = false;
            // stop is cleared first, so a Stop issued before this start does not end the new
            // worker at once.
            thread = new Thread(() => work(ports));
            // Zamknięcie głównego okna kończy program razem z wątkiem.
            thread.IsBackground = true;
            // Parsing and formatting of values on this thread follow the application culture, such
            // as a decimal comma.
            thread.CurrentCulture = DictHelper.ApplicationCulture;
            thread.Start();
        }

        private void work(List<string> ports)
        {
            // Reports state 0 and then state 2 to the start window before the port search begins.
            report(0);
            report(2);
            // On failure open has already set the status text; only the state is reported here.
            if (!open(ports))
            {
                report(4);
                return;
            }

            setStatus("Reading vehicle data");
            // Must run before pidSupported(0x51) and before the loop, because both use masks and
            // IsSupported.
            readSupported();

            // Mode 09 PID 02 asks for the VIN; an adapter without an answer says NO DATA, which is
            // skipped.
            string reply = send("0902");
            if (reply != null && !reply.Contains("NO DATA"))
                settings.car.decodeVIN(reply);
            // For 0x51 the test reads masks[2], bit 31-16 = 15.
            if (pidSupported(0x51))
            {
                reply = send("0151");
                if (reply != null)
                    settings.car.decodeFuelType(reply);
            }

            // Any code in any of the three lists reports state 6 before the connected state 3.
            readDTC();
            if (dtcCodes03.Count > 0 || dtcCodes07.Count > 0 || dtcCodes0A.Count > 0)
                report(6);

            // If a reply was null during the reads above, stop is already set, so the loop is
            // skipped and state 3 is followed at once by state 1.
            connected = true;
            setStatus("Connected");
            report(3);

            // A pass handles the flags first and then the current display mode, so a code clear or
            // reread happens before the next round of parameter reads.
            while (!stop)
            {
                // The codes are read again right after mode 04, so the lists show what the clear
                // left behind.
                if (deleteDTC)
                {
                    send("04");
                    deleteDTC = false;
                    readDTC();
                }
                if (markSet)
                {
                    readDTC();
                    markSet = false;
                }

                // Any other display mode only sleeps, so the adapter stays idle.
                switch (main.displayMode)
                {
                    case "CurrentParameters":
                        foreach (OBDParameter param in parameters)
                        {
                            if (!param.IsSupported || !param.IsReadable)
                                continue;
                            // Only a parameter whose counter is at 0 is read on this pass.
                            if (param.CyclesFromScan == 0)
                                read(param);
                            // The counter wraps at ScanCycle. With ScanCycle 10 it goes 0,1,…,9,0,
                            // so the parameter is read once in ten passes; with 1 it stays 0 and
                            // is read on each pass.
                            param.CyclesFromScan = (param.CyclesFromScan + 1) % param.ScanCycle;
                        }
                        break;
                    case "DigitalDashboard":
                        // Only the five gauges are read here, and all of them on each pass,
                        // whatever their ScanCycle.
                        AnalogGauge[] gauges = { main.ag1, main.ag2, main.ag3, main.ag4, main.ag5 };
                        foreach (AnalogGauge gauge in gauges)
                        {
                            if (gauge.parameter != null)
                                read(gauge.parameter);
                        }
                        // The values are read on the worker first, and then all five gauges are
                        // redrawn in one UI call.
                        main.Dispatcher.Invoke(() =>
                        {
                            foreach (AnalogGauge gauge in gauges)
                                gauge.UpdateValue();
                        });
                        break;
                    case "DTCCodes":
                        // Keeps DTC mode to one set of three code requests every 5 seconds, while
                        // the loop still wakes every 50 ms.
                        if (DateTime.Now - readTimeDTC >= TimeSpan.FromSeconds(5))
                        {
                            readDTC();
                            readTimeDTC = DateTime.Now;
                        }
                        break;
                }
                // Paces the loop, so the flags and Stop are seen within about 50 ms after a pass.
                Thread.Sleep(50);
            }

            // The port closes only here, after the loop, so no send runs on a closed port.
            comPort.Close();
            connected = false;
            setStatus("Disconnected");
            report(1);
        }

        /// <summary>
        /// The adapter answers "ATZ" with its name; the car is there when it answers "0100". The
        /// search ends on the first adapter, and the port stays open only when the car answers.
        /// </summary>
        private bool open(List<string> ports)
        {
            foreach (string port in ports)
            {
                setStatus("Searching for the adapter on port", " " + port);
                // Each port gets a fresh ComPort; a port that will not open is skipped without a
                // status change.
                comPort = new ComPort();
                if (!comPort.OpenPort(port))
                    continue;

                // A reply without ELM means this port has no adapter, so the search moves on.
                string reply = comPort.SendCommand("ATZ");
                if (reply == null || !reply.Contains("ELM"))
                {
                    comPort.Close();
                    continue;
                }

                // ATE1: SendCommand needs the echo of each command.
                foreach (string cmd in new string[] { "ATE1", "ATL0", "ATS1", "ATH0", "ATSP0" })
                    comPort.SendCommand(cmd);

                setStatus("Connecting to the vehicle");
                // Mode 01 PID 00 is asked of the car. The reply 41 00 carries the mask of PIDs 01
                // to 20.
                reply = comPort.SendCommand("0100");
                if (reply != null && reply.Contains("41 00"))
                {
                    // The working port is stored in the settings, so Connect() tries it first next
                    // time.
                    settings.comName = port;
                    return true;
                }

                // An adapter was found but the car did not answer, so the search ends here and the
                // other ports are not tried.
                comPort.Close();
                setStatus("Vehicle not responding");
                return false;
            }

            setStatus("Adapter not found");
            return false;
        }

        #endregion

        #region Reading

        /// <summary>
        /// A null reply means the adapter is gone, which ends the connection as Stop does.
        /// </summary>
        private string send(string cmd)
        {
            // Everything read after open goes through here, so one lost reply stops the whole
            // worker.
            string reply = comPort.SendCommand(cmd);
            if (reply == null)
                stop = true;
            return reply;
        }

        /// <summary>
        /// PIDs 00, 20, 40 and 60 each give a 32-bit mask of the next 32 PIDs, the highest bit
        /// first; the lowest bit tells whether the next block is supported.
        /// </summary>
        private void readSupported()
        {
            masks = new uint[4];
            for (int block = 0; block < masks.Length; block++)
            {
                // Blocks 0 to 3 give PIDs 00, 20, 40 and 60.
                string pid = (block * 0x20).ToString("X2");
                string reply = send("01" + pid);
                if (reply != null)
                {
                    foreach (string line in reply.Split('\r'))
                    {
                        string[] items = line.Trim().Split(' ');
                        // A reply line must echo 41 and the asked PID and hold four data bytes;
                        // other lines, such as the echoed command, are skipped.
                        if (items.Length >= 6 && items[0] == "41" && items[1] == pid)
                        {
                            // The four hex bytes are joined into one number; for example, 41 00 BE
                            // 1F A8 13 gives 0xBE1FA813, and its lowest bit of 1 means block 20 is
                            // asked next.
                            masks[block] = Convert.ToUInt32(items[2] + items[3] + items[4] + items[5], 16);
                            break;
                        }
                    }
                }
                // A block without a reply keeps mask 0 and ends the loop, so all later masks stay
                // 0 and their PIDs count as unsupported.
                if ((masks[block] & 1) == 0)
                    break;
            }

            // Every parameter of mode 01 takes its flag from the masks; both 6F entries get the
            // same flag.
            foreach (OBDParameter param in parameters)
            {
                if (param.Mode == "01")
                    param.IsSupported = pidSupported(Convert.ToInt32(param.PID, 16));
            }
            // Wartość obliczana jest dostępna, gdy dostępne są jej parametry wejściowe.
            foreach (OBDParameter param in parameters)
            {
                // Runs after the mode 01 loop, because a computed value needs its inputs' flags to
                // be set first.
                if (param.Mode == "CP")
                    param.IsSupported = Array.TrueForAll(inputs(param), p => p.IsSupported);
            }

            // The bound collection is rebuilt on the UI thread in parameters order.
            main.Dispatcher.Invoke(() =>
            {
                supportedParameters.Clear();
                foreach (OBDParameter param in parameters)
                {
                    if (param.IsSupported)
                        supportedParameters.Add(param);
                }
            });
        }

        private bool pidSupported(int pid)
        {
            // PID n is bit 31-((n-1)%32) of masks[(n-1)/32]. For example, 0x0C is 12, which gives
            // masks[0], bit 31-11 = 20.
            return ((masks[(pid - 1) / 32] >> (31 - (pid - 1) % 32)) & 1) == 1;
        }

        private OBDParameter find(string modePid)
        {
            // The key is Mode and PID joined, such as "01"+"10" = "0110"; the first match wins.
            return parameters.Find(p => p.Mode + p.PID == modePid);
        }

        /// <summary>
        /// CP01: mass air flow and speed; CP02: intake manifold and barometric pressure.
        /// </summary>
        private OBDParameter[] inputs(OBDParameter param)
        {
            if (param.PID == "01")
                return new OBDParameter[] { find("0110"), find("010D") };
            // Every CP PID other than 01 gets the pressure pair.
            return new OBDParameter[] { find("010B"), find("0133") };
        }

        private void read(OBDParameter param)
        {
            if (param.Mode != "CP")
            {
                // The command is the mode and PID joined, such as 010C; the reply lines go to
                // GetValue, which sets the parameter's value.
                string reply = send(param.Mode + param.PID);
                if (reply != null)
                    param.GetValue(new List<string>(reply.Split('\r')));
                return;
            }

            OBDParameter[] input = inputs(param);
            // The inputs are read again for each computed value, even when the loop read them on
            // this pass.
            foreach (OBDParameter p in input)
                read(p);

            // Bez odczytu wejść ("" lub "-") wartość obliczana zostaje bez zmian.
            double d;
            // d is only a scratch value: the check just needs both input values to parse as
            // numbers in the thread culture.
            if (!double.TryParse(input[0].Value, out d) || !double.TryParse(input[1].Value, out d))
                return;

            // The third value is the fuel type id as text; calcCP01 uses it, while calcCP02 gets
            // it and does not.
            string[] values = { input[0].Value, input[1].Value, settings.car.FuelType.id.ToString() };
            if (param.PID == "01")
                param.calcCP01(values);
            else
                param.calcCP02(values);
        }

        /// <summary>
        /// Reads the stored (03), pending (07) and permanent (0A) codes. The codes are decoded on
        /// the UI thread, because their texts come from the application's resources.
        /// </summary>
        private void readDTC()
        {
            // All three modes are read on the worker before the UI is touched, so the UI thread
            // never waits on the serial port.
            List<string> codes03 = readCodes("03");
            List<string> codes07 = readCodes("07");
            List<string> codes0A = readCodes("0A");

            // The three lists are filled in one UI call, one after another.
            main.Dispatcher.Invoke(() =>
            {
                fillCodes(dtcCodes03, codes03, "03");
                fillCodes(dtcCodes07, codes07, "07");
                fillCodes(dtcCodes0A, codes0A, "0A");
            });
        }

        /// <summary>
        /// Each reply line is the mode plus 0x40 ("43", "47", "4A") and pairs of bytes, each pair
        /// one code; "00 00" fills the line up. "NO DATA" gives no codes.
        /// </summary>
        private List<string> readCodes(string mode)
        {
            List<string> codes = new List<string>();
            // The reply header is the mode plus 0x40 in hex, so 03 gives 43 and 0A gives 4A.
            string header = (Convert.ToInt32(mode, 16) + 0x40).ToString("X2");
            string reply = send(mode);
            if (reply == null)
                return codes;

            foreach (string line in reply.Split('\r'))
            {
                string[] items = line.Trim().Split(' ');
                // Lines with another first item, such as the echo or NO DATA, give no codes.
                if (items[0] != header)
                    continue;
                // Items are taken in pairs; an odd item left at the end of a line is skipped.
                for (int i = 1; i + 1 < items.Length; i += 2)
                {
                    if (items[i] + items[i + 1] != "0000")
                        codes.Add(items[i] + items[i + 1]);
                }
            }
            return codes;
        }

        private void fillCodes(ObservableCollection<DTCCode> list, List<string> codes, string mode)
        {
            // Cleared first, so the list holds only the codes of the latest read.
            list.Clear();
            foreach (string raw in codes)
            {
                DTCCode dtc = new DTCCode();
                // The decoding depends on the mode and on the make in settings.currentMark.
                dtc.DecodeDTC(raw, mode, settings.currentMark);
                list.Add(dtc);
            }
        }

        #endregion

        #region Reporting

        private void report(int state)
        {
            // Blocks the worker until the start window has applied the state.
            main.Dispatcher.Invoke(() => main.startWindow.applyConnStatus(state));
        }

        /// <summary>
        /// key is a dictionary key; detail, such as a port name, is added untranslated.
        /// </summary>
        private void setStatus(string key, string detail = "")
        {
            main.Dispatcher.Invoke(() =>
            {
                // Setting status raises PropertyChanged on the UI thread, for bindings that depend
                // on it.
                status = DictHelper.GetString(key) + detail;
                // The log grows by one line for each status and is never cut here.
                statusLog += status + "\n";
                main.Status.Text = status;
            });
        }

        #endregion
    }
}
