/*
 * Formats the current local time as yyyyMMdd or yyyy.MM.dd HH:mm with the invariant culture, so
 * the separators and calendar do not follow the machine's regional settings.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace CustomActions
{
    public class DateTimeClass
    {
        public string GetDateCultureIndependent
        {
            get { return DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture); }
        }

        public string GetDateTimeCultureIndependent
        {
            get
            {               
                return DateTime.Now.ToString("yyyy.MM.dd HH:mm", CultureInfo.InvariantCulture); 
            }
        }
    }
}
