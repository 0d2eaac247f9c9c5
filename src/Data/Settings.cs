/*
 * Holds the user's options, writes them as XML to a folder under ApplicationData and reads them
 * back, and packs a directory into one gzip file. The constructor creates that folder, fills in
 * defaults and stores itself in currentSettings, so the field points at the instance built last;
 * XmlSerializer also runs this constructor when it reads. Each option setter raises a property
 * change, and each not-prefixed property exposes the inverse of a flag so that both states can be
 * bound.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using VALNEBEX.Common;
using System.IO.Compression;

namespace VALNEBEX.Data
{
    /// <summary>
    /// User settings stored as XML under ApplicationData\VALNEBEX. Every setter raises a change event
    /// for the WPF bindings.
    /// </summary>
    [Serializable]
    public class Settings : NotifyPropertyChanged
    {
        public string dataDir { get; set; }
        /// <summary>
        /// Private, so XmlSerializer skips it; every instance, including one read back from XML,
        /// gets the file name from the constructor.
        /// </summary>
        private String dataFile;
        public static Settings currentSettings;

        public Settings()
        {
            dataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\VALNEBEX";
            if (!Directory.Exists(dataDir))
                Directory.CreateDirectory(dataDir);

            dataFile = "VALNEBEX.settings.xml";

            autoNone = false;
            autoSearch = true;
            autoConnect = false;
            comName = "COM1";
            language = new Language();
            car = new Car();

            selectMark = true;

            currentSettings = this;
        }

        #region serialize/deserialize
        /// <summary>
        /// Writes s to dataDir plus the file name, replacing the old file. Any error, such as a
        /// missing folder or a locked file, is swallowed, so the caller gets no sign that saving
        /// failed.
        /// </summary>
        public static void serializeToXML(Settings s)
        {
            StreamWriter streamWriter = null;
            XmlSerializer serializer = null;

            try
            {
                streamWriter = new StreamWriter(s.dataDir + "\\" + s.dataFile);
                serializer = new XmlSerializer(typeof(Settings), new Type[]
                { typeof(Language), typeof(Car) });
                serializer.Serialize(streamWriter, s);
            }
            catch
            {
            }
            finally
            {
                if (streamWriter != null)
                    streamWriter.Dispose();
            }
        }

        /// <summary>
        /// Replaces s with the instance read from the file; dataDir and the options come from the
        /// XML, while dataFile comes from the constructor. If the file is missing or cannot be
        /// read, the exception is swallowed and s keeps the object passed in, so its defaults stay
        /// in use.
        /// </summary>
        public static void deserializeFromXML(ref Settings s)
        {
            StreamReader streamReader = null;
            XmlSerializer serializer = null;

            try
            {
                streamReader = new StreamReader(s.dataDir + "\\" + s.dataFile);
                serializer = new XmlSerializer(typeof(Settings), new Type[] 
                { typeof(Language), typeof(Car) });
                s = (Settings)serializer.Deserialize(streamReader);
            }
            catch
            {
            }
            finally
            {
                if (streamReader != null)
                    streamReader.Dispose();
            }
        }
        #endregion

        #region gzip
        /// <summary>
        /// Appends one entry to the gzip stream: a 4-byte count of name characters, each character
        /// as 2 bytes, CR and LF, a 4-byte content length, then the content. For "a.txt" holding 3
        /// bytes that is 4+10+2+4+3 = 23 bytes before compression, with numbers in the machine's
        /// byte order as BitConverter gives them.
        /// </summary>
        public static void CompressFile(string sDir, string sRelativePath, GZipStream zipStream)
        {
            //Compress file name
            char[] chars = sRelativePath.ToCharArray();
            zipStream.Write(BitConverter.GetBytes(chars.Length), 0, sizeof(int));
            foreach (char c in chars)
                zipStream.Write(BitConverter.GetBytes(c), 0, sizeof(char));

            //Compress file content
            // FileShare.ReadWrite, so the adapter log that ComPort still holds open can be read.
            byte[] bytes;
            using (FileStream file = new FileStream(Path.Combine(sDir, sRelativePath), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                bytes = new byte[file.Length];
                // Throws if the file ends before the length read above has been filled.
                file.ReadExactly(bytes);
            }
            zipStream.WriteByte((byte)'\r');
            zipStream.WriteByte((byte)'\n');
            zipStream.Write(BitConverter.GetBytes(bytes.Length), 0, sizeof(int));
            zipStream.Write(bytes, 0, bytes.Length);
        }

        public static void CompressDirectory(string sInDir, string sOutFile)
        {
            string[] sFiles = Directory.GetFiles(sInDir, "*.*", SearchOption.AllDirectories);
            // Length of the prefix to cut, counting one separator: for "C:\data" (7 characters) it
            // is 8, so "C:\data\x.txt" becomes "x.txt"; for "C:\data\" it is also 8. An empty
            // sInDir gives index -1 and throws.
            int iDirLen = sInDir[sInDir.Length - 1] == Path.DirectorySeparatorChar ? sInDir.Length : sInDir.Length + 1;

            using (FileStream outFile = new FileStream(sOutFile, FileMode.Create, FileAccess.Write, FileShare.None))
            using (GZipStream str = new GZipStream(outFile, CompressionMode.Compress))
                foreach (string sFilePath in sFiles)
                {
                    string sRelativePath = sFilePath.Substring(iDirLen);
                    CompressFile(sInDir, sRelativePath, str);
                }
        }
        #endregion

        private bool _autoNone;
        public bool autoNone
        {
            get { return _autoNone; }
            set { _autoNone = value; OnPropertyChanged("autoNone"); }
        }

        /// <summary>
        /// Inverse of autoNone. Setting it changes autoNone only when the value differs, which
        /// raises both "autoNone" and "notAutoNone"; setting autoNone directly raises only
        /// "autoNone".
        /// </summary>
        public bool notAutoNone
        {
            get { return !autoNone; }
            set { if (autoNone != !value) { autoNone = !value; OnPropertyChanged("notAutoNone"); } }
        }

        private bool _autoSearch;
        public bool autoSearch
        {
            get { return _autoSearch; }
            set { _autoSearch = value; OnPropertyChanged("autoSearch"); }
        }
        public bool notAutoSearch
        {
            get { return !autoSearch; }
            set { if (autoSearch != !value) { autoSearch = !value; OnPropertyChanged("notAutoSearch"); } }
        }

        private bool _autoConnect;
        public bool autoConnect
        {
            get { return _autoConnect; }
            set { _autoConnect = value; OnPropertyChanged("autoConnect"); }
        }
        public bool notAutoConnect
        {
            get { return !autoConnect; }
            set { if (autoConnect != !value) { autoConnect = !value; OnPropertyChanged("notAutoConnect"); } }
        }

        private string _comName;
        public String comName
        {
            get { return _comName; }
            set { _comName = value; OnPropertyChanged("comName"); }
        }

        private Language _language;
        public Language language
        {
            get { return _language; }
            set { _language = value; OnPropertyChanged("language"); }
        }

        private Car _car;
        public Car car
        {
            get { return _car; }
            set { _car = value; OnPropertyChanged("car"); }
        }

        private bool _selectMark;
        public bool selectMark
        {
            get { return _selectMark; }
            set { _selectMark = value; OnPropertyChanged("selectMark"); }
        }
        public bool notSelectMark
        {
            get { return !selectMark; }
            set { if (selectMark != !value) { selectMark = !value; OnPropertyChanged("notSelectMark"); } }
        }

        private string _currentMark;
        public string currentMark
        {
            get { return _currentMark; }
            set { _currentMark = value; OnPropertyChanged("currentMark"); }
        }
    }
}
