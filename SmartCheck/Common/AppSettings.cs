/*
 * Static app settings: the current environment (PRO unless changed) and its name as text, the time
 * format, and the step that creates the report database tables.
 */
using System.Threading.Tasks;
using SmartCheck.Models.DOs;

namespace SmartCheck.Common
{
    public static class AppSettings
    {
        public enum Enviroment { DEV, PRE, PRO }

        public static Enviroment CurrentEnviroment { get; set; } = Enviroment.PRO;

        public static string CurrentEnvironmentString => CurrentEnviroment.ToString();

        public static readonly string TimeFormat = "HH:mm";

        /* Tablas de la base de datos de informes (borradores y pendientes de enviar) */
        public static async Task CreateWriteTables()
        {
            // Five report tables are created in one call, and the binary table separately.
            await GlobalKeys.ReportsDatabase.CreateTablesAsync<DO_Report, DO_ReportItem, DO_ReportHeaderItem, DO_ReportItemBinary, DO_ReportBinary>();
            await GlobalKeys.ReportsDatabase.CreateTableAsync<DO_Binary>();
        }
    }
}
