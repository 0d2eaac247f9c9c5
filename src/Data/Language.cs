/*
 * A serializable language choice that pairs a display name with a culture name; the default is
 * Polish, pl-PL, and ToString shows the display name.
 */
using System;

namespace VALNEBEX.Data
{
    [Serializable]
    public class Language
    {
        public string langName { get; set; }
        public string cultName { get; set; }

        public Language()
        {
            langName = "Polski";
            cultName = "pl-PL";
        }

        public Language(String lang, String cult)
        {
            langName = lang;
            cultName = cult;
        }

        public override string ToString()
        {
            return langName;
        }
    }
}
