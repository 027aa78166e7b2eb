/*
 * Small static helpers: clamping, Russian last-visit text, an MD5 hex digest and choosing a word
 * form by number.
 */
using System;
using Xamarin.Forms;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;
using System.Linq;
using TorteZa.Models;
namespace TorteZa.Helpers
{
    public static class Util
    {
        /// <summary>
        /// Checks min first: 5.Clamp(1, 3) gives 3, and 0.Clamp(1, 3) gives 1.
        /// </summary>
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }

        /// <summary>
        /// Under 10 minutes it returns the online text alone. Otherwise the phrase is prefixed with
        /// the verb, with "а" appended when isCorrMan is false. A visit 5.7 hours ago shows 5,
        /// because TotalHours is truncated. A future lastVisit counts as online.
        /// </summary>
        public static string GetWasOnSiteTextByDateTime(bool isCorrMan, DateTime lastVisit)
        {
            string strLastVisit = "";
            var timeAgo = DateTime.Now.Subtract(lastVisit);

            if (timeAgo < TimeSpan.FromMinutes(10))//меньше 10 минут
                return "Онлайн";
            else if (timeAgo < TimeSpan.FromHours(1))//меньше часа
                strLastVisit = "меньше часа назад";
            else if (timeAgo < TimeSpan.FromDays(1))//меньше 24 часов
                strLastVisit = (int)timeAgo.TotalHours + " ч. назад";
            else if (timeAgo < TimeSpan.FromDays(2))//меньше 48 часов
                strLastVisit = " вчера";
            else
            {
                // Two days or more shows day and month in the ru-RU month-day pattern, without a
                // year.
                var culture = new System.Globalization.CultureInfo("ru-RU");
                strLastVisit = lastVisit.ToString("M", culture);
            }

            return "Был" + (isCorrMan ? "" : "а") + " " + strLastVisit;
        }

        /// <summary>
        /// Returns the MD5 hash of the UTF-8 bytes as 32 lowercase hex characters.
        /// </summary>
        public static string SCrc(string sCrcBase)
        { 
           MD5 x = MD5.Create();
           byte[] bs = System.Text.Encoding.UTF8.GetBytes(sCrcBase);
           bs = x.ComputeHash(bs);
           StringBuilder s = new StringBuilder();
           foreach (byte b in bs)
           {
               s.Append(b.ToString("x2"));
           }
           return s.ToString();
        }

        public static string sklonChislo(int chislo, string for1, string for2, string for5)
        {
            // Decides by the last two digits. 11 to 14 give for5; otherwise a last digit of 1
            // gives for1, and 2 to 4 give for2. So 21 gives for1, 112 gives for5 and 3 gives for2.
            string ch = (chislo % 100).ToString();

            if (ch.Equals("11") || ch.Equals("12") || ch.Equals("13") || ch.Equals("14"))
            { 
                return for5;
            }

            if (ch.EndsWith("1"))
                return for1;

            if (ch.EndsWith("2") || ch.EndsWith("3") || ch.EndsWith("4"))
                return for2;

            return for5;
        }
    }
}
