namespace weldeLix.Models.DOs {
    /// <summary>
    /// The services of a user (DO_UserAuthServicios_Mod.Services)
    /// </summary>
    public class Services {
        /// <summary>
        /// Only the Checklist part of the user's services is mapped.
        /// </summary>
        public Checklist Checklist { get; set; }
    }
}
