using System;
using System.Threading.Tasks;
using SmartCheck.Common;
using SmartCheck.Models.DAOs;
using Xamarin.Forms;

namespace SmartCheck.Services.QR_Reader
{
    public static class QR_Reader_Template
    {
        /// <summary>
        /// Reads a QR code, uses its text as a TemplateUid, and opens that template's checklist in
        /// its zone. Each failure shows its own alert, and exceptions are only logged.
        /// </summary>
        public static async Task Load_TemplateFromQR()
        {
            try
            {
                /* Leemos el codigo QR si hemos obtenido acceso a la camara */
                (QR_Reader.QRResultRead result, string readQR) readQR = await QR_Reader.ReadQR();
                if (readQR.result == QR_Reader.QRResultRead.Correct && !string.IsNullOrEmpty(readQR.readQR))
                {
                    /* Obtenemos la plantilla de la base de datos desde su TemplateUid */
                    var template = await DAO_Template.GetChecklistByTemplateUid(readQR.readQR);
                    if (template != null)
                    {
                        /* Lo guardamos en una variable global y generamos un nuevo Uid para empezar a rellenar el reporte  */
                        Shared.Instance.VDOTemplateSelected = template;
                        // Each scan gives the selected template a fresh upper-case Uid, so filling
                        // starts a new report. The shared object itself is changed.
                        Shared.Instance.VDOTemplateSelected.ReportUid = Guid.NewGuid().ToString().ToUpper();

                        //En caso que la plantilla no tuviera zona
                        var zone = await DAO_Zone.GetZoneByTemplateUid(Shared.Instance.VDOTemplateSelected?.TemplateUid);
                        // Without a zone there is no navigation and the reading error alert is
                        // shown, although the template is already selected.
                        if (zone != null)
                        {
                            Shared.Instance.ZoneSelected = zone;
                            // Absolute route, with the navigation animation turned off.
                            await Shell.Current.GoToAsync("//ContentApp/ChecklistTemplates/TemplateChecklist", false);
                        }
                        else
                        {
                            QR_Reader.DisplayAlertErrorOnReadingQR();
                        }
                    }
                    else
                    {
                        QR_Reader.DisplayAlertNoDBOnReadingQR();
                    }
                }
                else
                {
                    // A correct read with empty text, or any other result, shows no alert.
                    switch (readQR.result)
                    {
                        case QR_Reader.QRResultRead.ErrorNoCameraPermission:
                            QR_Reader.DisplayAlertErrorQR_NoPermissions();
                            break;
                        case QR_Reader.QRResultRead.Error:
                            QR_Reader.DisplayAlertErrorOnReadingQR();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
