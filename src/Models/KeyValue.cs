/*
 * Pairs each enum member's integer value with its name, and turns an enum type or a list of such
 * pairs into key lists, name lists or display names with spaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Lanvivik.CSharp.Extensions.Models
{
    public class KeyValue
    {
        public int Key { get; set; }
        public string Value { get; set; }

        public static List<int> Keys(List<KeyValue> arr)
        {
            return arr.Select(x => x.Key).ToList();
        }

        public static List<string> Values(List<KeyValue> arr)
        {
            return arr.Select(x => x.Value).ToList();
        }

        public static List<int> Keys(Type enumType)
        {
            return Keys(GetAll(enumType));
        }

        public static List<string> Values(Type enumType)
        {
            return Values(GetAll(enumType));
        }

        public static List<KeyValue> GetAll(Type enumType)
        {
            // Each boxed member is unboxed straight to int, so the enum's underlying type must be
            // int; members sharing a value each yield their own pair.
            return Enum.GetValues(enumType).Cast<object>().Select(i => new KeyValue {Key = (int) i, Value = i.ToString()}).ToList();
        }

        public static List<string> GetAllFormatted(Type enumType)
        {
            var result = Enum.GetNames(enumType);
            for (var i = 0; i < result.Length; i++)
            {
                // Inserts a space before every capital not at a word start, so "OrderPlaced"
                // becomes "Order Placed" and "HTTPCode" becomes "H T T P Code".
                result[i] = Regex.Replace(result[i], @"(\B[A-Z])", " $1");
            }
            return result.ToList();
        }


        public override string ToString()
        {
            return Value;
        }
    }
}
