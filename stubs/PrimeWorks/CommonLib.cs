/*
 * Stand-in for the host application's PrimeWorks.CommonLib: the application log and the format
 * providers the driver uses, with only the members it calls.
 */
using System;
using System.Globalization;

namespace PrimeWorks.CommonLib
{
    public class ApplicationLog
    {
        public static ApplicationLog Instance { get; } = new ApplicationLog();

        public void Error(string strMessage)
        {
            Console.Error.WriteLine(strMessage);
        }

        public void Error(Exception ex)
        {
            Console.Error.WriteLine(ex);
        }
    }

    /// <summary>
    /// Fixed formats for stored and exchanged values: "." as decimal separator and day-first dates.
    /// </summary>
    public class LanguageConversion
    {
        public NumberFormatInfo NumberFormat { get; } = CultureInfo.InvariantCulture.NumberFormat;

        public DateTimeFormatInfo DateTimeFormat { get; } = new DateTimeFormatInfo { ShortDatePattern = "dd/MM/yyyy", DateSeparator = "/" };
    }
}
