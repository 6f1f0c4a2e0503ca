using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SmartCheck.Common;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.DOs;
using SmartCheck.Services.Files;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SmartCheck.Services.Migration
{
    public class MigrationManager : IMigrationManager
    {
        public static MigrationManager Instance { get; } = new MigrationManager();

        private MigrationManager()
        {
        }

        /// <summary>
        /// If the DO_Version table is missing, this is the first run. The method creates the table,
        /// records the current version, and migrates reports and their items in both databases.
        /// Otherwise it only checks file migration and records a new version.
        /// </summary>
        public async Task MigrateVersion()
        {
            /* Comprobamos si existe la tabla de Version */
            if (!await DAO_StandardQuery.CheckTableExist(nameof(DO_Version), GlobalKeys.ReportsDatabase))
            {
                Console.WriteLine("Se migran los datos");
                
                /* Al no existir creamos la tabla y lanzamos las migraciones de la base de datos */
                await GlobalKeys.ReportsDatabase.CreateTableAsync<DO_Version>();

                var verionDO = new DO_Version()
                {
                    VersionNumber = VersionTracking.CurrentVersion,
                    UpdateDate = DateTime.UtcNow
                };

                // The version row is written before the data migrations. Once this line has run,
                // later launches take the other branch even if a migration below throws.
                await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(verionDO);

                /* Migramos todas las bases de datos */
                await DAO_Report.MigrateReport(GlobalKeys.ReportsDatabase);
                await DAO_ReportItem.MigrateReportItems(GlobalKeys.ReportsDatabase);

                /* Migramos todas las bases de datos */
                await DAO_Report.MigrateReport(GlobalKeys.SyncDatabase);
                await DAO_ReportItem.MigrateReportItems(GlobalKeys.SyncDatabase);
            }
            /* En caso de que ya exista migramos los ficheros */
            else
            {
                // The rows are ordered newest ChangedAt first, so FirstOrDefault picks the most
                // recently changed version.
                var queryFile = $"Select * from {nameof(DO_Version)} Order by {nameof(DO_Version.ChangedAt)} desc";

                var directory = FileManager.Instance.GetAppStorage();
                string TemplateStorage = directory + "/Template_Photos";
                var currentVersion = (await GlobalKeys.ReportsDatabase.QueryAsync<DO_Version>(queryFile))?.FirstOrDefault();

                string minVersionString = string.Empty;

                if (Device.RuntimePlatform == Device.iOS)
                {
                    minVersionString = "1.415";
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    /* Fecha en la que se agrego la opcion de migrar fotos de plantillas */
                    minVersionString = "1.515";
                }


                /* Comprobamos si ha habido actualizacion y si la version es menor o igual */
                if (!Directory.Exists(TemplateStorage) && currentVersion?.VersionNumber.CompareTo(minVersionString) <= 0)
                {
                    // Set only when the template photo folder is missing and the recorded version
                    // sorts at or below the platform threshold. The comparison is between strings,
                    // e.g. "1.400" against "1.415" sets it. A null row leaves it unset.
                    Shared.MigrateFiles = true;
                }


                /* Comprobamos los ultimos datos de la base de datos */
                if (await GlobalKeys.ReportsDatabase.FindAsync<DO_Version>(VersionTracking.CurrentVersion) == null)
                {
                    var verionDO = new DO_Version()
                    {
                        VersionNumber = VersionTracking.CurrentVersion,
                        UpdateDate = DateTime.UtcNow
                    };

                    await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(verionDO);
                }
            }

            await Task.CompletedTask;
        }
    }
}
