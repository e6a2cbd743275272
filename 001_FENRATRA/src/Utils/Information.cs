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
            // Anything that is not IConvertible, null included, returns false. Char, DateTime,
            // Byte and SByte also fall through to false.
            IConvertible convObj = (obj as IConvertible);
            if (convObj != null)
            {
                switch (convObj.GetTypeCode())
                {
                    case TypeCode.Boolean:
                        return false;

                    // Strings are tried against each numeric type in turn, using the current
                    // culture, and the first successful parse returns true. "12.5" fails the
                    // integer types and passes float.
                    case TypeCode.String:
                        {
                            string str = (string)obj;
                            short num;
                            if (short.TryParse(str, out num))
                            {
                                return true;
                            }
                            int num2;
                            if (int.TryParse(str, out num2))
                            {
                                return true;
                            }
                            long num3;
                            if (long.TryParse(str, out num3))
                            {
                                return true;
                            }
                            float num4;
                            if (float.TryParse(str, out num4))
                            {
                                return true;
                            }
                            double num5;
                            if (double.TryParse(str, out num5))
                            {
                                return true;
                            }
                            decimal num6;
                            if (decimal.TryParse(str, out num6))
                            {
                                return true;
                            }
                            ushort num7;
                            if (ushort.TryParse(str, out num7))
                            {
                                return true;
                            }
                            uint num8;
                            if (uint.TryParse(str, out num8))
                            {
                                return true;
                            }
                            ulong num9;
                            if (ulong.TryParse(str, out num9))
                            {
                                return true;
                            }
                            // A string no type accepts returns false.
                            break;
                        }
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
