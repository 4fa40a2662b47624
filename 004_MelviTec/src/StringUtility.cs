using System;

namespace MelviTec
{
	public class StringUtility {
        public static string GetLongTimeString(TimeSpan timeSpan)
        {
            string strTime = "";
            // A span of exactly one day prints as one day. Seconds are
            // dropped, so spans under a minute give "".
            if (timeSpan.TotalDays >= 1)
            {
                strTime += string.Format("{0} day", (int) timeSpan.TotalDays);
            }

            if (timeSpan.Hours > 0)
            {
                strTime += string.Format(" {0} hour(s)", timeSpan.Hours);
            }

            if (timeSpan.Minutes > 0)
            {
                strTime += string.Format(" {0} minute(s)", timeSpan.Minutes);
            }
            return (strTime.Trim().ToString());
        }
	}
}
