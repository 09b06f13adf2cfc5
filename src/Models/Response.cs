/*
 * A uniform success-or-error envelope for REST payloads holds a flag, a message and loosely typed
 * data. Ok and Error build a fresh Response rather than changing the instance they are called on.
 * The static Get overloads rebuild a Response from JSON, and Get<T> also turns the data into a T
 * where it can.
 */
using Newtonsoft.Json;

namespace Lanvivik.CSharp.Extensions.Models
{
    /// <summary>
    ///     Minimal flexible standardised response wrapper to be used over REST api
    /// </summary>
    public class Response : IResponse
    {
        public bool IsError { get; set; }
        public string Msg { get; set; }
        public dynamic Data { get; set; }

        public IResponse Ok(dynamic data = null, string msg = null)
        {
            return new Response
            {
                IsError = false,
                Msg = msg,
                Data = data
            };
        }

        /// <summary>
        /// Data stays null on an error response.
        /// </summary>
        public IResponse Error(string msg = null)
        {
            return new Response
            {
                IsError = true,
                Msg = msg
            };
        }

        public static IResponse Get(string json)
        {
            return JsonConvert.DeserializeObject<Response>(json);
        }

        /// <summary>
        ///     Gets response and respects typed data where possible (poss inefficient deserialization)
        /// </summary>
        /// <param name="json"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static IResponse Get<T>(string json)
        {
            // Null or empty input yields null rather than an empty response.
            if (string.IsNullOrEmpty(json)) return default(Response);

            Response r = JsonConvert.DeserializeObject<Response>(json);

            // Newtonsoft stores the dynamic Data as a JToken, so primitive, string and enum
            // targets keep that token unconverted.
            if (typeof(T).IsPrimitive || typeof(T) == typeof(string) || typeof(T).IsEnum || r.Data == null)
                return r;

            // Re-serialises the token and reads it back as T; for example, Data {"Id":1} with a
            // class T becomes an instance of that class with Id 1.
            r.Data = JsonConvert.DeserializeObject<T>(r.Data.ToString());
            return r;
        }
    }

    public interface IResponse
    {
        bool IsError { get; set; }
        string Msg { get; set; }
        dynamic Data { get; set; }

        IResponse Ok(dynamic data = null, string msg = null);
        IResponse Error(string msg = null);
    }
}
