using SQLite;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Binario de imagenes para DB
    /// </summary>
    public class DO_Binary : DOBase
    {
        /// <summary>
        /// Primary key of the local SQLite table; rows with the same uid collide.
        /// </summary>
        [PrimaryKey]
        public string BinaryUid { get; set; }
        public string BinaryExt { get; set; }
        public string BinaryMime { get; set; }
        public string BinaryName { get; set; }
        public string BinarySha256 { get; set; }
        public string BinaryDescription { get; set; }
        [JsonConverter(typeof(JsonBooleanConverter))]
        public bool BinaryGeolocation { get; set; }
        public string BinaryUrl { get; set; }
        /// <summary>
        /// File content as base64 text.
        /// </summary>
        public string BinaryBase64 { get; set; }
        /// <summary>
        /// Solo se almacena en local cuando estamos en plantilla esperando a que añada el documento
        /// </summary>
        [JsonIgnore]
        public string BinaryPath { get; set; }
    }
}
