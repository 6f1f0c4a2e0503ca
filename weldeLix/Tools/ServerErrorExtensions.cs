/*
 * Inspects a JSON body already in memory for an error object before the caller parses it normally.
 * It reads through the caller's readers and, in its finally block, rewinds the stream so the
 * caller rereads from the start.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using weldeLix.Services.WebRequests;

namespace weldeLix.Tools {
    public static class ServerErrorExtensions {
        /// <summary>
        /// Looks for the server's error package ({"Error":{...}}) in a successful answer. An expired token is an error of status 401.
        /// The stream is rewound afterwards.
        /// </summary>
        public static (bool serverError, bool expiredJWT, string message) CheckIfError(this MemoryStream stream, JsonTextReader reader, StreamReader streamReader) {
            try {
                stream.Seek(0, SeekOrigin.Begin);
                // An array or a scalar body cannot hold the package, so it counts as no error.
                if (!reader.Read() || reader.TokenType != JsonToken.StartObject) {
                    return (false, false, null);
                }
                var body = JObject.Load(reader);
                // The lookup ignores case, so {"error":{...}} also matches; an Error value that is
                // not an object counts as no error.
                var error = body.GetValue(nameof(ServerErrorPackage.Error), StringComparison.OrdinalIgnoreCase) as JObject;
                if (error == null) {
                    return (false, false, null);
                }
                var package = new ServerErrorPackage { Error = error.ToObject<ServerErrorPackageEmbeded>() };
                // Example: {"Error":{"status":"401"}} gives (true, true, message), and any other
                // status gives (true, false, message).
                return (true, package.Error.status == "401", package.ToString());
            }
            catch (JsonReaderException) {
                // Malformed JSON is treated as an ordinary answer, not as a server error.
                return (false, false, null);
            }
            finally {
                // Without this, the StreamReader would serve its old buffered text after the seek
                // instead of rereading from the start.
                streamReader.DiscardBufferedData();
                stream.Seek(0, SeekOrigin.Begin);
            }
        }
    }
}
