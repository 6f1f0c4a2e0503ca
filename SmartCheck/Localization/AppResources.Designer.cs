namespace SmartCheck.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Build.Tasks.StronglyTypedResourceBuilder", "15.1.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class AppResources_fr {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources_fr() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SmartCheck.Localization.AppResources.fr", typeof(AppResources_fr).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string QR {
            get {
                return ResourceManager.GetString("QR", resourceCulture);
            }
        }
        
        internal static string txt_Accept {
            get {
                return ResourceManager.GetString("txt_Accept", resourceCulture);
            }
        }
        
        internal static string txt_Action {
            get {
                return ResourceManager.GetString("txt_Action", resourceCulture);
            }
        }
        
        internal static string txt_ActionCompleted {
            get {
                return ResourceManager.GetString("txt_ActionCompleted", resourceCulture);
            }
        }
        
        internal static string txt_Actions {
            get {
                return ResourceManager.GetString("txt_Actions", resourceCulture);
            }
        }
        
        internal static string txt_Alert {
            get {
                return ResourceManager.GetString("txt_Alert", resourceCulture);
            }
        }
        
        internal static string txt_androidPermissionCamera {
            get {
                return ResourceManager.GetString("txt_androidPermissionCamera", resourceCulture);
            }
        }
        
        internal static string txt_androidPermissionFiles {
            get {
                return ResourceManager.GetString("txt_androidPermissionFiles", resourceCulture);
            }
        }
        
        internal static string txt_AttachmentDocs {
            get {
                return ResourceManager.GetString("txt_AttachmentDocs", resourceCulture);
            }
        }
        
        internal static string txt_Attention {
            get {
                return ResourceManager.GetString("txt_Attention", resourceCulture);
            }
        }
        
        internal static string txt_Cancel {
            get {
                return ResourceManager.GetString("txt_Cancel", resourceCulture);
            }
        }
        
        internal static string txt_CancelRetry {
            get {
                return ResourceManager.GetString("txt_CancelRetry", resourceCulture);
            }
        }
        
        internal static string txt_ChecklistEndingError {
            get {
                return ResourceManager.GetString("txt_ChecklistEndingError", resourceCulture);
            }
        }
        
        internal static string txt_ChecklistNotSaved {
            get {
                return ResourceManager.GetString("txt_ChecklistNotSaved", resourceCulture);
            }
        }
        
        internal static string txt_Clear {
            get {
                return ResourceManager.GetString("txt_Clear", resourceCulture);
            }
        }
        
        internal static string txt_Close {
            get {
                return ResourceManager.GetString("txt_Close", resourceCulture);
            }
        }
        
        internal static string txt_ConfirmDeleteChecklist {
            get {
                return ResourceManager.GetString("txt_ConfirmDeleteChecklist", resourceCulture);
            }
        }
        
        internal static string txt_CreateQR {
            get {
                return ResourceManager.GetString("txt_CreateQR", resourceCulture);
            }
        }
        
        internal static string txt_CreateReport {
            get {
                return ResourceManager.GetString("txt_CreateReport", resourceCulture);
            }
        }
        
        internal static string txt_Creator {
            get {
                return ResourceManager.GetString("txt_Creator", resourceCulture);
            }
        }
        
        internal static string txt_Delete {
            get {
                return ResourceManager.GetString("txt_Delete", resourceCulture);
            }
        }
        
        internal static string txt_DeleteAction {
            get {
                return ResourceManager.GetString("txt_DeleteAction", resourceCulture);
            }
        }
        
        internal static string txt_DeleteChecklistNotFound {
            get {
                return ResourceManager.GetString("txt_DeleteChecklistNotFound", resourceCulture);
            }
        }
        
        internal static string txt_DeleteDocument {
            get {
                return ResourceManager.GetString("txt_DeleteDocument", resourceCulture);
            }
        }
        
        internal static string txt_Description {
            get {
                return ResourceManager.GetString("txt_Description", resourceCulture);
            }
        }
        
        internal static string txt_Disconect {
            get {
                return ResourceManager.GetString("txt_Disconect", resourceCulture);
            }
        }
        
        internal static string txt_DownloadAllPhotos {
            get {
                return ResourceManager.GetString("txt_DownloadAllPhotos", resourceCulture);
            }
        }
        
        internal static string txt_Downloading {
            get {
                return ResourceManager.GetString("txt_Downloading", resourceCulture);
            }
        }
        
        internal static string txt_DownloadOffline {
            get {
                return ResourceManager.GetString("txt_DownloadOffline", resourceCulture);
            }
        }
        
        internal static string txt_DownloadOnline {
            get {
                return ResourceManager.GetString("txt_DownloadOnline", resourceCulture);
            }
        }
        
        internal static string txt_DownloadPhotos {
            get {
                return ResourceManager.GetString("txt_DownloadPhotos", resourceCulture);
            }
        }
        
        internal static string txt_DownloadPhotosCompleted {
            get {
                return ResourceManager.GetString("txt_DownloadPhotosCompleted", resourceCulture);
            }
        }
        
        internal static string txt_DownloadPhotosPopup {
            get {
                return ResourceManager.GetString("txt_DownloadPhotosPopup", resourceCulture);
            }
        }
        
        internal static string txt_DownloadPhotosPopupTemplate {
            get {
                return ResourceManager.GetString("txt_DownloadPhotosPopupTemplate", resourceCulture);
            }
        }
        
        internal static string txt_DownloadPhotosPopupZone {
            get {
                return ResourceManager.GetString("txt_DownloadPhotosPopupZone", resourceCulture);
            }
        }
        
        internal static string txt_DownloadPhotosTemplate {
            get {
                return ResourceManager.GetString("txt_DownloadPhotosTemplate", resourceCulture);
            }
        }
        
        internal static string txt_DownloadPhotosZone {
            get {
                return ResourceManager.GetString("txt_DownloadPhotosZone", resourceCulture);
            }
        }
        
        internal static string txt_EmptyAttachmentDocs {
            get {
                return ResourceManager.GetString("txt_EmptyAttachmentDocs", resourceCulture);
            }
        }
        
        internal static string txt_EmptyListActions {
            get {
                return ResourceManager.GetString("txt_EmptyListActions", resourceCulture);
            }
        }
        
        internal static string txt_EmptyListDocuments {
            get {
                return ResourceManager.GetString("txt_EmptyListDocuments", resourceCulture);
            }
        }
        
        internal static string txt_EmptyTextToReveryPassError {
            get {
                return ResourceManager.GetString("txt_EmptyTextToReveryPassError", resourceCulture);
            }
        }
        
        internal static string txt_EmptyViewInProgress {
            get {
                return ResourceManager.GetString("txt_EmptyViewInProgress", resourceCulture);
            }
        }
        
        internal static string txt_EmptyViewPeriodic {
            get {
                return ResourceManager.GetString("txt_EmptyViewPeriodic", resourceCulture);
            }
        }
        
        internal static string txt_EmptyViewSended {
            get {
                return ResourceManager.GetString("txt_EmptyViewSended", resourceCulture);
            }
        }
        
        internal static string txt_EmptyViewTemplates {
            get {
                return ResourceManager.GetString("txt_EmptyViewTemplates", resourceCulture);
            }
        }
        
        internal static string txt_EmptyViewZones {
            get {
                return ResourceManager.GetString("txt_EmptyViewZones", resourceCulture);
            }
        }
        
        internal static string txt_EndDate {
            get {
                return ResourceManager.GetString("txt_EndDate", resourceCulture);
            }
        }
        
        internal static string txt_ErroDeletingChecklist {
            get {
                return ResourceManager.GetString("txt_ErroDeletingChecklist", resourceCulture);
            }
        }
        
        internal static string txt_Error {
            get {
                return ResourceManager.GetString("txt_Error", resourceCulture);
            }
        }
        
        internal static string txt_Error_Adding_Watermark {
            get {
                return ResourceManager.GetString("txt_Error_Adding_Watermark", resourceCulture);
            }
        }
        
        internal static string txt_Error_No_Code {
            get {
                return ResourceManager.GetString("txt_Error_No_Code", resourceCulture);
            }
        }
        
        internal static string txt_Error_No_GPS {
            get {
                return ResourceManager.GetString("txt_Error_No_GPS", resourceCulture);
            }
        }
        
        internal static string txt_ErrorClosingAction {
            get {
                return ResourceManager.GetString("txt_ErrorClosingAction", resourceCulture);
            }
        }
        
        internal static string txt_ErrorDeletingAction {
            get {
                return ResourceManager.GetString("txt_ErrorDeletingAction", resourceCulture);
            }
        }
        
        internal static string txt_ErrorDownloading {
            get {
                return ResourceManager.GetString("txt_ErrorDownloading", resourceCulture);
            }
        }
        
        internal static string txt_ErrorDownloadPhotosPopup {
            get {
                return ResourceManager.GetString("txt_ErrorDownloadPhotosPopup", resourceCulture);
            }
        }
        
        internal static string txt_ErrorDownloadPhotosPopupTemplate {
            get {
                return ResourceManager.GetString("txt_ErrorDownloadPhotosPopupTemplate", resourceCulture);
            }
        }
        
        internal static string txt_ErrorDownloadPhotosPopupZone {
            get {
                return ResourceManager.GetString("txt_ErrorDownloadPhotosPopupZone", resourceCulture);
            }
        }
        
        internal static string txt_ErrorFileIsAdded {
            get {
                return ResourceManager.GetString("txt_ErrorFileIsAdded", resourceCulture);
            }
        }
        
        internal static string txt_ErrorFileSizeIsTooMuch {
            get {
                return ResourceManager.GetString("txt_ErrorFileSizeIsTooMuch", resourceCulture);
            }
        }
        
        internal static string txt_ErrorLoadingAction {
            get {
                return ResourceManager.GetString("txt_ErrorLoadingAction", resourceCulture);
            }
        }
        
        internal static string txt_ErrorLoadingActionDB {
            get {
                return ResourceManager.GetString("txt_ErrorLoadingActionDB", resourceCulture);
            }
        }
        
        internal static string txt_ErrorLoadingImage {
            get {
                return ResourceManager.GetString("txt_ErrorLoadingImage", resourceCulture);
            }
        }
        
        internal static string txt_ErrorQRTypeIsDifferent1 {
            get {
                return ResourceManager.GetString("txt_ErrorQRTypeIsDifferent1", resourceCulture);
            }
        }
        
        internal static string txt_ErrorQRTypeIsDifferent2 {
            get {
                return ResourceManager.GetString("txt_ErrorQRTypeIsDifferent2", resourceCulture);
            }
        }
        
        internal static string txt_ErrorReadingQR {
            get {
                return ResourceManager.GetString("txt_ErrorReadingQR", resourceCulture);
            }
        }
        
        internal static string txt_ErrorReadingQRNoDB {
            get {
                return ResourceManager.GetString("txt_ErrorReadingQRNoDB", resourceCulture);
            }
        }
        
        internal static string txt_ErrorSavingAction {
            get {
                return ResourceManager.GetString("txt_ErrorSavingAction", resourceCulture);
            }
        }
        
        internal static string txt_ErrorSyncNoInternet {
            get {
                return ResourceManager.GetString("txt_ErrorSyncNoInternet", resourceCulture);
            }
        }
        
        internal static string txt_ErrorTakingFile {
            get {
                return ResourceManager.GetString("txt_ErrorTakingFile", resourceCulture);
            }
        }
        
        internal static string txt_ErrorTakingPhoto {
            get {
                return ResourceManager.GetString("txt_ErrorTakingPhoto", resourceCulture);
            }
        }
        
        internal static string txt_EstimatedDate {
            get {
                return ResourceManager.GetString("txt_EstimatedDate", resourceCulture);
            }
        }
        
        internal static string txt_EstimatedDateListAction {
            get {
                return ResourceManager.GetString("txt_EstimatedDateListAction", resourceCulture);
            }
        }
        
        internal static string txt_EstimatedEndDate {
            get {
                return ResourceManager.GetString("txt_EstimatedEndDate", resourceCulture);
            }
        }
        
        internal static string txt_EstimatedStartDate {
            get {
                return ResourceManager.GetString("txt_EstimatedStartDate", resourceCulture);
            }
        }
        
        internal static string txt_ExecutionDate {
            get {
                return ResourceManager.GetString("txt_ExecutionDate", resourceCulture);
            }
        }
        
        internal static string txt_ExecutionDateListAction {
            get {
                return ResourceManager.GetString("txt_ExecutionDateListAction", resourceCulture);
            }
        }
        
        internal static string txt_ExecutionEndDate {
            get {
                return ResourceManager.GetString("txt_ExecutionEndDate", resourceCulture);
            }
        }
        
        internal static string txt_ExecutionStartDate {
            get {
                return ResourceManager.GetString("txt_ExecutionStartDate", resourceCulture);
            }
        }
        
        internal static string txt_Executor {
            get {
                return ResourceManager.GetString("txt_Executor", resourceCulture);
            }
        }
        
        internal static string txt_ExpiredSession {
            get {
                return ResourceManager.GetString("txt_ExpiredSession", resourceCulture);
            }
        }
        
        internal static string txt_FiltersTitle {
            get {
                return ResourceManager.GetString("txt_FiltersTitle", resourceCulture);
            }
        }
        
        internal static string txt_Finish {
            get {
                return ResourceManager.GetString("txt_Finish", resourceCulture);
            }
        }
        
        internal static string txt_Finished {
            get {
                return ResourceManager.GetString("txt_Finished", resourceCulture);
            }
        }
        
        internal static string txt_FirstLoginOfflineError {
            get {
                return ResourceManager.GetString("txt_FirstLoginOfflineError", resourceCulture);
            }
        }
        
        internal static string txt_FirstValue {
            get {
                return ResourceManager.GetString("txt_FirstValue", resourceCulture);
            }
        }
        
        internal static string txt_FirstValueChecklist {
            get {
                return ResourceManager.GetString("txt_FirstValueChecklist", resourceCulture);
            }
        }
        
        internal static string txt_ForceUpdateNewVersion {
            get {
                return ResourceManager.GetString("txt_ForceUpdateNewVersion", resourceCulture);
            }
        }
        
        internal static string txt_Information {
            get {
                return ResourceManager.GetString("txt_Information", resourceCulture);
            }
        }
        
        internal static string txt_InformationDownloadPhotos {
            get {
                return ResourceManager.GetString("txt_InformationDownloadPhotos", resourceCulture);
            }
        }
        
        internal static string txt_InformationOfflineOnline {
            get {
                return ResourceManager.GetString("txt_InformationOfflineOnline", resourceCulture);
            }
        }
        
        internal static string txt_InfoUser {
            get {
                return ResourceManager.GetString("txt_InfoUser", resourceCulture);
            }
        }
        
        internal static string txt_InProgress {
            get {
                return ResourceManager.GetString("txt_InProgress", resourceCulture);
            }
        }
        
        internal static string txt_InternetConnectionIssues {
            get {
                return ResourceManager.GetString("txt_InternetConnectionIssues", resourceCulture);
            }
        }
        
        internal static string txt_InvalidNumericRange {
            get {
                return ResourceManager.GetString("txt_InvalidNumericRange", resourceCulture);
            }
        }
        
        internal static string txt_Login {
            get {
                return ResourceManager.GetString("txt_Login", resourceCulture);
            }
        }
        
        internal static string txt_LoginDownloadPhotosDisabled {
            get {
                return ResourceManager.GetString("txt_LoginDownloadPhotosDisabled", resourceCulture);
            }
        }
        
        internal static string txt_LoginDownloadPhotosEnabled {
            get {
                return ResourceManager.GetString("txt_LoginDownloadPhotosEnabled", resourceCulture);
            }
        }
        
        internal static string txt_LoginError {
            get {
                return ResourceManager.GetString("txt_LoginError", resourceCulture);
            }
        }
        
        internal static string txt_LoginErrorIn {
            get {
                return ResourceManager.GetString("txt_LoginErrorIn", resourceCulture);
            }
        }
        
        internal static string txt_LoginExpiredError {
            get {
                return ResourceManager.GetString("txt_LoginExpiredError", resourceCulture);
            }
        }
        
        internal static string txt_Logout {
            get {
                return ResourceManager.GetString("txt_Logout", resourceCulture);
            }
        }
        
        internal static string txt_MessageDeleteDataLastUser {
            get {
                return ResourceManager.GetString("txt_MessageDeleteDataLastUser", resourceCulture);
            }
        }
        
        internal static string txt_MigrateVersion {
            get {
                return ResourceManager.GetString("txt_MigrateVersion", resourceCulture);
            }
        }
        
        internal static string txt_NestedReport {
            get {
                return ResourceManager.GetString("txt_NestedReport", resourceCulture);
            }
        }
        
        internal static string txt_NewVersionAvailable {
            get {
                return ResourceManager.GetString("txt_NewVersionAvailable", resourceCulture);
            }
        }
        
        internal static string txt_NoCameraAvailable {
            get {
                return ResourceManager.GetString("txt_NoCameraAvailable", resourceCulture);
            }
        }
        
        internal static string txt_NoDownloadOffline {
            get {
                return ResourceManager.GetString("txt_NoDownloadOffline", resourceCulture);
            }
        }
        
        internal static string txt_NoInternetChange {
            get {
                return ResourceManager.GetString("txt_NoInternetChange", resourceCulture);
            }
        }
        
        internal static string txt_NoInternetError {
            get {
                return ResourceManager.GetString("txt_NoInternetError", resourceCulture);
            }
        }
        
        internal static string txt_NoVersion {
            get {
                return ResourceManager.GetString("txt_NoVersion", resourceCulture);
            }
        }
        
        internal static string txt_ObligatoryActionNameNotAnswered {
            get {
                return ResourceManager.GetString("txt_ObligatoryActionNameNotAnswered", resourceCulture);
            }
        }
        
        internal static string txt_ObligatoryQuestionNotAnswered {
            get {
                return ResourceManager.GetString("txt_ObligatoryQuestionNotAnswered", resourceCulture);
            }
        }
        
        internal static string txt_ObligatorySignatureFields {
            get {
                return ResourceManager.GetString("txt_ObligatorySignatureFields", resourceCulture);
            }
        }
        
        internal static string txt_OfflineMode {
            get {
                return ResourceManager.GetString("txt_OfflineMode", resourceCulture);
            }
        }
        
        internal static string txt_OnlineMode {
            get {
                return ResourceManager.GetString("txt_OnlineMode", resourceCulture);
            }
        }
        
        internal static string txt_Open {
            get {
                return ResourceManager.GetString("txt_Open", resourceCulture);
            }
        }
        
        internal static string txt_OpenWith {
            get {
                return ResourceManager.GetString("txt_OpenWith", resourceCulture);
            }
        }
        
        internal static string txt_Options {
            get {
                return ResourceManager.GetString("txt_Options", resourceCulture);
            }
        }
        
        internal static string txt_Password {
            get {
                return ResourceManager.GetString("txt_Password", resourceCulture);
            }
        }
        
        internal static string txt_Periodic {
            get {
                return ResourceManager.GetString("txt_Periodic", resourceCulture);
            }
        }
        
        internal static string txt_PlaceholderCommentary {
            get {
                return ResourceManager.GetString("txt_PlaceholderCommentary", resourceCulture);
            }
        }
        
        internal static string txt_QRGenerationError {
            get {
                return ResourceManager.GetString("txt_QRGenerationError", resourceCulture);
            }
        }
        
        internal static string txt_QRGenerationOk {
            get {
                return ResourceManager.GetString("txt_QRGenerationOk", resourceCulture);
            }
        }
        
        internal static string txt_RecoverPasswordConnectivity {
            get {
                return ResourceManager.GetString("txt_RecoverPasswordConnectivity", resourceCulture);
            }
        }
        
        internal static string txt_RecoverPasswordRequestError {
            get {
                return ResourceManager.GetString("txt_RecoverPasswordRequestError", resourceCulture);
            }
        }
        
        internal static string txt_RecoverPasswordRequestSend {
            get {
                return ResourceManager.GetString("txt_RecoverPasswordRequestSend", resourceCulture);
            }
        }
        
        internal static string txt_ResetPassword {
            get {
                return ResourceManager.GetString("txt_ResetPassword", resourceCulture);
            }
        }
        
        internal static string txt_ResetPasswordTitle {
            get {
                return ResourceManager.GetString("txt_ResetPasswordTitle", resourceCulture);
            }
        }
        
        internal static string txt_Responsible {
            get {
                return ResourceManager.GetString("txt_Responsible", resourceCulture);
            }
        }
        
        internal static string txt_Retry {
            get {
                return ResourceManager.GetString("txt_Retry", resourceCulture);
            }
        }
        
        internal static string txt_RetrySendChecklist {
            get {
                return ResourceManager.GetString("txt_RetrySendChecklist", resourceCulture);
            }
        }
        
        internal static string txt_Return {
            get {
                return ResourceManager.GetString("txt_Return", resourceCulture);
            }
        }
        
        internal static string txt_Save {
            get {
                return ResourceManager.GetString("txt_Save", resourceCulture);
            }
        }
        
        internal static string txt_SelectFile {
            get {
                return ResourceManager.GetString("txt_SelectFile", resourceCulture);
            }
        }
        
        internal static string txt_SendChecklist {
            get {
                return ResourceManager.GetString("txt_SendChecklist", resourceCulture);
            }
        }
        
        internal static string txt_Sended {
            get {
                return ResourceManager.GetString("txt_Sended", resourceCulture);
            }
        }
        
        internal static string txt_SignAboveTheLine {
            get {
                return ResourceManager.GetString("txt_SignAboveTheLine", resourceCulture);
            }
        }
        
        internal static string txt_SignatureTitle {
            get {
                return ResourceManager.GetString("txt_SignatureTitle", resourceCulture);
            }
        }
        
        internal static string txt_SignerName {
            get {
                return ResourceManager.GetString("txt_SignerName", resourceCulture);
            }
        }
        
        internal static string txt_Start {
            get {
                return ResourceManager.GetString("txt_Start", resourceCulture);
            }
        }
        
        internal static string txt_StartDate {
            get {
                return ResourceManager.GetString("txt_StartDate", resourceCulture);
            }
        }
        
        internal static string txt_State {
            get {
                return ResourceManager.GetString("txt_State", resourceCulture);
            }
        }
        
        internal static string txt_Templates {
            get {
                return ResourceManager.GetString("txt_Templates", resourceCulture);
            }
        }
        
        internal static string txt_TitleChecklistPopupDocumentList {
            get {
                return ResourceManager.GetString("txt_TitleChecklistPopupDocumentList", resourceCulture);
            }
        }
        
        internal static string txt_TitleCommentary {
            get {
                return ResourceManager.GetString("txt_TitleCommentary", resourceCulture);
            }
        }
        
        internal static string txt_TitleDateListActions {
            get {
                return ResourceManager.GetString("txt_TitleDateListActions", resourceCulture);
            }
        }
        
        internal static string txt_TitleIdListActions {
            get {
                return ResourceManager.GetString("txt_TitleIdListActions", resourceCulture);
            }
        }
        
        internal static string txt_TitleNameListActions {
            get {
                return ResourceManager.GetString("txt_TitleNameListActions", resourceCulture);
            }
        }
        
        internal static string txt_User {
            get {
                return ResourceManager.GetString("txt_User", resourceCulture);
            }
        }
        
        internal static string txt_UserNoPermission {
            get {
                return ResourceManager.GetString("txt_UserNoPermission", resourceCulture);
            }
        }
        
        internal static string txt_UserOrPassEmpty {
            get {
                return ResourceManager.GetString("txt_UserOrPassEmpty", resourceCulture);
            }
        }
        
        internal static string txt_UserOrPassError {
            get {
                return ResourceManager.GetString("txt_UserOrPassError", resourceCulture);
            }
        }
        
        internal static string txt_Version {
            get {
                return ResourceManager.GetString("txt_Version", resourceCulture);
            }
        }
        
        internal static string txt_VersionCheckError {
            get {
                return ResourceManager.GetString("txt_VersionCheckError", resourceCulture);
            }
        }
        
        internal static string txt_Zones {
            get {
                return ResourceManager.GetString("txt_Zones", resourceCulture);
            }
        }
        
        internal static string typeNumeric {
            get {
                return ResourceManager.GetString("typeNumeric", resourceCulture);
            }
        }
        
        internal static string typeTexto {
            get {
                return ResourceManager.GetString("typeTexto", resourceCulture);
            }
        }
    }
}
