/*
 * Converts between byte counts and readable capacity strings using powers of 1024, and adds small
 * helpers for protocol labels, integer parsing and an append-only log file. ConvertCapacityString
 * and FormatToByte turn text such as "1.5 GB" into bytes. ConvertToCapacityString picks a unit and
 * truncates the value through ConvertToRoundDownString. The multipliers exist twice: the static
 * fields K to YB serve the capacity conversions, and the constants KILO_BYTE to EXA_BYTE serve
 * FormatToByte, with equal values for the units both cover.
 */
using System;
using System.IO;
using System.Globalization;
using System.Text;
using ZENRATEC.VSClient.Strings;
using System.Text.RegularExpressions;

namespace ZENRATEC.VSClient.Util.Unit
{
    public class UnitUtil
    {
        
        /// <summary>
        /// Each field is 1024 times the one before, so GB is 1,073,741,824; the fields are computed
        /// once, in declaration order, so each can use the one above it.
        /// </summary>
        public static decimal K = 1024;

        public static decimal KB = K;

        public static decimal MB = KB * K;

        public static decimal GB = MB * K;

        public static decimal TB = GB * K;

        public static decimal PB = TB * K;

        public static decimal EB = PB * K;

        public static decimal ZB = EB * K;

        public static decimal YB = ZB * K;

        /// <summary>
        /// These constants repeat 1024 to the powers one through six as literals.
        /// </summary>
        public const decimal  KILO_BYTE = 1024;

        public const decimal MEGA_BYTE = 1048576;

        public const decimal GIGA_BYTE = 1073741824;

        public const decimal TERA_BYTE = 1099511627776;

        public const decimal PETA_BYTE = 1125899906842624;

        public const decimal EXA_BYTE = 1152921504606846976;

        /// <summary>
        /// Accepts "number unit" with a space, or a number followed directly by a two-letter unit,
        /// and returns the size in bytes: "1.5 GB" gives 1.5 × 1,073,741,824 = 1,610,612,736. The
        /// number is parsed with "." as decimal and "," as group separator. An unknown unit returns
        /// 0, as does any parse error, which is also printed. Without a space the last two
        /// characters are the unit, so "Bytes" is recognized only after a space.
        /// </summary>
        public static decimal ConvertCapacityString(string capacityString)
        {
            try
            {
                NumberFormatInfo provider = new NumberFormatInfo();
                provider.NumberDecimalSeparator = ".";
                provider.NumberGroupSeparator = ",";
                string str;
                decimal capacity;
                if (capacityString.Contains(" "))
                {
                    string[] tmp = capacityString.Split(' ');
                    str = tmp[1].Trim();
                    capacity = Convert.ToDecimal(tmp[0], provider);
                }
                else
                {
                    str = capacityString.Substring(capacityString.Length - 2);
                    capacity = Convert.ToDecimal(capacityString.Substring(0, capacityString.Length - 2), provider);
                }
                switch (str)
                {
                    case "Bytes": return capacity;
                    case "KB": return capacity * KB;
                    case "MB": return capacity * MB;
                    case "GB": return capacity * GB;
                    case "TB": return capacity * TB;
                    case "PB": return capacity * PB;
                    case "EB": return capacity * EB;
                    case "ZB": return (capacity * ZB);
                    case "YB": return capacity * YB;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ConvertCapacityString e: " + e.ToString());
            }            
            return new System.Decimal(0);
        }

        /// <summary>
        /// Zero is returned as "0.00 GB". Values from 1 GB up to below 1024 GB are shown in GB,
        /// smaller ones in Bytes, KB or MB, larger ones in TB up to YB, each cut to three decimals.
        /// For example, 1,610,612,736 bytes gives 1.5 and prints "1.500 GB".
        /// </summary>
        public static string ConvertToCapacityString(decimal capacity)
        {
            if (capacity == 0)
                return "0.00 GB";
            decimal result = 0;
            result = capacity / GB;
            if (result < K)
            {
                if (result >= 1)
                {
                    return (ConvertToRoundDownString(capacity / GB, 3) + " GB");
                }
                else
                {
                    if (capacity < KB)
                        return capacity + " Bytes";
                    result = capacity / KB;
                    if (result < K)
                        return ConvertToRoundDownString(result, 3) + " KB";
                    result = result / KB;
                    if (result < K)
                        return ConvertToRoundDownString(result, 3) + " MB";
                }
            }
            else
            {
                // Here result is already in GB, so each further division by 1024 moves one unit
                // up; anything still at 1024 ZB or more is shown in YB.
                result = result / KB;
                if (result < K)
                    return ConvertToRoundDownString(result, 3) + " TB";
                result = result / KB;
                if (result < K)
                    return ConvertToRoundDownString(result, 3) + " PB";
                result = result / KB;
                if (result < K)
                    return ConvertToRoundDownString(result, 3) + " EB";
                result = result / KB;
                if (result < K)
                    return ConvertToRoundDownString(result, 3) + " ZB";
                result = result / KB;
                return ConvertToRoundDownString(result, 3) + " YB"; 
            }
            return "";
        }

        /// <summary>
        /// Cuts the decimal text to the given number of places without rounding, padding with zeros
        /// when it has fewer. With 3 places, 1.5 gives "1.500" and 2.34567 gives "2.345"; with 0
        /// places, 2.9 gives "2". Text with no "." is returned unchanged, and zero returns "0".
        /// </summary>
        public static string ConvertToRoundDownString(decimal capacity, int digits)
        {
            if (capacity == 0)
            {
                return "0";
            }
            string decimalPart = "";
            if (capacity.ToString().IndexOf(".") != -1)
            {
                if (digits == 0)
                {
                    decimalPart = capacity.ToString().Substring(0, capacity.ToString().IndexOf("."));
                }
                else
                {
                    int decimalPartLen = digits + capacity.ToString().IndexOf(".") + 1;
                    if (capacity.ToString().Length < decimalPartLen)
                    {
                        decimalPart = capacity.ToString().PadRight(decimalPartLen, '0');                        
                    }
                    else
                    {
                        decimalPart = capacity.ToString().Substring(0, digits + capacity.ToString().IndexOf(".") + 1);
                    }
                }
            }
            else
            {
                return capacity.ToString();
            }

            return decimalPart;
        }

        /// <summary>
        /// Lists the enabled protocols; when neither is enabled the label comes from the string
        /// table.
        /// </summary>
        public static string ConvertToProtocolEnabledString(bool iscsiEnabled, bool nfsEnabled)
        {
            if (iscsiEnabled && nfsEnabled)
                return "iSCSI, NFS";
            else if (iscsiEnabled && !nfsEnabled)
                return "iSCSI";
            else if (!iscsiEnabled && nfsEnabled)
                return "NFS";
            else
                return StringTable.GetString("MAIN_APP_PROTOCOL_none_enabled");
        }

        /// <summary>
        /// Takes the number and optional unit from text such as "Size: 2 GB", skipping leading
        /// non-digits, and returns the byte count as invariant-culture text, here "2147483648".
        /// Without a unit the number is returned as written, and text that does not match returns
        /// null.
        /// </summary>
        public static string FormatToByte(String text)
        {

            string fixedText;

            Match match = Regex.Match(text, @"^\D*(\d+|\d+\.\d+)\s?([KMGTPE]B)?$");
            if (match.Success)
            {
                switch (match.Groups[2].Value)
                {
                    case @"KB":
                        fixedText = (decimal.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) * KILO_BYTE).ToString(CultureInfo.InvariantCulture);
                        break;
                    case "MB":
                        fixedText = (decimal.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) * MEGA_BYTE).ToString(CultureInfo.InvariantCulture);
                        break;
                    case "GB":
                        fixedText = (decimal.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) * GIGA_BYTE).ToString(CultureInfo.InvariantCulture);
                        break;
                    case "TB":
                        fixedText = (decimal.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) * TERA_BYTE).ToString(CultureInfo.InvariantCulture);
                        break;
                    case "PB":
                        fixedText = (decimal.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) * PETA_BYTE).ToString(CultureInfo.InvariantCulture);
                        break;
                    case "EB":
                        fixedText = (decimal.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) * EXA_BYTE).ToString(CultureInfo.InvariantCulture);
                        break;
                    default:
                        fixedText = match.Groups[1].Value;
                        break;
                }
            }
            else
            {
                return null;
            }

            return fixedText;

        }


        /// <summary>
        /// Null, empty or unparseable input all give default_val, so "" and "abc" both return it.
        /// </summary>
        public static int ConvertStringToInt(string val, int default_val)
        {
            if (val == null || val.Length == 0)
                return default_val;
            else
            {
                try
                {
                    return Int32.Parse(val);
                }
                catch (Exception)
                {
                    return default_val;
                }
            }
        }

        /// <summary>
        /// Appends a timestamp line, the message and a blank line to a fixed file path; a null
        /// message writes nothing, and the using block closes the file after each call.
        /// </summary>
        public static void write_log(string msg)
        {
            if (msg == null)
                return;

            using (StreamWriter sw = new StreamWriter(@"C:\tmp\write_log.txt", true))
            {
                sw.WriteLine(DateTime.Now.ToString());
                sw.WriteLine(msg);
                sw.WriteLine("");
            }
        }
    }
}
