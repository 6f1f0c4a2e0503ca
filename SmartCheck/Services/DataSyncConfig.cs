/*
 * Registers each entity type that the app pulls from its checklist, library and blueprint servers
 * with the DataSyncManager fluent builder, once in a master list and again in a sync list, both
 * tied to the local database named by DBName. Each registration pairs a type with an HTTP client,
 * a URL built from a server base address plus an endpoint path, and, for most entries, a delegate
 * that produces the JSON request body. Most body delegates go through GetLastChangedAt, which
 * reads the newest ChangedAt stored locally for that type's table and reformats it, so the request
 * carries that timestamp. A few bodies add fixed StatusUids arrays or send an empty object
 * instead. DBName is read both by the builder and by the timestamp query, so both point at the
 * same database file.
 */
using weldeLix.Models.Requests;
using weldeLix.Services.DatabaseConnection;
using weldeLix.Services.Synchronization;
using SmartCheck.Models.DOs;
using SmartCheck.Services.ConfigurationServer;
using SmartCheck.ServerConfigs;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace SmartCheck.Services
{
    /// <summary>
    /// Instances hold only two read-only-in-practice strings. All real work is in
    /// ConfigDataToDownload, and the private helpers below exist to be handed to the builder as
    /// body delegates, so they run later, whenever the sync manager invokes them.
    /// </summary>
    public class DataSyncConfig : IDisposable
    {
        /// <summary>
        /// File name passed both to UsingDatabase and to DatabaseManager.GetDBConnection in
        /// GetLastChangedAt. If the two drifted apart, the ChangedAt lookups would read a different
        /// database than the one configured for sync.
        /// </summary>
        private string DBName = "SmartCheckDB.db";
        /// <summary>
        /// Every outgoing ChangedAt value uses this format: 24-hour clock and three-digit
        /// milliseconds, for example 1800-01-01 00:00:00.000. It is always paired with
        /// InvariantCulture, so separators and digits do not change with the device locale.
        /// </summary>
        private string DateServerFormat = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// Nothing to set up here; the field initializers above already supply the database name
        /// and date format.
        /// </summary>
        public DataSyncConfig()
        {

        }

        /// <summary>
        /// Builds and applies the whole download configuration in one awaited chain. Every master
        /// entry sets WithMaxRetry(3); sync entries set no retry count. URLs are concatenated once,
        /// when this method runs, by calling GetCurrentServerUrl at that moment. The body lambdas,
        /// by contrast, are only stored, so their database reads happen each time the manager
        /// invokes them. Most entries use the ServerConfig_Checklist client. DO_Binary uses
        /// ServerConfig_Library, and DO_Zone uses ServerConfig_Blueprint, with client and URL
        /// always taken from the same config object.
        /// </summary>
        public async Task ConfigDataToDownload()
        {
            // Every type named in a BlockedByTypes call is registered earlier in the same list. In
            // the master list, DO_Zone names the template and report types, the report children
            // name DO_Report, and DO_Binary names DO_ItemBinary, DO_TemplateBinary and DO_Item.
            // DO_ReportHeaderItem and DO_ReportItem use WebrequestFromReport and set no JSON
            // function. DO_Binary, DO_ReportBinary and DO_Zone send the empty body as master
            // entries. DO_ReportHeaderItem is the one master type absent from the sync list.
            await DataSyncManager.ConfigureSync()
                   .UsingDatabase(DBName)
                   .WithMasterTypes()
                      .AddMasterType<DO_Profile_ChecklistServer, SyncWebRequest<DO_Profile_ChecklistServer>>(DataSyncManager.ConfigMasterType<DO_Profile_ChecklistServer>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllProfiles)
                         .UsingMasterJsonFunction(async () => await JSONFunction(typeof(DO_Profile_ChecklistServer)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_OperatorGroup, SyncWebRequest<DO_OperatorGroup>>(DataSyncManager.ConfigMasterType<DO_OperatorGroup>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllOperatorGroups)
                         .UsingMasterJsonFunction(async () => await JSONFunction(typeof(DO_OperatorGroup)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_UnitGroup, SyncWebRequest<DO_UnitGroup>>(DataSyncManager.ConfigMasterType<DO_UnitGroup>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllUnitGroup)
                         .UsingMasterJsonFunction(async () => await JSONFunction(typeof(DO_UnitGroup)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_ItemType, SyncWebRequest<DO_ItemType>>(DataSyncManager.ConfigMasterType<DO_ItemType>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllItemTypes)
                         .UsingMasterJsonFunction(async () => await JSONFunction(typeof(DO_ItemType)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_Status, SyncWebRequest<DO_Status>>(DataSyncManager.ConfigMasterType<DO_Status>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllStatus)
                         .UsingMasterJsonFunction(async () => await JSONFunction(typeof(DO_Status)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_Score, SyncWebRequest<DO_Score>>(DataSyncManager.ConfigMasterType<DO_Score>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllScores)
                         .UsingMasterJsonFunction(async () => await JSONFunction(typeof(DO_Score)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_Operator, SyncWebRequest<DO_Operator>>(DataSyncManager.ConfigMasterType<DO_Operator>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllOperators)
                         .UsingMasterJsonFunction(async () => await JSONFunction(typeof(DO_Operator)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_Unit, SyncWebRequest<DO_Unit>>(DataSyncManager.ConfigMasterType<DO_Unit>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllUnits)
                         .UsingMasterJsonFunction(async () => await JSONFunction(typeof(DO_Unit)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_ItemStyle, SyncWebRequest<DO_ItemStyle>>(DataSyncManager.ConfigMasterType<DO_ItemStyle>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllItemStyles)
                         .UsingMasterJsonFunction(async () => await JSONFunction(typeof(DO_ItemStyle)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_QuestionOption, SyncWebRequest<DO_QuestionOption>>(DataSyncManager.ConfigMasterType<DO_QuestionOption>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllQuestionOptions)
                         .UsingMasterJsonFunction(async () => await JSONFunction(typeof(DO_QuestionOption)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_QuestionGroup, SyncWebRequest<DO_QuestionGroup>>(DataSyncManager.ConfigMasterType<DO_QuestionGroup>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllQuestionGroups)
                         .UsingMasterJsonFunction(async () => await JSONFunction(typeof(DO_QuestionGroup)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_QuestionGroupOption, SyncWebRequest<DO_QuestionGroupOption>>(DataSyncManager.ConfigMasterType<DO_QuestionGroupOption>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllQuestionGroupOptions)
                         .UsingMasterJsonFunction(async () => await JSONFunction(typeof(DO_QuestionGroupOption)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_Template, SyncWebRequest<DO_Template>>(DataSyncManager.ConfigMasterType<DO_Template>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllTemplates)
                         .UsingMasterJsonFunction(async () => await JSONFunctionStatusFilter(typeof(DO_Template)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_TemplateZone, SyncWebRequest<DO_TemplateZone>>(DataSyncManager.ConfigMasterType<DO_TemplateZone>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllTemplatesZones)
                         .UsingMasterJsonFunction(async () => await JSONFunction(typeof(DO_TemplateZone)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_TemplateBinary, SyncWebRequest<DO_TemplateBinary>>(DataSyncManager.ConfigMasterType<DO_TemplateBinary>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllTemplatesBinaries)
                         .UsingMasterJsonFunction(async () => await JSONFunction(typeof(DO_TemplateBinary)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_TemplateItem, SyncWebRequest<DO_TemplateItem>>(DataSyncManager.ConfigMasterType<DO_TemplateItem>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllTemplateItems)
                         .UsingMasterJsonFunction(async () => await JSONFunction(typeof(DO_TemplateItem)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_TemplateHeaderItem, SyncWebRequest<DO_TemplateHeaderItem>>(DataSyncManager.ConfigMasterType<DO_TemplateHeaderItem>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllTemplateHeadersItems)
                         .UsingMasterJsonFunction(async () => await JSONFunction(typeof(DO_TemplateHeaderItem)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_ItemBinary, SyncWebRequest<DO_ItemBinary>>(DataSyncManager.ConfigMasterType<DO_ItemBinary>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllItemsBinaries)
                         .UsingMasterJsonFunction(async () => await JSONFunction(typeof(DO_ItemBinary)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_Item, SyncWebRequest<DO_Item>>(DataSyncManager.ConfigMasterType<DO_Item>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllItems)
                         .UsingMasterJsonFunction(async () => await JSONFunction(typeof(DO_Item)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_Binary, Binary_SyncWebRequest<DO_Binary>>(DataSyncManager.ConfigCustomMasterType<DO_Binary, Binary_SyncWebRequest<DO_Binary>>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Library.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Library.Instance.GetCurrentServerUrl() + ServerConfig_Library.Instance.GetAllBinaries)
                         .UsingMasterJsonFunction(JSONFunction)
                         .BlockedByTypes(typeof(DO_ItemBinary), typeof(DO_TemplateBinary), typeof(DO_Item))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_Report, SyncWebRequest<DO_Report>>(DataSyncManager.ConfigMasterType<DO_Report>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllActions)
                         .UsingMasterJsonFunction(async () => await JSONFunction(typeof(DO_Report)))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_ReportHeaderItem, WebrequestFromReport<DO_ReportHeaderItem>>(DataSyncManager.ConfigCustomMasterType<DO_ReportHeaderItem, WebrequestFromReport<DO_ReportHeaderItem>>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllReportHeaderItems)
                         .BlockedByTypes(typeof(DO_Report))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_ReportBinary, SyncWebRequest<DO_ReportBinary>>(DataSyncManager.ConfigMasterType<DO_ReportBinary>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllActionsBinaries)
                         .UsingMasterJsonFunction(JSONFunction)
                         .BlockedByTypes(typeof(DO_Report))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_ReportItem, WebrequestFromReport<DO_ReportItem>>(DataSyncManager.ConfigCustomMasterType<DO_ReportItem, WebrequestFromReport<DO_ReportItem>>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllActionReportItems)
                         .BlockedByTypes(typeof(DO_Report))
                         .WithMaxRetry(3)
                      .Create())
                      .AddMasterType<DO_Zone, SyncWebRequest<DO_Zone>>(DataSyncManager.ConfigMasterType<DO_Zone>()
                         .UsingMasterHTTPClientFunction(ServerConfig_Blueprint.Instance.HttpClient)
                         .UsingMasterCustomURL(ServerConfig_Blueprint.Instance.GetCurrentServerUrl() + ServerConfig_Blueprint.Instance.GetAllZones)
                         .UsingMasterJsonFunction(JSONFunction)
                         .BlockedByTypes(typeof(DO_Template), typeof(DO_TemplateZone), typeof(DO_TemplateBinary), typeof(DO_TemplateItem),
                                         typeof(DO_TemplateHeaderItem), typeof(DO_Report), typeof(DO_ReportItem), typeof(DO_ReportHeaderItem))
                         .WithMaxRetry(3)
                      .Create())
                   .EndMasterConfig()
                   .WithSyncTypes()
                      .AddSyncType<DO_Profile_ChecklistServer, SyncWebRequest<DO_Profile_ChecklistServer>>(DataSyncManager.ConfigSyncType<DO_Profile_ChecklistServer>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllProfiles)
                         .UsingJsonFunction(JSONSyncroProfilesChecklistServer)
                      .Create())
                      .AddSyncType<DO_OperatorGroup, SyncWebRequest<DO_OperatorGroup>>(DataSyncManager.ConfigSyncType<DO_OperatorGroup>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllOperatorGroups)
                         .UsingJsonFunction(JSONSyncroOperatorGroup)
                      .Create())
                      .AddSyncType<DO_UnitGroup, SyncWebRequest<DO_UnitGroup>>(DataSyncManager.ConfigSyncType<DO_UnitGroup>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllUnitGroup)
                         .UsingJsonFunction(JSONSyncroUnitGroup)
                      .Create())
                      .AddSyncType<DO_ItemType, SyncWebRequest<DO_ItemType>>(DataSyncManager.ConfigSyncType<DO_ItemType>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllItemTypes)
                         .UsingJsonFunction(JSONSyncroItemType)
                      .Create())
                      .AddSyncType<DO_Status, SyncWebRequest<DO_Status>>(DataSyncManager.ConfigSyncType<DO_Status>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllStatus)
                         .UsingJsonFunction(JSONSyncroStatus)
                      .Create())
                      .AddSyncType<DO_Score, SyncWebRequest<DO_Score>>(DataSyncManager.ConfigSyncType<DO_Score>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllScores)
                         .UsingJsonFunction(JSONSyncroScore)
                      .Create())
                      .AddSyncType<DO_Operator, SyncWebRequest<DO_Operator>>(DataSyncManager.ConfigSyncType<DO_Operator>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllOperators)
                         .UsingJsonFunction(JSONSyncroOperator)
                      .Create())
                      .AddSyncType<DO_Unit, SyncWebRequest<DO_Unit>>(DataSyncManager.ConfigSyncType<DO_Unit>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllUnits)
                         .UsingJsonFunction(JSONSyncroUnit)
                      .Create())
                      .AddSyncType<DO_ItemStyle, SyncWebRequest<DO_ItemStyle>>(DataSyncManager.ConfigSyncType<DO_ItemStyle>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllItemStyles)
                         .UsingJsonFunction(JSONSyncroItemStyle)
                      .Create())
                      .AddSyncType<DO_QuestionOption, SyncWebRequest<DO_QuestionOption>>(DataSyncManager.ConfigSyncType<DO_QuestionOption>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllQuestionOptions)
                         .UsingJsonFunction(JSONSyncroQuestionOption)
                      .Create())
                      .AddSyncType<DO_QuestionGroup, SyncWebRequest<DO_QuestionGroup>>(DataSyncManager.ConfigSyncType<DO_QuestionGroup>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllQuestionGroups)
                         .UsingJsonFunction(JSONSyncroQuestionGroup)
                      .Create())
                      .AddSyncType<DO_QuestionGroupOption, SyncWebRequest<DO_QuestionGroupOption>>(DataSyncManager.ConfigSyncType<DO_QuestionGroupOption>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllQuestionGroupOptions)
                         .UsingJsonFunction(JSONSyncroQuestionGroupOption)
                      .Create())
                      .AddSyncType<DO_Zone, SyncWebRequest<DO_Zone>>(DataSyncManager.ConfigSyncType<DO_Zone>()
                         .UsingHTTPClientFunction(ServerConfig_Blueprint.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Blueprint.Instance.GetCurrentServerUrl() + ServerConfig_Blueprint.Instance.GetAllZones)
                         .UsingJsonFunction(JSONFunction)
                      .Create())
                      .AddSyncType<DO_Report, SyncWebRequest<DO_Report>>(DataSyncManager.ConfigSyncType<DO_Report>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllActions)
                         .UsingJsonFunction(async () => await JSONFunction(typeof(DO_Report)))
                      .Create())
                      .AddSyncType<DO_ReportBinary, SyncWebRequest<DO_ReportBinary>>(DataSyncManager.ConfigSyncType<DO_ReportBinary>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllActionsBinaries)
                         .UsingJsonFunction(async () => await JSONFunction(typeof(DO_ReportBinary)))
                      .Create())
                      .AddSyncType<DO_ReportItem, SyncWebRequest<DO_ReportItem>>(DataSyncManager.ConfigSyncType<DO_ReportItem>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllActionReportItems)
                         .UsingJsonFunction(async () => await JSONFunction(typeof(DO_ReportItem)))
                      .Create())
                      .AddSyncType<DO_Template, SyncWebRequest<DO_Template>>(DataSyncManager.ConfigSyncType<DO_Template>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllTemplates)
                         .UsingJsonFunction(JSONSyncroTemplate)
                      .Create())
                      .AddSyncType<DO_TemplateZone, SyncWebRequest<DO_TemplateZone>>(DataSyncManager.ConfigSyncType<DO_TemplateZone>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllTemplatesZones)
                         .UsingJsonFunction(JSONSyncroTemplateZone)
                      .Create())
                      .AddSyncType<DO_TemplateBinary, SyncWebRequest<DO_TemplateBinary>>(DataSyncManager.ConfigSyncType<DO_TemplateBinary>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllTemplatesBinaries)
                         .UsingJsonFunction(JSONSyncroTemplateBinary)
                      .Create())
                      .AddSyncType<DO_TemplateItem, SyncWebRequest<DO_TemplateItem>>(DataSyncManager.ConfigSyncType<DO_TemplateItem>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllTemplateItems)
                         .UsingJsonFunction(JSONSyncroTemplateItem)
                      .Create())
                      .AddSyncType<DO_TemplateHeaderItem, SyncWebRequest<DO_TemplateHeaderItem>>(DataSyncManager.ConfigSyncType<DO_TemplateHeaderItem>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllTemplateHeadersItems)
                         .UsingJsonFunction(JSONSyncroTemplateHeaderItem)
                      .Create())
                      .AddSyncType<DO_ItemBinary, SyncWebRequest<DO_ItemBinary>>(DataSyncManager.ConfigSyncType<DO_ItemBinary>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllItemsBinaries)
                         .UsingJsonFunction(JSONSyncroItemBinary)
                      .Create())
                      .AddSyncType<DO_Item, SyncWebRequest<DO_Item>>(DataSyncManager.ConfigSyncType<DO_Item>()
                         .UsingHTTPClientFunction(ServerConfig_Checklist.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllItems)
                         .UsingJsonFunction(JSONSyncroItem)
                      .Create())
                      .AddSyncType<DO_Binary, Binary_SyncWebRequest<DO_Binary>>(DataSyncManager.ConfigCustomSyncType<DO_Binary, Binary_SyncWebRequest<DO_Binary>>()
                         .UsingHTTPClientFunction(ServerConfig_Library.Instance.HttpClient)
                         .UsingCustomURL(ServerConfig_Library.Instance.GetCurrentServerUrl() + ServerConfig_Library.Instance.GetAllBinaries)
                         .UsingJsonFunction(JSONSyncroBinary)
                         .BlockedByTypes(typeof(DO_ItemBinary), typeof(DO_TemplateBinary), typeof(DO_Item))
                      .Create())
                     .EndSyncConfig()
                  .Build();
        }

        /// <summary>
        /// Yields an already-completed task holding a fixed JSON object with a single StatusUid.
        /// Nothing is awaited and the database is not read, so the result never changes between
        /// calls.
        /// </summary>
        private Task<string> GetReportByEndedStatus()
        {
            return Task.FromResult<string>(@"{""StatusUid"":""209104F5-FB85-EA11-80F9-0050562E716F""}");
        }

        /// <summary>
        /// Empty JSON object body, so the request carries no ChangedAt and no status filter. It is
        /// passed as the method group JSONFunction to the builder, and the compiler binds that to
        /// this parameterless overload because the builder's delegates take no arguments, as the
        /// parameterless lambdas beside it show.
        /// </summary>
        private Task<string> JSONFunction()
        {
            return Task.FromResult<string>("{ }");
        }

        /// <summary>
        /// Generic incremental body: the Type argument chooses which local table's newest ChangedAt
        /// is sent. The builder delegate has no parameter, so callers wrap this in a lambda such as
        /// async () =&gt; await JSONFunction(typeof(DO_Item)). That lambda also delays the database
        /// read until the manager calls it.
        /// </summary>
        private async Task<string> JSONFunction(Type table)
        {
            // The returned string is already in DateServerFormat, or is the 1800-01-01 default
            // when the table has no usable value.
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(table);
            // ToString on a string returns that same string. The timestamp is spliced into the
            // JSON without escaping; the format only produces digits, dashes, colons, a space and
            // a dot, so no quote or backslash can appear. For an empty table the result is {
            // "ChangedAt": "1800-01-01 00:00:00.000"}.
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat.ToString() + @"""}";
        }

        /// <summary>
        /// Fixed body listing two StatusUids and no ChangedAt, returned as a completed task with no
        /// database access.
        /// </summary>
        private Task<string> JSONFunctionStatusFilter()
        {
            return Task.FromResult<string>(@"{""StatusUids"": [""DB9DEC25-EB74-EA11-80F9-0050562E716F"",""6EEFB93A-EB74-EA11-80F9-0050562E716F""]}");
        }

        /// <summary>
        /// Combines the same two StatusUids as the parameterless overload with the newest local
        /// ChangedAt. Being private, it is reached only through the DO_Template master entry, which
        /// wraps it in a lambda with typeof(DO_Template).
        /// </summary>
        private async Task<string> JSONFunctionStatusFilter(Type table)
        {
            // The table queried is the one named after the Type passed in, here always
            // DO_Template.
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(table);
            // The key here is "ChangedAt" with no space before the colon, unlike the other bodies.
            // JSON ignores that whitespace, so the parsed object has the same shape.
            return @"{""StatusUids"": [""DB9DEC25-EB74-EA11-80F9-0050562E716F"",""6EEFB93A-EB74-EA11-80F9-0050562E716F""], ""ChangedAt"":""" + lastTimeSyncServerDateFormat + @"""}";
        }

        /// <summary>
        /// Each JSONSyncro method hard-codes its type, so it can be passed to UsingJsonFunction as
        /// a plain method group. Its output matches
        /// JSONFunction(typeof(DO_Profile_ChecklistServer)), which the master entry for the same
        /// type uses.
        /// </summary>
        private async Task<string> JSONSyncroProfilesChecklistServer()
        {
            // Reads the newest ChangedAt from the DO_Profile_ChecklistServer table.
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_Profile_ChecklistServer));
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat.ToString() + @"""}";
        }

        /// <summary>
        /// Sync body for DO_OperatorGroup, with the same ChangedAt-only shape as the master entry's
        /// body.
        /// </summary>
        private async Task<string> JSONSyncroOperatorGroup()
        {
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_OperatorGroup));
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat.ToString() + @"""}";
        }

        /// <summary>
        /// Identical output shape to the methods above. It just omits the ToString call on a value
        /// that is already a string.
        /// </summary>
        private async Task<string> JSONSyncroUnitGroup()
        {
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_UnitGroup));
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat + @"""}";
        }

        /// <summary>
        /// Sync body for DO_ItemType, timestamped from the DO_ItemType table.
        /// </summary>
        private async Task<string> JSONSyncroItemType()
        {
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_ItemType));
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat + @"""}";
        }

        /// <summary>
        /// Sync body for DO_Item. The DO_Binary sync entry lists DO_Item in its BlockedByTypes.
        /// </summary>
        private async Task<string> JSONSyncroItem()
        {
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_Item));
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat + @"""}";
        }

        /// <summary>
        /// Sync body for DO_Status, built from that table's newest ChangedAt.
        /// </summary>
        private async Task<string> JSONSyncroStatus()
        {
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_Status));
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat + @"""}";
        }

        /// <summary>
        /// Sync body for DO_Score.
        /// </summary>
        private async Task<string> JSONSyncroScore()
        {
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_Score));
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat + @"""}";
        }

        /// <summary>
        /// Sync body for DO_Operator.
        /// </summary>
        private async Task<string> JSONSyncroOperator()
        {
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_Operator));
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat + @"""}";
        }

        /// <summary>
        /// Sync body for DO_Unit.
        /// </summary>
        private async Task<string> JSONSyncroUnit()
        {
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_Unit));
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat + @"""}";
        }

        /// <summary>
        /// Sync body for DO_ItemStyle.
        /// </summary>
        private async Task<string> JSONSyncroItemStyle()
        {
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_ItemStyle));
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat + @"""}";
        }

        /// <summary>
        /// Sync body for DO_QuestionOption.
        /// </summary>
        private async Task<string> JSONSyncroQuestionOption()
        {
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_QuestionOption));
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat + @"""}";
        }

        /// <summary>
        /// Sync body for DO_QuestionGroup.
        /// </summary>
        private async Task<string> JSONSyncroQuestionGroup()
        {
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_QuestionGroup));
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat + @"""}";
        }

        /// <summary>
        /// Sync body for DO_QuestionGroupOption. Like the other question types, it is filtered by
        /// ChangedAt alone.
        /// </summary>
        private async Task<string> JSONSyncroQuestionGroupOption()
        {
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_QuestionGroupOption));
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat + @"""}";
        }

        /// <summary>
        /// Sync body for DO_Binary, sent to the library server. The DO_Binary master entry sends
        /// the empty object instead, so only the sync request narrows by ChangedAt.
        /// </summary>
        private async Task<string> JSONSyncroBinary()
        {
            // Reads the DO_Binary table in the local database, even though the rows come from the
            // library server.
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_Binary));
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat.ToString() + @"""}";
        }

        /// <summary>
        /// Sync body for DO_Template. It sends one StatusUid, the first of the two used by
        /// JSONFunctionStatusFilter, plus ChangedAt, so the sync request filters on fewer statuses
        /// than the master request for the same type.
        /// </summary>
        private async Task<string> JSONSyncroTemplate()
        {
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_Template));
            // The string literal already holds the status array, so only the timestamp is spliced
            // in.
            return @"{ ""StatusUids"": [""DB9DEC25-EB74-EA11-80F9-0050562E716F""],""ChangedAt"": """ + lastTimeSyncServerDateFormat.ToString() + @"""}";
        }

        /// <summary>
        /// Sync body for DO_TemplateZone, ChangedAt only.
        /// </summary>
        private async Task<string> JSONSyncroTemplateZone()
        {
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_TemplateZone));
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat.ToString() + @"""}";
        }

        /// <summary>
        /// Sync body for DO_TemplateBinary. The DO_Binary sync entry also names this type in
        /// BlockedByTypes.
        /// </summary>
        private async Task<string> JSONSyncroTemplateBinary()
        {
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_TemplateBinary));
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat.ToString() + @"""}";
        }

        /// <summary>
        /// Sync body for DO_TemplateItem.
        /// </summary>
        private async Task<string> JSONSyncroTemplateItem()
        {
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_TemplateItem));
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat.ToString() + @"""}";
        }

        /// <summary>
        /// Sync body for DO_TemplateHeaderItem.
        /// </summary>
        private async Task<string> JSONSyncroTemplateHeaderItem()
        {
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_TemplateHeaderItem));
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat.ToString() + @"""}";
        }

        /// <summary>
        /// Sync body for DO_ItemBinary. It is the third type the DO_Binary sync entry lists in
        /// BlockedByTypes.
        /// </summary>
        private async Task<string> JSONSyncroItemBinary()
        {
            string lastTimeSyncServerDateFormat = await GetLastChangedAt(typeof(DO_ItemBinary));
            return @"{ ""ChangedAt"": """ + lastTimeSyncServerDateFormat.ToString() + @"""}";
        }

        /// <summary>
        /// Returns the newest local ChangedAt for a type, reformatted to DateServerFormat, or the
        /// 1800-01-01 default. It opens its connection through DatabaseManager on every call rather
        /// than keeping one. Every body delegate that sends ChangedAt depends on it.
        /// </summary>
        private async Task<string> GetLastChangedAt(Type masterType)
        {
            // The table name comes from the CLR type's short Name, so each class passed here needs
            // a local table of exactly that name. MAX over an empty table gives SQL NULL, which
            // the whitespace check below treats like an empty string.
            string lastTimeSync = await DatabaseManager.GetDBConnection(this.DBName).ExecuteScalarAsync<string>("SELECT MAX(ChangedAt) FROM " + masterType.Name);
            // Always evaluates to 1800-01-01 00:00:00.000. It is computed before the branches so
            // that both the empty case and the unparseable case return the same value.
            string defaultSync = new DateTime(1800, 01, 01, 00, 00, 00).ToString(this.DateServerFormat, CultureInfo.InvariantCulture);
            // Three outcomes follow: no value gives the default; a parseable value is rewritten in
            // DateServerFormat; anything else also gives the default. For example, a stored
            // 1800-01-01T00:00:00.5 parses and comes back as 1800-01-01 00:00:00.500, padding
            // milliseconds to three digits.
            if (string.IsNullOrWhiteSpace(lastTimeSync))
                return defaultSync;
            else if (DateTime.TryParse(lastTimeSync, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime lastSyncDateTime))
                return lastSyncDateTime.ToString(DateServerFormat, CultureInfo.InvariantCulture);
            else
                return defaultSync;
        }

        /// <summary>
        /// Nothing to release: the class keeps only two strings and obtains a fresh connection in
        /// each GetLastChangedAt call instead of holding one.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
