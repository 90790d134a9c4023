namespace melvimex
{
    public static class TimeFormat
    {
        public enum DISPLAYDIGIT { SECOND, TENTHS_OF_SECOND, HUNDREDTHS_OF_SECOND }

        /// <summary>
        /// "m:ss", or "h:mm:ss" from one hour on or when show_hour is set, followed by the tenths or
        /// hundredths that digit asks for, truncated.
        /// </summary>
        public static string toShortTimeString(long time_ns, DISPLAYDIGIT digit, bool show_hour)
        {
            long hundredths = time_ns / 10000000;
            long seconds = hundredths / 100;
            long hours = seconds / 3600;
            long minutes = seconds / 60 % 60;

            string text = (hours > 0 || show_hour)
                ? string.Format("{0}:{1:00}:{2:00}", hours, minutes, seconds % 60)
                : string.Format("{0}:{1:00}", seconds / 60, seconds % 60);

            if (digit == DISPLAYDIGIT.TENTHS_OF_SECOND) text += string.Format(".{0}", hundredths % 100 / 10);
            else if (digit == DISPLAYDIGIT.HUNDREDTHS_OF_SECOND) text += string.Format(".{0:00}", hundredths % 100);
            return text;
        }
    }
}
