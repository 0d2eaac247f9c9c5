/*
 * Loads and serves localized text for the WPF application. SwitchApplicationCulture merges a
 * culture's XAML resource dictionary into Application.Current.Resources, sets the thread cultures,
 * and then parses that culture's embedded generic trouble-code table and the table of every mark
 * into static lists. GetString reads a merged resource by key. GetDTCString returns one field of a
 * trouble-code entry, taken from the generic table or from a mark's table. Mark names are loaded
 * lazily from an embedded text file by getMarkList. dtcMarkCodes stays index-aligned with that
 * list, so getMarkIndex turns a mark name into the position of its table. All state is static and
 * shared, and SwitchApplicationCulture must run before GetDTCString can find any code.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Globalization;
using VALNEBEX.Data;
using VALNEBEX.Common;
using System.Threading;
using System.IO;
using System.Reflection;

namespace VALNEBEX.Common
{
    public static class DictHelper
    {
        /// <summary>
        /// Holds the dictionary merged by the last successful culture switch, so the next switch
        /// can remove it before adding the new one.
        /// </summary>
        private static ResourceDictionary previousDict = null;
        /// <summary>
        /// Generic trouble-code entries for the current culture, filled by fillDTCDefinitions;
        /// stays null until the first culture switch.
        /// </summary>
        private static List<DTCCode> dtcCodes = null;

        /// <summary>
        /// Mark names read once from the embedded mark list; their order defines the index used
        /// into dtcMarkCodes.
        /// </summary>
        private static List<string> marks = null;
        /// <summary>
        /// Parallel to marks: dtcMarkCodes[i] holds the entries for marks[i]. It is created on the
        /// first fillMarkDTCDefinitions call with one empty list per mark.
        /// </summary>
        private static List<List<DTCCode>> dtcMarkCodes = null;

        /// <summary>
        /// Culture applied by the last successful switch; stays null until then.
        /// </summary>
        public static CultureInfo ApplicationCulture
        {
            get;
            private set;
        }
    
        /// <summary>
        /// Returns the merged resource for key, or an empty string if the resource is null. If the
        /// lookup throws because the key is absent, or the resource is not a string, the key itself
        /// is returned, so a missing translation of "Warning" displays as "Warning".
        /// </summary>
        public static string GetString(string key)
        {
            try
            {
                object resource = Application.Current.FindResource(key);
                return resource == null ? String.Empty : (string)resource;
            }
            catch
            {
                return key;
            }
        }

        /// <summary>
        /// Matches entries by exact code string; codes are stored upper-cased, so dtcCode.code must
        /// be upper-case to match. fieldName must be one of the six names below; any other name
        /// yields an empty string.
        /// </summary>
        public static string GetDTCString(DTCCode dtcCode, string fieldName, string mark)
        {
            string result=string.Empty;

            // Generic codes always come from the culture-wide table, and the mark is ignored for
            // them.
            if(dtcCode.category=="Generic")
            {
                // Stops at the first matching entry; when nothing matches, result stays empty.
                foreach (DTCCode new_dtcCode in dtcCodes)
                {
                    if (new_dtcCode.code == dtcCode.code)
                    {
                        switch (fieldName)
                        {
                            case "name":
                                result = new_dtcCode.name;
                                break;
                            case "possibleCauses":
                                result = new_dtcCode.possibleCauses;
                                break;
                            case "techNotes":
                                result = new_dtcCode.techNotes;
                                break;
                            case "whenCodeDetected":
                                result = new_dtcCode.whenCodeDetected;
                                break;
                            case "possibleSymptoms":
                                result = new_dtcCode.possibleSymptoms;
                                break;
                            case "Description":
                                result = new_dtcCode.Description;
                                break;
                        }   
                        break;
                    }
                }
            }
            else if (mark != null)
            {
                switch (mark)
                {
                    // These two marks have no table: only the name field gets the manual hint, and
                    // the other fields stay empty.
                    case "Inny":
                    case "none":
                        if (fieldName == "name")
                            result = GetString("Please refer to the manual of the vehicle");
                        break;
                    default:
                        bool found = false;
                        // mark must be in the mark list, because getMarkIndex returns -1 for an
                        // unknown name and indexing the list with -1 throws.
                        foreach (DTCCode new_dtcCode in dtcMarkCodes[getMarkIndex(mark)])
                        {

                            if (new_dtcCode.code == dtcCode.code)
                            {
                                switch (fieldName)
                                {
                                    case "name":
                                        result = new_dtcCode.name;
                                        break;
                                    case "possibleCauses":
                                        result = new_dtcCode.possibleCauses;
                                        break;
                                    case "techNotes":
                                        result = new_dtcCode.techNotes;
                                        break;
                                    case "whenCodeDetected":
                                        result = new_dtcCode.whenCodeDetected;
                                        break;
                                    case "possibleSymptoms":
                                        result = new_dtcCode.possibleSymptoms;
                                        break;
                                    case "Description":
                                        result = new_dtcCode.Description;
                                        break;
                                }
                                found = true;
                                break;
                            }
                        }
                        // An unknown code on a known mark still gets the manual hint as its name,
                        // while the other fields stay empty.
                        if (!found && fieldName == "name")
                            result = GetString("Please refer to the manual of the vehicle");
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// cultureName selects both the XAML dictionary and the embedded CSV names; for example,
        /// "en" loads Dictionary/en.xaml, dtc_en.csv and one dtc_{mark}_en.csv per mark.
        /// </summary>
        public static void SwitchApplicationCulture(string cultureName)
        {
            ResourceDictionary dict = new ResourceDictionary();

            try
            {
                // Assigning Source loads the dictionary immediately, so a missing file throws here
                // and the method returns with the previous culture and tables untouched.
                dict.Source = new Uri(String.Format("/VALNEBEX.resources;component/Dictionary/{0}.xaml", cultureName), UriKind.RelativeOrAbsolute);
            }
            catch
            {
                return;
            }

            // Removing the old dictionary keeps a single language merged; without this step, each
            // switch would append one more dictionary to the list.
            if (previousDict != null)
                Application.Current.Resources.MergedDictionaries.Remove(previousDict);
            
            Application.Current.Resources.MergedDictionaries.Add(dict);

            CultureInfo culture = new CultureInfo(cultureName);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            ApplicationCulture = culture;

            previousDict = dict;

            fillDTCDefinitions(cultureName);

            // The marks must be loaded before the per-mark loop, because fillMarkDTCDefinitions
            // sizes and indexes its lists from marks; the loop then reloads every mark's table in
            // place.
            if (marks == null)
                getMarkList();

            foreach (string mark in marks)
            {
                fillMarkDTCDefinitions(cultureName, mark);
            }       
        }

        /// <summary>
        /// Loads the list on the first call and returns the same cached list afterwards. Each line
        /// of the embedded mark.txt is trimmed and added, with blank lines kept as empty strings.
        /// </summary>
        public static List<string> getMarkList()
        {
            if( marks == null)
            {
                marks=new List<string>();
                
                Assembly _assembly = Assembly.Load("VALNEBEX.resources");
                // If the resource is missing, the stream is null and the StreamReader constructor
                // throws. The catch swallows it, so marks stays an empty, non-null list and the
                // load is never retried.
                Stream _imageStream = _assembly.GetManifestResourceStream("VALNEBEX.resources.Data.mark.txt");
                StreamReader reader = null;
                try
                {
                    reader = new StreamReader(_imageStream);

                    string line = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        marks.Add(line.Trim());
                    }
                  }
                catch (Exception)
                {
                    
                }
                finally
                {
                    if (reader != null)
                        reader.Dispose();
                }
                
            }
            return marks;
        }

        /// <summary>
        /// Rebuilds dtcCodes from the embedded dtc_{culture}.csv. The list is cleared first, so a
        /// failed read leaves it empty instead of holding the previous culture's entries.
        /// </summary>
        private static void fillDTCDefinitions(string cultureName)
        {
            if (dtcCodes == null)
                dtcCodes = new List<DTCCode>();
            else
                dtcCodes.Clear();

            Assembly _assembly = Assembly.Load("VALNEBEX.resources");
            Stream _imageStream = _assembly.GetManifestResourceStream(String.Format("VALNEBEX.resources.Data.dtc_{0}.csv",cultureName));
            StreamReader reader = null;
            string fileContent = null;
            try
            {
                reader = new StreamReader(_imageStream);
                fileContent = reader.ReadToEnd();
            }
            catch (Exception)
            {
               
            }
            finally
            {
                if (reader != null)
                    reader.Dispose();
            }
            // A missing or unreadable resource leaves fileContent null and the list empty.
            if (fileContent != null)
            {
                // Records are split on '&' and fields on '$', and record 0 (the text before the
                // first '&') is skipped. For example, "hdr&\r\nab12$N$C$T$W$S$D$x" yields one
                // entry with code "AB12" and name "N".
                string[] lines = fileContent.Split('&');
                for (int i = 1; i < lines.Length; i++)
                {
                    String line = lines[i];
                    string[] columns = line.Split('$');
                    // A record needs at least eight fields, though only the first seven are read;
                    // shorter records are dropped.
                    if (columns.Length>=8)
                    {
                        DTCCode dtcCode = new DTCCode();
                        // Line breaks are removed and the code is upper-cased, which is why
                        // lookups must use upper-case codes.
                        dtcCode.code = columns[0].Replace("\r\n", "").ToUpper();
                        dtcCode.name = columns[1];
                        dtcCode.possibleCauses= columns[2];
                        dtcCode.techNotes = columns[3];
                        dtcCode.whenCodeDetected = columns[4];
                        dtcCode.possibleSymptoms = columns[5];
                        dtcCode.Description = columns[6];
                        dtcCodes.Add(dtcCode);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds one mark's table from dtc_{sourceMark}_{culture}.csv and parses it the same way
        /// as the generic file.
        /// </summary>
        private static void fillMarkDTCDefinitions(string cultureName, string mark)
        {
            int markIndex=getMarkIndex(mark);

            // The first call creates one empty list per mark so that every index exists; later
            // calls clear only this mark's list.
            if (dtcMarkCodes == null)
            {
                dtcMarkCodes = new List<List<DTCCode>>();
                foreach (string m in marks)
                    dtcMarkCodes.Add(new List<DTCCode>());
            }
            else
            {
                dtcMarkCodes[markIndex].Clear();
            }

            // Several marks read another mark's file; each one still gets its own parsed copy in
            // its own slot.
            string sourceMark = mark;
            switch (mark) { 
                case "Peugeot":
                    sourceMark="Citroen";
                    break;
                case "Jeep":
                    sourceMark="Chrysler";
                    break;
                case "Jaguar":
                    sourceMark="Land Rover";
                    break;
                case "Vauxhall":
                    sourceMark="Opel";
                    break;
                case "Seat":
                    sourceMark="Volkswagen";
                    break;
                case "Skoda":
                    sourceMark="Volkswagen";
                    break;
                case "Audi":
                    sourceMark="Volkswagen";
                    break;
            }

            Assembly _assembly = Assembly.Load("VALNEBEX.resources");
            // A missing file leaves this mark's list empty, so GetDTCString then returns the
            // manual hint for names.
            Stream _imageStream = _assembly.GetManifestResourceStream(String.Format("VALNEBEX.resources.Data.dtc_{0}_{1}.csv", sourceMark, cultureName));
            StreamReader reader = null;
            string fileContent = null;
            try
            {
                reader = new StreamReader(_imageStream);
                fileContent = reader.ReadToEnd();
            }
            catch (Exception)
            {

            }
            finally
            {
                if (reader != null)
                    reader.Dispose();
            }
            if (fileContent != null)
            {
                string[] lines = fileContent.Split('&');
                for (int i = 1; i < lines.Length; i++)
                {
                    String line = lines[i];
                    string[] columns = line.Split('$');
                    if (columns.Length >= 8)
                    {
                        DTCCode dtcCode = new DTCCode();
                        dtcCode.code = columns[0].Replace("\r\n", "").ToUpper();
                        dtcCode.name = columns[1];
                        dtcCode.possibleCauses = columns[2];
                        dtcCode.techNotes = columns[3];
                        dtcCode.whenCodeDetected = columns[4];
                        dtcCode.possibleSymptoms = columns[5];
                        dtcCode.Description = columns[6];
                        dtcMarkCodes[markIndex].Add(dtcCode);
                    }
                }
            }
        }

        /// <summary>
        /// Performs a linear, exact, case-sensitive search and returns -1 when the mark is not
        /// listed.
        /// </summary>
        private static int getMarkIndex(string mark)
        {
            for (int i = 0; i < marks.Count; i++)
            {
                if (marks[i] == mark)
                    return i;
            }
            return -1;
        }
    }
}
