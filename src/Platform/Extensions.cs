/*
 * Shared helpers: a base class whose Ok and Error produce Response envelopes, plus extension
 * methods for interface checks, enum listing, spacing enum names at inner capitals, and title
 * casing.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Lanvivik.CSharp.Extensions.Models;

/*
 * Holds various "generic" extensions that we can re-use across the application
 */
namespace Lanvivik.CSharp.Extensions.Platform
{
    public abstract class BaseHandler
    {
        /// <summary>
        /// Each read of Done returns a new Response.
        /// </summary>
        protected static Response Done => new Response();
        public IResponse Ok(dynamic data = null, string msg = null) => new Response().Ok(data, msg);
        public IResponse Error(string msg = null) => new Response().Error(msg);
    }

    public static class Extensions
    {
        public static bool IsImplementationOf(this Type baseType, Type interfaceType)
        {
            // GetInterfaces also lists interfaces inherited from base types.
            return baseType.GetInterfaces().Any(interfaceType.Equals);
        }

        /// <summary>
        ///     Use with caution default to Values for now
        /// </summary>
        /// <param name="enumType"></param>
        /// <returns></returns>
        public static List<KeyValue> GetAll(this Type enumType)
        {
            // The unboxing cast (int) i needs an enum backed by int, and each entry pairs the
            // numeric value with the member name.
            return Enum.GetValues(enumType)
                .Cast<object>()
                .Select(i => new KeyValue
                {
                    Key = (int) i,
                    Value = i.ToString()
                })
                .ToList();
        }

        public static string GetNameFormatted(this Enum val)
        {
            // \B[A-Z] matches a capital that does not start a word, so "FirstName" becomes "First
            // Name" and "HTTPCode" becomes "H T T P Code".
            return Regex.Replace(val.ToString(), @"(\B[A-Z])", " $1");
        }

        public static List<string> GetAllFormatted(this Type enumType)
        {
            string[] names = Enum.GetNames(enumType);

            for (var i = 0; i < names.Length; i++)
            {
                // Applies the same spacing as GetNameFormatted to every name returned by
                // Enum.GetNames.
                names[i] = Regex.Replace(names[i], @"(\B[A-Z])", " $1");
            }

            return names.ToList();
        }

        /// <summary>
        ///     Title-cases the string using the current culture
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ToTitleCase(this string str)
        {
            // Lowering first matters because TextInfo.ToTitleCase leaves all-capital words as they
            // are, so "HELLO WORLD" becomes "Hello World"; null or empty input is returned
            // unchanged.
            return String.IsNullOrEmpty(str) ? str : CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str.ToLower());
        }
    }
}
