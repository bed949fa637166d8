/*
 * Compares and range-checks values after turning them into the data type named at construction.
 * Comapre puts a null after any value, compares Float, Real and Double numerically, and for other
 * types converts both operands with ConvertTo and applies a culture-aware Comparer. The static
 * helpers convert bounds with Convert.ChangeType and test an inclusive range.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using DPI;
using DPI.Util;


namespace SOLRELIO.Core
{
    public class ValueComparer
    {
        private string _DataType = string.Empty;

        public ValueComparer(string dataType)
        {
            _DataType = dataType;
        }

        /// <summary>
        /// Gives null when a Float or UInt16 value fails to parse or a Bool value fails to convert;
        /// other failed conversions throw from Convert.
        /// </summary>
        private object ConvertTo(object value)
        {
            object returnValue = null;
            switch (_DataType)
            {
                case "Double":
                    // Rounded to 5 decimals: 1.234567 becomes 1.23457.
                    returnValue = Math.Round(Convert.ToDouble(value), 5);
                    break;

                case "Float":
                    float tempValue;
                    // "3.5" gives 3.5, while text that is not a float leaves the result null.
                    bool isConverted = float.TryParse(value.ToString(), out tempValue);
                    if (isConverted==true)
                    returnValue = Math.Round(Convert.ToSingle(value), 5);
                    break;

                case "Byte":
                    returnValue = Convert.ToByte(value);
                    break;

                case "UInt16":
                    ushort tempValue1;
                    // ushort.TryParse rejects "12.7" and "-1", giving null, while "12" gives 12.
                    bool isConverted1 = ushort.TryParse(value.ToString(), out tempValue1);
                    if (isConverted1 == true)
                    returnValue = Convert.ToUInt16(Math.Truncate(Convert.ToDouble(value)));
                    break;

                case "Int":
                    returnValue = Convert.ToInt32(value);
                    break;

                case "Bool":
                    try
                    {
                        // "1" gives true and "0" gives false; other text such as "True" goes
                        // through Convert.ToBoolean, and any failure is logged with a null result.
                        if (!(value.ToString() == "1" || value.ToString() == "0"))
                            returnValue = Convert.ToBoolean(value);
                        else
                            returnValue = (value.ToString() == "1" ? 1 : 0) == 1 ? true : false;
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Exception Captured", ex);
                    }
                     break;

                case "String":
                // Unknown type names are compared as strings.
                default:
                    returnValue = Convert.ToString(value);
                    break;

            }
            return returnValue;
        }

        public int Comapre(object op1, object op2)
        {
            // A null counts as larger than any value: Comapre(null, 5) returns 1 and Comapre(5,
            // null) returns -1.
            if (op2 == null && op1 == null)
                return 0;
            else if (op2 != null && op1 == null)
                return 1;
            else if (op1 != null && op2 == null)
                return -1;

            // Float and double types are ordered as the general comparison below orders them.
            if (_DataType == "Float" || _DataType == "Real")
            {
                float value1 = Convert.ToSingle(op1); 
                float value2 = Convert.ToSingle(op2);
                // A difference smaller than float.Epsilon can only be zero, so 0 is returned only
                // for equal values.
                if (Math.Abs(value1 - value2) < float.Epsilon)
                    return 0;
                return value1 > value2 ? 1 : -1;
            }
            else if (_DataType == "Double")
            {
                double value1 = Convert.ToDouble(op1);
                double value2 = Convert.ToDouble(op2);
                if (Math.Abs(value1 - value2) < double.Epsilon)
                    return 0;
                return value1 > value2 ? 1 : -1;
            }

            // Strings are ordered by the current culture, and a null left by ConvertTo orders
            // before any value.
            Comparer comparer = new Comparer(System.Globalization.CultureInfo.CurrentCulture);

            return comparer.Compare(ConvertTo(op1), ConvertTo(op2));
        }

        /// <summary>
        /// Compare the given values with in the range.
        /// </summary>
        public static bool IsValueWithInRange<T>(T value, object lowerRange, object upperRange) where T : IConvertible, IComparable
        {
            // Both bounds are inclusive: with bounds 1 and 10, the value 10 is in range and 11 is
            // not; a null value throws.
            if (value != null)
            {
                T lowerValue = ConvertTo<T>(lowerRange);
                T upperValue = ConvertTo<T>(upperRange);

                if (value.CompareTo(lowerValue) < 0 || value.CompareTo(upperValue) > 0)
                    return false;

                return true;

            }
            else
               throw new Exception();

        }

        /// <summary>
        /// A null source converts as 0, so a missing lower bound on an int range becomes 0.
        /// </summary>
        public static T ConvertTo<T>(object sourceValue) where T : IConvertible
        {
            if(sourceValue!=null)
                return (T)Convert.ChangeType(sourceValue, typeof(T));
            else
                return (T)Convert.ChangeType(0, typeof(T));
        }
    }
}
