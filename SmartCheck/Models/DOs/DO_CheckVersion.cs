namespace SmartCheck.Models.DOs
{
    /// <summary>
    /// Modelo de respuesta de la versión que hay disponible
    /// </summary>
    public class DO_CheckVersion
    {
        /// <summary>
        /// This type is not a DOBase, has no primary key, and keeps its dates as raw strings.
        /// </summary>
        public string VersionUid { get; set; }
        public string VersionNumber { get; set; }
        public string VersionStatus { get; set; }
        public string CreatedAt { get; set; }
        public string ChangedAt { get; set; }
        public string VersionEnvironment { get; set; }
        public string VersionMessageData { get; set; }
        public string CurrentVersionNumber { get; set; }
    }
}
