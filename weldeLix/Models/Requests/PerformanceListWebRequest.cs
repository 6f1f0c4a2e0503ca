/*
 * Turns the answer into a JsonEnumerable of T by handing it the response stream, in place of
 * deserializing a whole T with the base class's JsonSerializer.
 */
using System.Net.Http;
using System.Threading.Tasks;
using weldeLix.Tools;
using System.IO;

namespace weldeLix.Models.Requests {
    public class PerformanceListWebRequest<T> : WebRequest<JsonEnumerable<T>> {
        /// <summary>
        /// Parses list
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <returns></returns>
        public override ValueTask<JsonEnumerable<T>> ParseData(MemoryStream memoryStream) {
            return new ValueTask<JsonEnumerable<T>>(new JsonEnumerable<T>(memoryStream));
        }

    }
}
