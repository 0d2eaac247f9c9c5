/*
 * Describes one OBD live-data parameter and turns adapter replies into display text. GetValue
 * parses the hex bytes of the first reply line. For most parameters it substitutes those bytes for
 * the letters A, B and C in Pattern; for mode 01 PID 6F it picks a byte according to flag bits
 * instead. The resulting arithmetic text is evaluated by a shared DataTable.Compute and formatted
 * with ValueFormat. calcCP01 and calcCP02 instead put caller-supplied values into numbered
 * placeholders in Pattern.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using VALNEBEX.Common;
using System.Windows;

namespace VALNEBEX.Data
{
    public class OBDParameter : NotifyPropertyChanged
    {
        /// <summary>
        /// One DataTable is shared by every instance. It is used only for its Compute expression
        /// evaluator, with no rows or columns.
        /// </summary>
        private static DataTable expression = new DataTable();

        private String _description;
        private String _unit;
        private String _value;
        private bool _readable;

        /// <summary>
        /// Value shows "-" until a reply is decoded, and IsReadable starts true.
        /// </summary>
        public OBDParameter()
        {
            Value = "-";
            IsSupported = false;
            CyclesFromScan = 0;
            IsOnGauge = false;
            IsReadable = true;
        }

        #region public string Mode {get;set;}
        public string Mode { get; set; }
        #endregion
        #region public string PID {get;set;}
        public string PID { get; set; }
        #endregion
        #region public int ByteCount {get;set;}
        public int ByteCount { get; set; }
        #endregion
        #region public int MinValue {get;set;}
        public int MinValue { get; set; }
        #endregion
        #region public int MaxValue {get;set;}
        public int MaxValue { get; set; }

        #endregion
        #region public string Pattern {get;set;}
        public string Pattern { get; set; }

        #endregion
        #region public bool IsSupported {get;set;}
        public bool IsSupported { get; set; }
        #endregion
        #region public bool IsOnGauge {get;set;}
        public bool IsOnGauge { get; set; }
        #endregion
        #region public string ViewMode {get;set;}
        public string ViewMode { get; set; }
        #endregion
        #region public int ScanCycle {get;set;}
        public int ScanCycle { get; set; }
        #endregion

        #region public int CyclesFromScan {get;set;}
        public int CyclesFromScan { get; set; }
        #endregion

        #region public string ValueFormat {get;set;}
        public string ValueFormat { get; set; }
        #endregion

        #region public string ShortName{get;set;}
        public string ShortName { get; set; }
        #endregion

        #region public string Description {get;set;}   
        /// <summary>
        /// The first non-null value assigned is kept, and later assignments are ignored, though
        /// each one still raises a notification. The getter returns DictHelper.GetString of the
        /// stored key.
        /// </summary>
        public string Description
        {
            get
            {
                return DictHelper.GetString(_description);
            }

            set
            {
                if (_description == null)
                {
                    _description = value;
                }
                OnPropertyChanged("Description");
            }
        }

        #endregion

        #region public string Unit {get;set;}   
        /// <summary>
        /// Same write-once behaviour and DictHelper lookup as Description.
        /// </summary>
        public string Unit
        {
            get
            {
                return DictHelper.GetString(_unit);
            }

            set
            {
                if (_unit == null)
                {
                    _unit = value;
                }
                OnPropertyChanged("Unit");
            }
        }
        #endregion

        #region public string Value {get;set;}   
        /// <summary>
        /// A notification is raised only when the text differs, so repeated identical readings do
        /// not refresh bindings.
        /// </summary>
        public string Value
        {
            get
            {
                return _value;
            }

            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }
        #endregion

        #region public bool IsReadable {get;set;}   
        public bool IsReadable
        {
            get
            {
                return _readable;
            }

            set
            {
                if (_readable != value)
                {
                    _readable = value;
                    OnPropertyChanged("IsReadable");
                }
            }
        }
        #endregion

        #region public bool IsNotReadable {get;set;}   
        /// <summary>
        /// Always derived from IsReadable, so the two never disagree. Setting it assigns the
        /// inverse to IsReadable, which raises IsReadable's notification first, and then this
        /// property's own.
        /// </summary>
        public bool IsNotReadable
        {
            get
            {
                return !IsReadable;
            }

            set
            {
                if (IsReadable != !value)
                {
                    IsReadable = !value;
                    OnPropertyChanged("IsNotReadable");
                }
            }
        }
        #endregion

        /// <summary>
        /// Only obdResult[0] is used. A null or empty list, a first line containing "NO DATA", or a
        /// first line not starting with "41" all set Value to an empty string and return it.
        /// </summary>
        public string GetValue(List<string> obdResult)
        {
            if (obdResult == null || obdResult.Count == 0)
            {
                Value = "";
                return Value;
            }
            if (obdResult[0].Contains("NO DATA"))
            {
                Value = "";
                return Value;
            }

            // A positive reply to a mode 01 request starts with 41, which is 0x01 plus 0x40.
            if (!obdResult[0].StartsWith("41"))
            {
                Value = "";
                return Value;
            }


            String obdOut = obdResult[0];

            String[] items = obdOut.Split(' ');

            byte[] result = new byte[ByteCount];

            // Tokens 0 and 1 echo the mode and PID, so data bytes start at token 2. Example: "41
            // 0C 1A F8" gives result[0]=26 and result[1]=248.
            for (int i = 2; i < items.Length; i++)
            {
                if (!String.IsNullOrEmpty(items[i]))
                {
                    result[i - 2] = Convert.ToByte(items[i], 16);
                }

            }

            if (Mode + PID == "016F")
            {
                Value = decode6F(result);
            }
            else
            {
                Value = decodeStnd(result);
            }

            return Value;
        }

        /// <summary>
        /// Every occurrence of A, B or C in Pattern is replaced, so those letters may appear only
        /// as byte placeholders. Example: "(A*256+B)/4" with bytes 26 and 248 becomes
        /// "(26*256+248)/4", which Compute evaluates to 1726 before ValueFormat is applied.
        /// </summary>
        private String decodeStnd(byte[] result)
        {
            String valStr = Pattern;

            valStr = valStr.Replace("A", result[0x00].ToString());

            if (ByteCount >= 2)
            {
                valStr = valStr.Replace("B", result[0x01].ToString());
            }

            if (ByteCount >= 3)
            {
                valStr = valStr.Replace("C", result[0x02].ToString());
            }

            return String.Format(ValueFormat, expression.Compute(valStr, ""));
        }
        /// <summary>
        /// Byte A is a flag byte. An odd A (bit 0 set) makes byte B valid, and A % 4 of 2 or 3 (bit
        /// 1 set) makes byte C valid. Example: A=3 validates both, while A=2 validates only C. If
        /// Pattern is neither "B" nor "C", or the matching bit is clear, the result is an empty
        /// string.
        /// </summary>
        private String decode6F(byte[] result)
        {
            String valStr = Pattern;
            if (Pattern == "B")
            {
                if (result[0x00] % 2 == 1)
                {
                    valStr = valStr.Replace("B", result[0x01].ToString());

                    return String.Format(ValueFormat, expression.Compute(valStr, ""));
                }
            }
            else if (Pattern == "C")
            {
                if (result[0x00] % 4 >= 2)
                {
                    valStr = valStr.Replace("C", result[0x02].ToString());

                    return String.Format(ValueFormat, expression.Compute(valStr, ""));
                }
            }

            return "";
        }

        /// <summary>
        /// param[2] selects the constant put into {2}: "2" gives 2867, "4" gives 3377, "5" gives
        /// 3141, and any other value keeps 3355.
        /// </summary>
        public String calcCP01(String[] param)
        {
            String v = "3355";

            switch (param[2])
            {
                case "2":
                    {
                        v = "2867";
                        break;
                    }
                case "4":
                    {
                        v = "3377";
                        break;
                    }
                case "5":
                    {
                        v = "3141";
                        break;
                    }
            }

            String str1 = Pattern;

            // param[1] is the speed in km/h, as the formula takes it. Example: "15" is below 20,
            // so {1} becomes 10000.
            double iVal = Convert.ToDouble(param[1]);

            if (iVal < 20)
            {

                // Commas become dots in the inserted values, because DataTable expressions use a
                // dot as the decimal separator.
                str1 = str1.Replace("{0}", param[0].Replace(",", "."));
                str1 = str1.Replace("{1}", "10000");
                str1 = str1.Replace("{2}", v);

            }
            else
            {

                str1 = str1.Replace("{0}", param[0].Replace(",", "."));
                str1 = str1.Replace("{1}", param[1].Replace(",", "."));
                str1 = str1.Replace("{2}", v);
            }

            // If evaluation or formatting throws, Value keeps its previous text and that text is
            // returned.
            try
            {
                Value = String.Format(ValueFormat, expression.Compute(str1, ""));
            }
            catch (Exception)
            {

            }

            return Value;
        }
        /// <summary>
        /// Works like calcCP01, but fills only {0} and {1} and has no speed threshold.
        /// </summary>
        public String calcCP02(String[] param)
        {
            String str1 = Pattern;
            str1 = str1.Replace("{0}", param[0].Replace(",", "."));
            str1 = str1.Replace("{1}", param[1].Replace(",", "."));

            try
            {
                Value = String.Format(ValueFormat, expression.Compute(str1, ""));
            }
            catch (Exception)
            {

            }
            return Value;
        }
    }
}
