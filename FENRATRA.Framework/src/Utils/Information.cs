/*
 * Reports whether a value is numeric. Numbers are judged by their runtime type code, and strings
 * by whether any of the standard numeric TryParse methods accepts them. Every other value,
 * including null and booleans, counts as not numeric.
 */
using System;

namespace FENRATRA.Utils
{
    /// <summary>
    /// Information helpers modelled on the VB.NET Information class
    /// </summary>
    public class Information
    {
        /// <summary>
        /// Determine if a type is numerable.
        /// </summary>
        /// <param name="obj">The type to confirm.</param>
        public static bool IsNumeric(object obj)
        {
            // Values that are not IConvertible, null among them, skip the switch and return false.
            IConvertible convObj = (obj as IConvertible);
            if (convObj != null)
            {
                switch (convObj.GetTypeCode())
                {
                    // Booleans are IConvertible but are treated as not numeric.
                    case TypeCode.Boolean:
                        return false;

                    // Each TryParse uses the current culture with its default number styles, and
                    // the first success returns true. "42" passes as short. "1e5" fails the
                    // integer parses but passes float. "abc" fails all of them and reaches break.
                    case TypeCode.String:
                        {
                            string str = (string)obj;
                            short shortValue;
                            if (short.TryParse(str, out shortValue))
                            {
                                return true;
                            }
                            int intValue;
                            if (int.TryParse(str, out intValue))
                            {
                                return true;
                            }
                            long longValue;
                            if (long.TryParse(str, out longValue))
                            {
                                return true;
                            }
                            float floatValue;
                            if (float.TryParse(str, out floatValue))
                            {
                                return true;
                            }
                            double doubleValue;
                            if (double.TryParse(str, out doubleValue))
                            {
                                return true;
                            }
                            decimal decimalValue;
                            if (decimal.TryParse(str, out decimalValue))
                            {
                                return true;
                            }
                            ushort ushortValue;
                            if (ushort.TryParse(str, out ushortValue))
                            {
                                return true;
                            }
                            uint uintValue;
                            if (uint.TryParse(str, out uintValue))
                            {
                                return true;
                            }
                            ulong ulongValue;
                            if (ulong.TryParse(str, out ulongValue))
                            {
                                return true;
                            }
                            // Leaves the switch for the final return false.
                            break;
                        }
                    // Byte, SByte, Char and DateTime have no case here, so they end at false.
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                        return true;
                }
            }
            return false;
        }
    }
}
