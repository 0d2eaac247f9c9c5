using System;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace VALNEBEX.Common
{
    /// <summary>
    /// Holds one serial link to the adapter and a log file of every exchange. Both are created in
    /// OpenPort and released together in Close.
    /// </summary>
    public class ComPort
    {
        SerialPort serialPort;
        StreamWriter logFile;

        /// <summary>
        /// Próba otwarcia portu COM.
        /// </summary>
        /// <param name="portName">Nazwa portu komunikacyjnego.</param>
        /// <returns>true jeżeli operacja zakończona pozytywnie.</returns>
        public bool OpenPort(String portName)
        {
            // Baud rate is fixed at 38400. Read waits up to 1000 ms before throwing, and
            // SendCommand turns that into null.
            serialPort = new SerialPort(portName, 38400);
            serialPort.ReadTimeout = 1000;
            serialPort.DtrEnable = true;
            serialPort.RtsEnable = true;
            try
            {
                serialPort.Open();
            }
            catch (Exception)
            {
                // Cleared so that IsOpen and SendCommand report no connection after a failed open.
                serialPort = null;
                return false;
            }

            // One log per opened port, named "log", then the port name, "_" and a yyyyMMddHHmmss
            // timestamp. StreamWriter does not create the VALNEBEX folder, so it must already exist.
            string logFileName = string.Format("{0}\\VALNEBEX\\log{1}_{2:yyyyMMddHHmmss}.txt",
                            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                            portName,
                            DateTime.Now);

            logFile = new StreamWriter(logFileName);
            // Each exchange reaches the disk as soon as it is written.
            logFile.AutoFlush = true;

            return true;
        }

        /// <summary>
        /// Informacja o porcie.
        /// </summary>
        /// <returns>true jeżeli port jest otwarty.</returns>
        public bool IsOpen()
        {
            if (serialPort == null)
                return false;
            return serialPort.IsOpen;
        }
        /// <summary>
        /// Metoda uniwersalna w pełni opisana w dokumentacji.
        /// </summary>
        /// <param name="cmd">Komenda tekstowa.</param>
        /// <returns>Odpowiedź urządzenia.</returns>
        public string SendCommand(string cmd)
        {
            // Otwarty port?
            if (serialPort == null) return null;
            if (!serialPort.IsOpen) return null;

            Byte[] bit;

            // A reply that came after an earlier timeout is dropped, so it is not read as this one.
            serialPort.DiscardInBuffer();

            // Wyślij właściwą komendę.
            bit = Encoding.ASCII.GetBytes(cmd + "\r");
            serialPort.Write(bit, 0, bit.Length);

            // Czytaj dopóki będą nadchodzić znaki.
            String result = null;
            int bufSize = 1024;
            int bytesRead;

            // Keeps reading until the reply ends with the adapter's ">" prompt. A single Read may
            // return any part of the reply.
            do
            {
                bytesRead = 0;
                byte[] rBuf = new byte[bufSize];
                try
                {
                    bytesRead = serialPort.Read(rBuf, 0, bufSize);
                }
                catch (Exception)
                {
                    // A timeout or port error abandons the exchange, and nothing is logged for it.
                    return null;                    
                }

                for (int i = 0; i < bytesRead; i++)
                    result += Convert.ToChar(rBuf[i]);
            }
            while (!result.EndsWith(">"));

            // Ukryj sygnalizację gotowości.
            result = result.Replace(">", "");

            // Reakcja na komendę.
            logFile.WriteLine(">" + cmd);
            // The adapter ends lines with a bare CR, so they are widened to CR LF to show as
            // separate lines in the log.
            logFile.WriteLine(result.Replace("\r","\r\n"));

            // W odpowiedzi najpierw powtórzenie zadanej komendy.
            if (result.StartsWith(cmd))
            {
                // Any "ERROR" in the echoed reply makes the whole call return null. Otherwise the
                // echo is cut off and the rest is trimmed.
                if (result.Contains("ERROR"))
                    return null;
                else
                    return result.Substring(cmd.Length).Trim();
            }
            return null;
        }
        /// <summary>
        /// Zamknięcie komunikacji.
        /// </summary>
        public void Close()
        {
            if (serialPort != null)
            {
                // logFile is set only after a successful open, so it exists whenever serialPort is
                // set.
                logFile.Close();

                serialPort.DiscardInBuffer();
                serialPort.Close();
                serialPort.Dispose();
            }
        }


        public String portName
        {
            get { return serialPort.PortName; }
        }
    }
}
