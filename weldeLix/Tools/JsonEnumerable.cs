/*
 * Exposes JSON already held in memory as a lazy sequence: each enumeration rewinds the stream and
 * deserializes array elements one at a time, so the data can be walked again without keeping
 * items. Disposing the enumerable closes the stream it owns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace weldeLix.Tools {
    /// <summary>
    /// Reads a JSON array of T from a stream item by item, each time it is enumerated
    /// </summary>
    public class JsonEnumerable<T> : IEnumerable<T>, IDisposable {
        private readonly MemoryStream _stream;

        public JsonEnumerable(MemoryStream stream) {
            _stream = stream;
        }

        public void Reset() {
            _stream.Seek(0, SeekOrigin.Begin);
        }

        public IEnumerator<T> GetEnumerator() {
            Reset();
            // leaveOpen true keeps the stream open when this reader is disposed, so a later
            // enumeration can rewind it.
            using (var reader = new JsonTextReader(new StreamReader(_stream, Encoding.UTF8, true, 1024, true))) {
                var serializer = new JsonSerializer();
                // An object or an empty stream yields no items instead of throwing.
                if (!reader.Read() || reader.TokenType != JsonToken.StartArray) yield break;
                while (reader.Read() && reader.TokenType != JsonToken.EndArray) {
                    // Deserialize consumes the whole element, so the next Read lands on the next
                    // element or on EndArray; for [1,2] this yields 1, then 2.
                    yield return serializer.Deserialize<T>(reader);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() {
            _stream.Dispose();
        }
    }
}
