/*
 * Reads an HTTP response body as JSON into T using Newtonsoft. A JSON null body yields null, and
 * the response stream is disposed afterwards.
 */
using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace DALMELIO.Updater.Extensions
{
    public static class HttpWebResponseExtensions
    {
        public static T DeserializeResponseAsJson<T>(this HttpWebResponse response) where T : class
        {
            var serializer = new JsonSerializer();
            using (var stream = response.GetResponseStream())
            {
                return serializer.Deserialize(new StreamReader(stream), typeof(T)) as T;
            }
        }
    }
}
