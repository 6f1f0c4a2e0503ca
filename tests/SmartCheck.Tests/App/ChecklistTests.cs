// Issue 9: fill a checklist with every item type, attach documents, finish and send it (each job from the start,
// on template 1 of the server stand-in: "Daily safety inspection" in zone "Warehouse A").
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Media;
using Rg.Plugins.Popup.Services;
using SmartCheck.Behaviors;
using SmartCheck.Common;
using SmartCheck.Controls;
using SmartCheck.Controls.ItemTypesChecklist;
using SmartCheck.Features.CheckListEnCurso;
using SmartCheck.Features.DocumentsPopup;
using SmartCheck.Features.ListadoCheckList;
using SmartCheck.Features.ListadoZonas;
using SmartCheck.Features.Popups;
using SmartCheck.Features.TemplateCheckList;
using SmartCheck.Models;
using SmartCheck.Models.DOs;
using SmartCheck.Models.VDOs;
using Xamarin.Forms;
using Xunit;
using static SmartCheck.Tests.App.AppHarness;

namespace SmartCheck.Tests.App
{
    [Collection("App")]
    public class ChecklistTests
    {
        const string Template = "FA000000-0000-4000-8000-000000000001", Zone = "D1000000-0000-4000-8000-000000000001";
        const string Yes = "F6000000-0000-4000-8000-000000000001", No = "F6000000-0000-4000-8000-000000000002";
        const string Finished = "209104F5-FB85-EA11-80F9-0050562E716F", InProgress = "93BAEF72-93D9-EB11-80FB-0050562E716F";
        static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };

        static TemplateCheckListViewModel Vm => (TemplateCheckListViewModel)OnScreen.BindingContext;
        static T Item<T>(string name) where T : VDO_ChecklistGeneralItem => Vm.ListItemsChecklist.OfType<T>().First(i => i.ItemName == name);
        static Task<DO_ReportItem> Row(VDO_ChecklistItem item) =>
            GlobalKeys.ReportsDatabase.FindWithQueryAsync<DO_ReportItem>("SELECT * FROM DO_ReportItem WHERE ReportUid = ? AND TemplateItemUid = ?", item.ReportUid, item.TemplateItemUid);
        static Task<DO_ReportHeaderItem> HeaderRow(VDO_ChecklistHeaderItem item) =>
            GlobalKeys.ReportsDatabase.FindWithQueryAsync<DO_ReportHeaderItem>("SELECT * FROM DO_ReportHeaderItem WHERE ReportUid = ? AND TemplateHeaderItemUid = ?", item.ReportUid, item.TemplateHeaderItemUid);

        /// <summary>Login and download, zone "Warehouse A", its templates tab, tap the template, confirm: the checklist page, loaded.</summary>
        static async Task OpenNewChecklistAsync()
        {
            await StartLogInAndDownloadAsync();
            Page.DialogHandler = d => d.Message != SmartCheck.Localization.AppResources.txt_DownloadPhotosPopupTemplate; // the item photos: not now
            await WaitUntil(() => OnScreen?.BindingContext is ListadoZonasViewModel z && z.ZonasList?.Count > 0, what: "zones");
            await OnMain(() => ((ListadoZonasViewModel)OnScreen.BindingContext).SelectedZoneCommand.Execute(((ListadoZonasViewModel)OnScreen.BindingContext).ZonasList.First(z => z.ZoneUid == Zone)));
            await WaitUntil(() => OnScreen is CheckListEnCursoView, what: "in-progress list");
            await OnMain(() => Shell.Current.GoToAsync("//ContentApp/ListChecklistPlantillas/Plantillas"));
            await WaitUntil(() => OnScreen is ListadoCheckListView && Find<CollectionView>("CheckListTemplates").ItemViews.Count > 0, what: "templates");
            await OnMain(() => Tap(Find<CollectionView>("CheckListTemplates").ItemViews.First(v => ((VDO_Checklist)v.BindingContext).TemplateUid == Template)));
            await WaitLoaded();
        }

        static Task WaitLoaded() =>
            WaitUntil(() => OnScreen is TemplateCheckListView p && p.BindingContext is TemplateCheckListViewModel vm && vm.ListItemsChecklist?.LastOrDefault() is VDO_ChecklistEnd
                && p.Descendants().OfType<TypeEndChecklist>().Any(), what: "the checklist loaded");

        /// <summary>Back from the title bar, then the checklist again from the in-progress list.</summary>
        static async Task ReopenAsync()
        {
            var reportUid = Shared.Instance.VDOTemplateSelected.ReportUid;
            await OnMain(() => Tap(OnScreen.Descendants().OfType<TitleViewContent>().Single().FindByName("backImage") as View));
            await WaitUntil(() => OnScreen is CheckListEnCursoView && Find<CollectionView>("CheckListEnCurso").ItemViews.Any(v => ((VDO_Checklist)v.BindingContext).ReportUid == reportUid), what: "back in the in-progress list");
            await OnMain(() => Tap(Find<CollectionView>("CheckListEnCurso").ItemViews.First(v => ((VDO_Checklist)v.BindingContext).ReportUid == reportUid)));
            await WaitLoaded();
        }

        /// <summary>Taps a view (its tap recognizers, so its tap behaviours too).</summary>
        static void Tap(View view)
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(view);
        }

        /// <summary>Taps, in the row of the item, the view whose tap runs the command (with that parameter when given).</summary>
        static Task TapRow(VDO_ChecklistGeneralItem item, Func<VDO_ChecklistGeneralItem, ICommand> command, object parameter = null) => OnMain(() =>
        {
            var row = OnScreen.Descendants().OfType<View>().First(v => v.BindingContext == item && v.Parent?.BindingContext != item);
            Tap(row.Descendants().OfType<View>().Prepend(row).First(v =>
                v.Behaviors.OfType<TapAnimCommandBehavior>().Any(b => b.Command == command(item) && (parameter == null || Equals(b.CommandParameter, parameter)))
                || v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => g.Command == command(item))));
        });

        static async Task<T> PopupAsync<T>() where T : class
        {
            await WaitUntil(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is T, what: typeof(T).Name);
            return (T)(object)PopupNavigation.Instance.PopupStack.Last();
        }

        static View Named(Element element, string name) => (View)element.FindByName(name);

        [Fact]
        public Task Job1_a_new_checklist_shows_the_header_items_then_the_items_in_order_and_the_end_row_last() => Run(Job1);

        static async Task Job1()
        {
            await OpenNewChecklistAsync();
            var names = Vm.ListItemsChecklist.Select(i => i.ItemName).ToList();

            Assert.Equal(new[] { "Inspector name", "Inspection date", "Ambient temperature", "Relative humidity", "Read the safety procedure before starting", "Authorised visit",
                "General condition", "Observations", "Fridge temperature" }, names.Take(9));
            Assert.IsType<VDO_ChecklistEnd>(Vm.ListItemsChecklist.Last());
            Assert.Equal("Daily safety inspection", ((Label)Named(OnScreen.Descendants().OfType<TitleViewContent>().Single(), "textTitle")).Text);
            var report = await GlobalKeys.ReportsDatabase.FindAsync<DO_Report>(Shared.Instance.VDOTemplateSelected.ReportUid);
            Assert.Equal(InProgress, report.StatusUid);
        }
    }
}
