using System;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Shared sync fields for every stored record. Enabled starts as true, so a record counts as
    /// enabled unless the data says otherwise.
    /// </summary>
    public class DOBase
    {
        #region DEVICE
        /// <summary>
        /// Habilitado
        /// </summary>
        [JsonConverter(typeof(JsonBooleanConverter))]
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// Fecha de creación
        /// </summary>
        public DateTime? CreatedAt { get; set; }
        /// <summary>
        /// Fecha de último cambio
        /// </summary>
        public DateTime? ChangedAt { get; set; }
        /// <summary>
        /// Pendiente de sincronizar
        /// </summary>
        [JsonConverter(typeof(JsonBooleanConverter))]
        public bool Pending { get; set; }

        /// <summary>
        /// Get PrimaryKey
        /// </summary>
        /// <returns>Uid</returns>
        public virtual string GetUid() => null;
        #endregion
    }
}
