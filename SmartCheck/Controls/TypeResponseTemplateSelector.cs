/*
 * Chooses the DataTemplate a Xamarin.Forms items view uses for each checklist element by testing
 * the element's runtime type against a fixed series of checklist item, header item, info and end
 * types. Each match returns one of the template properties, which the code that creates this
 * selector sets. Anything that matches none of the tests, null included, gets the Grupo template.
 */
using SmartCheck.Models.VDOs;
using Xamarin.Forms;

namespace SmartCheck.Controls
{
    public class TypeResponseTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each property starts out null. If one is never assigned, the method returns null for the
        /// element types it serves.
        /// </summary>
        public DataTemplate ResponseTexto { get; set; }
        public DataTemplate ResponseNumerica { get; set; }
        public DataTemplate ResponseNumericaRango { get; set; }
        public DataTemplate ResponseFecha { get; set; }
        public DataTemplate ResponseHora { get; set; }
        public DataTemplate ResponseTresBotones { get; set; }
        public DataTemplate ResponseDosBotones { get; set; }
        public DataTemplate ResponseOpcionesPicker { get; set; }
        public DataTemplate ResponseTextoCabecera { get; set; }
        public DataTemplate ResponseNumericaCabecera { get; set; }
        public DataTemplate ResponseFechaCabecera { get; set; }
        public DataTemplate Grupo { get; set; }
        public DataTemplate Info { get; set; }
        public DataTemplate ResponseInfoCabecera { get; set; }
        public DataTemplate ResponseOpcionesPickerCabecera { get; set; }
        public DataTemplate ResponseNumericaRangoCabecera { get; set; }
        public DataTemplate ResponseDosBotonesCabecera { get; set; }
        public DataTemplate ResponseTresBotonesCabecera { get; set; }
        public DataTemplate ResponsePhoto { get; set; }
        public DataTemplate ResponseSignature { get; set; }

        public DataTemplate EndChecklist { get; set; }
        /// <summary>
        /// The `is` tests also match derived types, and the first test that matches decides the
        /// template. A type must therefore be tested before any base type it derives from, or the
        /// base type's template would be returned instead.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object elem, BindableObject container)
        {

            // Answer item types come first: text, numeric, numeric range, date, time, button
            // options, picker options, photo and signature.
            if (elem is VDO_ChecklistItemString)
            {
                return ResponseTexto;

            }
            if (elem is VDO_ChecklistItemNumeric)
            {

                return ResponseNumerica;
            }
            if (elem is VDO_ChecklistItemNumericRange)
            {

                return ResponseNumericaRango;
            }
            if (elem is VDO_ChecklistItemDateTime)
            {
                return ResponseFecha;
            }
            if (elem is VDO_ChecklistItemTime)
            {
                return ResponseHora;
            }
            if (elem is VDO_ChecklistItemOptionsThreeButtons)
            {
                return ResponseTresBotones;
            }
            if (elem is VDO_ChecklistItemOptionsTwoButtons)
            {
                return ResponseDosBotones;
            }
            // This test comes after the two- and three-button tests. If those types derive from
            // VDO_ChecklistItemOptions, they still receive their own button templates and not the
            // picker.
            if (elem is VDO_ChecklistItemOptions)
            {
                return ResponseOpcionesPicker;
            }
            if (elem is VDO_ChecklistItemPhoto)
            {
                return ResponsePhoto;
            }
            if (elem is VDO_ChecklistItemSignature)
            {
                return ResponseSignature;
            }


            // Header items come next. They map to the Cabecera variants of the answer templates,
            // plus a header info template.
            if (elem is VDO_ChecklistHeaderItemNumeric)
            {

                return ResponseNumericaCabecera;
            }
            if (elem is VDO_ChecklistHeaderItemString)
            {

                return ResponseTextoCabecera;
            }
            if (elem is VDO_ChecklistHeaderDate)
            {

                return ResponseFechaCabecera;
            }
            if (elem is VDO_ChecklistHeaderItemOptions)
            {
                return ResponseOpcionesPickerCabecera;
            }
            if (elem is VDO_ChecklistHeaderItemInfo)
            {
                return ResponseInfoCabecera;
            }
            if (elem is VDO_ChecklistHeaderItemNumericRange)
            {
                return ResponseNumericaRangoCabecera;
            }
            if (elem is VDO_ChecklistHeaderItemOptionsThreeButtons)
            {
                return ResponseTresBotonesCabecera;
            }
            if (elem is VDO_ChecklistHeaderItemOptionsTwoButtons)
            {
                return ResponseDosBotonesCabecera;
            }
            // Plain info items are tested only after every header type. The header info type gets
            // ResponseInfoCabecera even if it derives from VDO_ChecklistItemInfo.
            if (elem is VDO_ChecklistItemInfo)
            {
                return Info;
            }

            if (elem is VDO_ChecklistEnd)
            {
                return EndChecklist;
            }

            // This is the fallback for group rows and for any unrecognised element. For example, a
            // null element fails every `is` test and ends up here.
            return Grupo;
        }
    }

}
