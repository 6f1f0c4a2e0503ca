// Issue 9: fill a checklist with every item type, attach documents, finish and send it (each job from the start).
using System;
using System.Linq;
using System.Threading.Tasks;
using SmartCheck.Common;
using SmartCheck.Features.ListadoCheckList;
using SmartCheck.Features.ListadoZonas;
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

        /// <summary>Login and download, zone "Warehouse A", its templates tab, tap the template, confirm: the checklist page, loaded.</summary>
        static async Task<TemplateCheckListViewModel> OpenNewChecklistAsync()
        {
            await StartLogInAndDownloadAsync();
            Page.DialogHandler = d => true;
            await WaitUntil(() => OnScreen is ListadoZonasView z && ((ListadoZonasViewModel)z.BindingContext).ZonasList?.Count > 0, what: "zones");
            await OnMain(() => ((ListadoZonasViewModel)OnScreen.BindingContext).SelectedZoneCommand.Execute(((ListadoZonasViewModel)OnScreen.BindingContext).ZonasList.First(z => z.ZoneUid == Zone)));
            await WaitUntil(() => Shell.Current.CurrentState.Location.OriginalString.Contains("EnCurso"), what: "in-progress list");
            await OnMain(() => Shell.Current.GoToAsync("//ContentApp/ListChecklistPlantillas/Plantillas"));
            await WaitUntil(() => OnScreen is ListadoCheckListView && Find<CollectionView>("CheckListTemplates").ItemViews.Count > 0, what: "templates");
            await OnMain(() => Tap(Find<CollectionView>("CheckListTemplates").ItemViews.First(v => ((VDO_Checklist)v.BindingContext).TemplateUid == Template)));
            await WaitUntil(() => OnScreen is TemplateCheckListView p && ((TemplateCheckListViewModel)p.BindingContext).ListItemsChecklist?.LastOrDefault() is VDO_ChecklistEnd, what: "the checklist loaded");
            return (TemplateCheckListViewModel)OnScreen.BindingContext;
        }

        /// <summary>Taps a view (its tap recognizers and those of its tap behaviours).</summary>
        static void Tap(View view)
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(view);
        }

        [Fact]
        public Task Job1_a_new_checklist_shows_the_header_items_then_the_items_in_order_and_the_end_row_last() => Run(Job1);

        static async Task Job1()
        {
            var vm = await OpenNewChecklistAsync();
            var names = vm.ListItemsChecklist.Select(i => i.ItemName).ToList();

            Assert.Equal(new[] { "Inspector name", "Inspection date", "Ambient temperature", "Relative humidity", "Read the safety procedure before starting", "Authorised visit" }, names.Take(6));
            Assert.Equal(new[] { "General condition", "Observations", "Fridge temperature" }, names.Skip(6).Take(3));
            Assert.IsType<VDO_ChecklistEnd>(vm.ListItemsChecklist.Last());
            Assert.Equal("Daily safety inspection", vm.ChecklistName);
            var report = await GlobalKeys.ReportsDatabase.FindAsync<DO_Report>(Shared.Instance.VDOTemplateSelected.ReportUid);
            Assert.Equal("93BAEF72-93D9-EB11-80FB-0050562E716F", report.StatusUid);
        }
    }
}
