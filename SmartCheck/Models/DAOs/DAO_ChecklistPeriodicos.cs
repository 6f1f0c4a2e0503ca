/*
 * Expands the periodic checklist templates of a zone into due instances using their cron
 * expressions, and pairs each instance with any report already started for it. Templates come from
 * SyncDatabase, while reports are read from both SyncDatabase and ReportsDatabase and matched by
 * template and expected date. GetCountPeriodicosInfoZone repeats the same expansion to produce
 * pending and expired counts, matching reports on the expected date text. The other methods are
 * single-query lookups for existence checks, header rows and item counts.
 */
using NCrontab;
using SmartCheck.Common;
using SmartCheck.Models.DOs;
using SmartCheck.Models.VDOs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SmartCheck.Models.DAOs {
    public class DAO_ChecklistPeriodicos {
        /// <summary>
        /// Joins report header rows to their template header rows and items, in SyncDatabase only.
        /// </summary>
        public static Task<List<Report>> GetReportHeader(string reportUid) {
            string query = $"SELECT * FROM DO_ReportHeaderItem " +
                $"JOIN DO_TemplateHeaderItem ON (DO_ReportHeaderItem.TemplateHeaderItemUid = DO_TemplateHeaderItem.TemplateHeaderItemUid) " +
                $"JOIN DO_Item ON (DO_TemplateHeaderItem.ItemUid = DO_Item.ItemUid) WHERE ReportUid =?";
            return GlobalKeys.SyncDatabase.QueryAsync<Report>(query, reportUid);
        }

        /// <summary>
        /// Yields one entry per due occurrence of each periodic template that has no ended report.
        /// Any exception, including an unparseable cron expression, is logged, and the entries
        /// built so far are returned.
        /// </summary>
        public static async Task<List<VDO_PeriodicChecklist>> GetPeriodicosList(string zoneUid) {
            var vdoChecklistPeriodic = new List<VDO_PeriodicChecklist>();
            try {
                // A template qualifies when it has a non-empty cron expression and the fixed
                // StatusUid. ChangedAt is aliased so it can serve as the start of the expansion.
                string query = " SELECT *,DO_Template.ChangedAt as TemplateChangedAt" +
                                                $" FROM DO_TemplateZone JOIN DO_Template ON (DO_TemplateZone.TemplateUid = DO_Template.TemplateUid)" +
                                                $" WHERE ZoneUid =? AND TemplateCron IS NOT NULL AND TemplateCron !='' AND DO_Template.StatusUid='DB9DEC25-EB74-EA11-80F9-0050562E716F'";

                List<VDO_PeriodicChecklist> templatesPeriodic = await GlobalKeys.SyncDatabase.QueryAsync<VDO_PeriodicChecklist>(query, zoneUid);

                // IsEnded is the SQL truth value of ReportEndDate IS NOT NULL, and
                // ReportExpectedDate maps to ExpectedDate so it can be compared with the computed
                // occurrences.
                string queryAllReportsZone = "SELECT ReportUid as ReportUid,TemplateUid as TemplateUid, ReportName as TemplateName, ReportDescription as TemplateDescription, ReportStartDate as ReportStartDate, CompletedStatus as CompletedStatus, ReportExpectedDate as ExpectedDate, ReportEndDate IS NOT NULL as IsEnded FROM DO_Report WHERE ZoneUid = ? ";
                List<VDO_PeriodicChecklist> reportsZoneFromRead = await GlobalKeys.SyncDatabase.QueryAsync<VDO_PeriodicChecklist>(queryAllReportsZone, zoneUid);
                List<VDO_PeriodicChecklist> reportsZoneFromReport = await GlobalKeys.ReportsDatabase.QueryAsync<VDO_PeriodicChecklist>(queryAllReportsZone, zoneUid);
                // SyncDatabase rows come first, so when both databases hold a report for the same
                // occurrence, the matching loop takes the SyncDatabase one.
                List<VDO_PeriodicChecklist> allReportsZoneDB = reportsZoneFromRead.Concat(reportsZoneFromReport).ToList();
                foreach (VDO_PeriodicChecklist templatePeriodic in templatesPeriodic) {
                    var cron = templatePeriodic.TemplateCron;
                    CrontabSchedule schedule = CrontabSchedule.Parse(cron);
                    List<DateTime> occurrences = new List<DateTime>();

                    // A template is flagged when any of its document items still has an empty
                    // DocumentPath; the flag is copied to every instance below.
                    templatePeriodic.HasPhotosToDownload = (await DAO_Template.GetItemWithDocumentForTemplate(templatePeriodic.TemplateUid)).Any(x => string.IsNullOrEmpty(x.DocumentPath));

                    // Example with cron 0 * * * *, the template changed at 07:30 and now 10:15:
                    // this line adds 11:00, and the next adds 08:00, 09:00 and 10:00.
                    occurrences.Add(schedule.GetNextOccurrence(DateTime.Now)); // Obtenemos solo la última ocurrencia

                    occurrences.AddRange(schedule.GetNextOccurrences(templatePeriodic.TemplateChangedAt.ToLocalTime(), DateTime.Now)); // Obtenemos las ocurrencias desde el mmomento en
                                                                                                                                       // Que la plantilla se actualizó la última vez

                    foreach (var occurrence in occurrences) {
                        // Occurrences earlier than now get a red start date, while the upcoming
                        // one keeps the default colour.
                        VDO_PeriodicChecklist checkList = new VDO_PeriodicChecklist(templatePeriodic.TemplateUid, templatePeriodic.TemplateName, templatePeriodic.TemplateDescription, templatePeriodic.TemplateCron) {
                            ExpectedDate = occurrence,
                            TextStartDateColor = DateTime.Compare(DateTime.Now, occurrence) > 0 ? Color.Red : Color.Default
                        };

                        // Linear scan for the first report with the same template and an
                        // ExpectedDate equal to the tick; its identifier, start date, status and
                        // ended flag are copied. The scan stops at the first match or after the
                        // last row, and is skipped when the zone has no reports.
                        if (allReportsZoneDB.Count > 0) {
                            bool insertedDataReport = true;
                            int num = 0;
                            while (insertedDataReport) {

                                if (checkList.TemplateUid.Equals(allReportsZoneDB[num].TemplateUid)) // Si se cumple esto es que esta plantilla ha comenzado por lo menos.
                                {
                                    if (checkList.ExpectedDate.Equals(allReportsZoneDB[num].ExpectedDate)) // Si coincide la fecha de expiración, es porque ya se ha comenzado
                                    {
                                        checkList.ReportUid = allReportsZoneDB[num].ReportUid;
                                        checkList.ReportStartDate = allReportsZoneDB[num].ReportStartDate;
                                        checkList.CompletedStatus = allReportsZoneDB[num].CompletedStatus;
                                        checkList.IsEnded = allReportsZoneDB[num].IsEnded;
                                        insertedDataReport = false;
                                    }
                                }
                                num++;
                                if (num >= allReportsZoneDB.Count) {
                                    insertedDataReport = false;
                                }
                            }
                        }

                        checkList.HasPhotosToDownload = templatePeriodic.HasPhotosToDownload;

                        if (!checkList.IsEnded) { //Solo si no se encuetra finalizado se mete en la lista
                            vdoChecklistPeriodic.Add(checkList);
                        }
                    }
                }

                return vdoChecklistPeriodic;
            } catch (Exception ex) {
                System.Console.WriteLine(ex);
                return vdoChecklistPeriodic;
            }
        }

        /// <summary>
        /// ReportExpectedDate is compared as text, so date must use the stored format; returns null
        /// when ReportsDatabase has no such report.
        /// </summary>
        public static async Task<VDO_Checklist> CheckExistsReport(string templateUid, string date, string zoneUid) {
            string query = "SELECT * FROM DO_Report WHERE DO_Report.TemplateUid =? AND ReportExpectedDate=? AND ZoneUid=? ";
            return await GlobalKeys.ReportsDatabase.FindWithQueryAsync<VDO_Checklist>(query, templateUid, date, zoneUid);
        }

        /// <summary>
        /// The same check restricted to ended reports, run on SyncDatabase; the WRDB variant runs
        /// it on ReportsDatabase.
        /// </summary>
        public static async Task<VDO_Checklist> CheckExistsEndedReport(string templateUid, string date, string zoneUid) {
            string query = "SELECT * FROM DO_Report WHERE DO_Report.TemplateUid =? AND ReportExpectedDate=? AND ReportEndDate IS NOT NULL AND ZoneUid=?";
            return await GlobalKeys.SyncDatabase.FindWithQueryAsync<VDO_Checklist>(query, templateUid, date, zoneUid);
        }

        public static async Task<VDO_Checklist> CheckExistsEndedReportWRDB(string templateUid, string date, string zoneUid) {
            string query = "SELECT * FROM DO_Report WHERE DO_Report.TemplateUid =? AND ReportExpectedDate=? AND ReportEndDate IS NOT NULL AND ZoneUid=?";
            return await GlobalKeys.ReportsDatabase.FindWithQueryAsync<VDO_Checklist>(query, templateUid, date, zoneUid);
        }

        /// <summary>
        /// Counts the template's item links; a template with no items gives 0.
        /// </summary>
        public static Task<int> GetCountItem(string templateUid) {
            string query = $"SELECT Count(*) FROM DO_Template JOIN DO_TemplateItem " +
                $" ON (DO_Template.TemplateUid = DO_TemplateItem.TemplateUid) WHERE DO_Template.TemplateUid =?";
            return GlobalKeys.SyncDatabase.ExecuteScalarAsync<int>(query, templateUid);
        }
        /// <summary>
        /// An item counts as answered once it has either a typed value or a chosen option.
        /// </summary>
        public static Task<int> GetCountEnCursoItem(string reportUid) {
            string query = "SELECT Count(*) FROM DO_ReportItem WHERE ReportUid =? AND (DO_ReportItem.AnswerValue IS NOT NULL OR DO_ReportItem.QuestionOptionUid IS NOT NULL)";
            return GlobalKeys.ReportsDatabase.ExecuteScalarAsync<int>(query, reportUid);
        }

        /// <summary>
        /// Every occurrence counts as pending, and those at or before now also count as expired.
        /// Started reports are then subtracted from pending and ended ones from expired, in both
        /// databases. Example: 08:00 and 09:00 past plus 11:00 gives pending 3 and expired 2; a
        /// started report for 09:00 makes pending 2, and if it has ended, expired 1.
        /// </summary>
        public static async Task<(int checkListPendientes, int checkListCaducados)> GetCountPeriodicosInfoZone(string zoneUid) {

            string query = " SELECT *, DO_Template.ChangedAt as TemplateChangedAt" +
                                                $" FROM DO_TemplateZone JOIN DO_Template ON (DO_TemplateZone.TemplateUid = DO_Template.TemplateUid)" +
                                                $" WHERE ZoneUid =? AND TemplateCron IS NOT NULL AND TemplateCron !='' AND DO_Template.StatusUid='DB9DEC25-EB74-EA11-80F9-0050562E716F'";

            // This query runs outside the try block, so its failures reach the caller.
            List<VDO_PeriodicChecklist> templatesPeriodic = await GlobalKeys.SyncDatabase.QueryAsync<VDO_PeriodicChecklist>(query, zoneUid);

            int contCaducados = 0;
            int contPorHacer = 0;

            try {
                // Collects one ? per occurrence alongside the matching value in expectedDates, so
                // the placeholders and the arguments stay in step.
                string notInExpectedate = "";
                var expectedDates = new List<object>();
                foreach (var template in templatesPeriodic) {
                    var schedule = CrontabSchedule.Parse(template.TemplateCron);
                    List<DateTime> occurrences = new List<DateTime>();

                    occurrences.AddRange(schedule.GetNextOccurrences(template.TemplateChangedAt.ToLocalTime(), DateTime.Now)); // Obtenemos las ocurrencias desde el mmomento en
                                                                                                                               // Que la plantilla se actualizó la última vez
                    occurrences.Add(schedule.GetNextOccurrence(DateTime.Now)); // Obtenemos solo la última ocurrencia

                    foreach (var occurrence in occurrences) {//Si encontramos menores o iguales a ahora cuenta para los caducados.
                        if (occurrence <= DateTime.Now) {
                            contCaducados++;
                        }
                        contPorHacer++;
                        // This millisecond format must equal the stored ReportExpectedDate text
                        // for the IN matches below to count.
                        var fecha = occurrence.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                        notInExpectedate = notInExpectedate + "?,";
                        expectedDates.Add(fecha);
                    }
                }

                //Eliminamos el último carácter de la cadena
                notInExpectedate = notInExpectedate.TrimEnd(',');
                //Si existe un pendiente o un caducado no se cuenta para realizarlo.
                string queryrestaTotalPorComenzar = "SELECT count (ReportUid) FROM DO_Report WHERE ReportStartDate IS NOT NULL AND ReportExpectedDate IN (" + notInExpectedate + ") ";
                // Each database is counted separately, and both counts are subtracted.
                int writeResultEnCurso = await GlobalKeys.ReportsDatabase.ExecuteScalarAsync<int>(queryrestaTotalPorComenzar, expectedDates.ToArray());
                int readResultEnCurso = await GlobalKeys.SyncDatabase.ExecuteScalarAsync<int>(queryrestaTotalPorComenzar, expectedDates.ToArray());
                contPorHacer = contPorHacer - writeResultEnCurso - readResultEnCurso;

                string queryrestaTotalCaducados = "SELECT count (ReportUid) FROM DO_Report WHERE ReportEndDate IS NOT NULL AND ReportExpectedDate IN (" + notInExpectedate + ") ";
                int writeResultCaducadosEnCurso = await GlobalKeys.ReportsDatabase.ExecuteScalarAsync<int>(queryrestaTotalCaducados, expectedDates.ToArray());
                int readResultCaducadosEnCurso = await GlobalKeys.SyncDatabase.ExecuteScalarAsync<int>(queryrestaTotalCaducados, expectedDates.ToArray());
                contCaducados = contCaducados - writeResultCaducadosEnCurso - readResultCaducadosEnCurso;
            } catch (Exception ex) {
                // The counts are returned as they stood, possibly before the subtractions.
                System.Console.WriteLine("Excepción en DAO_ChecklistPeriodicos/GetCountPeriodicosNCaducados: " + ex.Message);
            }
            return (contPorHacer, contCaducados);
        }
    }
}
