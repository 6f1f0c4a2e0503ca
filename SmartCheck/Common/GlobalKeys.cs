/*
 * Shared constants and global state. It holds database file names whose connections are fetched
 * from DatabaseManager on every access, the logged-in user, numeric parsing settings, server
 * operator ids, sync and online flags, and keys for the stored version status.
 */
using System.Globalization;
using SQLite;
using weldeLix.Services.DatabaseConnection;
using weldeLix.Services.Login.LoginServicios;

namespace SmartCheck.Common
{
    public static class GlobalKeys
    {
        public const string DBName = "SmartCheckDB.db";
        public const string ReportsDBName = "SmartCheckReportsDB.db";

        /* Copia de solo lectura del servidor (la rellena DataSyncManager) */
        public static SQLiteAsyncConnection SyncDatabase => DatabaseManager.GetDBConnection(DBName);
        /* Borradores e informes pendientes de enviar */
        public static SQLiteAsyncConnection ReportsDatabase => DatabaseManager.GetDBConnection(ReportsDBName);

        public static SavedLoginServicios_Mod UserAuth { get; set; }

        public static class Functionalities
        {
            public const string AllowNestingReports = "AllowNestingReports";
        }

        /// <summary>
        /// Float allows surrounding whitespace, a sign, a decimal point and an exponent but no
        /// thousands separators, so with en-US 1.5e3 parses as 1500.
        /// </summary>
        public static readonly NumberStyles NumericStyles = NumberStyles.Float;
        /// <summary>
        /// Built once and reused wherever en-US parsing or formatting is needed.
        /// </summary>
        public static readonly CultureInfo EnUsCulture = new CultureInfo("en-US");

        /* OperatorUid de DO_Operator (los del servidor) */
        public const string MoreThan = "4A7D2F10-EC74-EA11-80F9-0050562E716F";
        public const string LessThan = "4A7D2F11-EC74-EA11-80F9-0050562E716F";
        public const string Distinct = "4A7D2F12-EC74-EA11-80F9-0050562E716F";

        public static string DateLastSync { get; set; }
        /// <summary>
        /// The app counts as online until something sets this false.
        /// </summary>
        public static bool Online { get; set; } = true;
        public static bool IsDataSyncConfigBuilded { get; set; }

        /* Fichero del login antiguo de weldeLix (LoginConfig.LoginFile) */
        public const string LoginFile = "user.gd";
        public const string ResourceFilePath = "SmartCheck.Localization.AppResources";

        public const string VersionStatusPrefs = "VersionStatus";
        public const string VersionUsable = "Usable";
        public const string VersionError = "Error";
    }
}
