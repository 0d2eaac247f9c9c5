/*
 * Represents one diagnostic trouble code and exposes its texts for data binding. DecodeDTC turns
 * the raw hex form into the letter-prefixed code, stores the read mode and calls Refresh. Refresh
 * derives the mode label and the Generic or Manufacturer category, then loads the name and detail
 * texts through DictHelper using the code and the car make. Every property setter raises a change
 * notification through the NotifyPropertyChanged base, so bound views update as Refresh assigns
 * values. DetailsVisibility combines the current language setting with the detail texts to decide
 * whether details are shown.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using VALNEBEX.Common;
using System.Data.SqlClient;
using System.Windows;

namespace VALNEBEX.Data
{
    public class DTCCode:  NotifyPropertyChanged
    {

       
        
        /// <summary>
        /// These are the backing fields for the notifying properties below. In this class they are
        /// written only through those setters, so every change is followed by a notification.
        /// </summary>
        private String _code;
        private String _mode;
        private String _modeDesc;
        private String _category;
        private String _name;
        private String _possibleCauses;
        private String _techNotes;
        private String _possibleSymptoms;
        private String _whenCodeDetected;
        private String _description;

       


        /// <summary>
        /// obdResult must hold at least one character, because its first hex digit is read with
        /// Substring. That digit picks the system letter and the next character: 0-3 give P0-P3,
        /// 4-7 give C0-C3, 8-B give B0-B3 and C-F give U0-U3. The remaining digits are appended
        /// unchanged. Examples: "0301" gives "P0301" and "C123" gives "U0123". A first character
        /// outside 0-9 and uppercase A-F matches no case and leaves code as it was.
        /// </summary>
        public void DecodeDTC(String obdResult,String mode,String mark)
        {


            switch (obdResult.Substring(0, 1))
            {

                case "0":
                    {
                        code = "P0" + obdResult.Substring(1);
                        break;
                    }
                case "1":
                    {
                        code = "P1" + obdResult.Substring(1);
                        break;
                    }

                case "2":
                    {
                        code = "P2" + obdResult.Substring(1);
                        break;
                    }
                case "3":
                    {
                        code = "P3" + obdResult.Substring(1);
                        break;
                    }
                case "4":
                    {
                        code = "C0" + obdResult.Substring(1);
                        break;
                    }

                case "5":
                    {
                        code = "C1" + obdResult.Substring(1);
                        break;
                    }
                case "6":
                    {
                        code = "C2" + obdResult.Substring(1);
                        break;
                    }
                case "7":
                    {
                        code = "C3" + obdResult.Substring(1);
                        break;
                    }
                case "8":
                    {
                        code = "B0" + obdResult.Substring(1);
                        break;
                    }

                case "9":
                    {
                        code = "B1" + obdResult.Substring(1);
                        break;
                    }
                case "A":
                    {
                        code = "B2" + obdResult.Substring(1);
                        break;
                    }
                case "B":
                    {
                        code = "B3" + obdResult.Substring(1);
                        break;
                    }
                case "C":
                    {
                        code = "U0" + obdResult.Substring(1);
                        break;
                    }

                case "D":
                    {
                        code = "U1" + obdResult.Substring(1);
                        break;
                    }
                case "E":
                    {
                        code = "U2" + obdResult.Substring(1);
                        break;
                    }
                case "F":
                    {
                        code = "U3" + obdResult.Substring(1);
                        break;
                    }
            }



            // mode must be assigned before Refresh runs, because Refresh reads it to choose
            // modeDesc and reads code to choose the category.
            this.mode=mode;
            Refresh(mark);

       }

        #region public virtual string code {get;set;}
        public virtual String code
        {
          get
          {
              return _code;
           }

           set
           {
               _code = value;
               OnPropertyChanged("code");
           }

         }
        #endregion 


        #region public virtual string mode {get;set;}
        public virtual String mode
        {
          get
          {
              return _mode;
           }

           set
           {
               _mode = value;
               OnPropertyChanged("mode");
           }

         }
        #endregion 


        #region public virtual string modeDesc {get;set;}
        /// <summary>
        /// The stored value is a key such as "Stored". The getter returns what DictHelper.GetString
        /// gives for that key, not the key itself.
        /// </summary>
        public virtual String modeDesc
        {
            get
            {
                return DictHelper.GetString(_modeDesc);
                }

            set
            {
                _modeDesc = value;
                OnPropertyChanged("modeDesc");
            }

        }
        #endregion 


        #region public virtual string category {get;set;}
        public virtual String category
        {
          get
          {
              return _category;
           }

           set
           {
               _category = value;
               OnPropertyChanged("category");
           }

         }
        #endregion 
        #region public string name {get;set;}
        public String name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
                OnPropertyChanged("name");
            }

        }
        #endregion 
        #region public virtual string possibleCauses {get;set;}
        public virtual String possibleCauses
        {
          get
          {
              return _possibleCauses;
           }

           set
           {
               _possibleCauses = value;
               OnPropertyChanged("possibleCauses");
           }

         }
        #endregion 


        #region public virtual string techNotes {get;set;}
        public virtual String techNotes
        {
          get
          {
              return _techNotes;
           }

           set
           {
               _techNotes = value;
               OnPropertyChanged("techNotes");
           }

         }
        #endregion 


        #region public virtual string possibleSymptoms {get;set;}
        public virtual String possibleSymptoms
        {
          get
          {
              return _possibleSymptoms;
           }

           set
           {
               _possibleSymptoms = value;
               OnPropertyChanged("possibleSymptoms");
           }

         }
        #endregion 


        #region public virtual string whenCodeDetected {get;set;}
        public virtual String whenCodeDetected
        {
          get
          {
              return _whenCodeDetected;
           }

           set
           {
               _whenCodeDetected = value;
               OnPropertyChanged("whenCodeDetected");
           }

        }
        #endregion
        #region public String Description {get;set;}   
        public String Description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        #endregion 
 #region public System.Windows.Visibility DetailsVisibility {get;set;}
        /// <summary>
        /// In the en-US culture this is always Hidden, whatever the content. Otherwise it is
        /// Visible as soon as any of the five detail texts is non-empty. name does not count toward
        /// this.
        /// </summary>
        public System.Windows.Visibility DetailsVisibility
        {
            get
            {
                if (Settings.currentSettings.language.cultName == "en-US")
                {
                    return System.Windows.Visibility.Hidden;
                }

                if (String.IsNullOrEmpty(possibleCauses) &&
                    String.IsNullOrEmpty(techNotes) &&
                    String.IsNullOrEmpty(whenCodeDetected) &&
                    String.IsNullOrEmpty(possibleSymptoms) &&
                    String.IsNullOrEmpty(Description))
                {
                    return System.Windows.Visibility.Hidden;
                }
                else
                {
                    return System.Windows.Visibility.Visible;
                }
            }

            // The setter stores nothing. It only raises a notification so bindings read the
            // computed getter again.
            set
            {

                OnPropertyChanged("DetailsVisibility");
            }
        }

        #endregion 




        /// <summary>
        /// Requires code to be set already, since StartsWith is called on it. A mode other than
        /// "03", "07" or "0A" leaves modeDesc unchanged.
        /// </summary>
        public void Refresh(String mark)
        {
            if (mode == "03")
            {
                modeDesc = "Stored";
            }
            else if (mode == "07")
            {
                modeDesc = "Pending";
            }
            else if (mode == "0A")
            {
                modeDesc = "Permanent";
            }



            // Only these seven prefixes count as Manufacturer, and every other prefix falls to
            // Generic. Examples: "P1234" is Manufacturer, while "P0301" and "U3000" are Generic.
            if (code.StartsWith("P1") || code.StartsWith("B1") || code.StartsWith("B2") || code.StartsWith("C1") || code.StartsWith("C2") || code.StartsWith("U1") || code.StartsWith("U2"))
            {
                category = "Manufacturer";
            }
            else
            {
                category = "Generic";
            }
            // The texts are fetched by field name after category is set. Each call therefore
            // receives this object with code, mode and category already filled, together with the
            // make in mark.
            name = DictHelper.GetDTCString(this, "name", mark);
            possibleCauses = DictHelper.GetDTCString(this, "possibleCauses", mark);
            techNotes = DictHelper.GetDTCString(this, "techNotes", mark);
            whenCodeDetected = DictHelper.GetDTCString(this, "whenCodeDetected", mark);
            possibleSymptoms = DictHelper.GetDTCString(this, "possibleSymptoms", mark);
            Description = DictHelper.GetDTCString(this, "Description", mark);
        }
    }
}
