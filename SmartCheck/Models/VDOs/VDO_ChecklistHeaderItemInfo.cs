namespace SmartCheck.Models.VDOs
{
    /// <summary>
    /// Clase para cabeceras Informativas. Carece de lógica propia
    /// </summary>
    public class VDO_ChecklistHeaderItemInfo : VDO_ChecklistHeaderItem
    {
        /// <summary>
        /// All behaviour comes from the header item base class.
        /// </summary>
        public VDO_ChecklistHeaderItemInfo() : base()
        {

        }

    }
}
