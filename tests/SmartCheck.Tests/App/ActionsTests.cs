// Issue 10: the actions list and the action page (each job from the start, through the launcher).
using System;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using SmartCheck.Controls;
using SmartCheck.Features.Acciones;
using SmartCheck.Features.ListadoAcciones;
using Xamarin.Forms;
using Xunit;
using static SmartCheck.Tests.App.AppHarness;

namespace SmartCheck.Tests.App
{
    [Collection("App")]
    public class ActionsTests
    {
        const string GuardRail = "AC000000-0000-4000-8000-000000000001";

        /// <summary>Taps a view (its first tap recognizer, as the app's TapAnimCommandBehavior adds one).</summary>
        static void Tap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);

        /// <summary>Logs in, downloads, opens the flyout's "Actions" and waits for the list with its cards.</summary>
        static async Task<ListadoAccionesView> OpenActionsList()
        {
            await StartLogInAndDownloadAsync();
            await OnMain(() =>
            {
                var menu = (View)Shell.Current.ItemTemplate.CreateContent();
                menu.BindingContext = Shell.Current.Items[0];
                Tap(menu.Descendants().OfType<ShellMenuItem>().First(i => i.TextItem == "Actions"));
            });
            await WaitUntil(() => OnScreen is ListadoAccionesView page && page.ViewModel.ActionsList?.Count > 0, what: "the actions list");
            return (ListadoAccionesView)OnScreen;
        }

        static string[] CardTexts(Page page) =>
            page.FindByName<CollectionView>("ListViewActions").ItemViews.SelectMany(v => v.Descendants()).OfType<Label>().Select(l => l.Text).ToArray();

        [Fact]
        public Task Actions_list_shows_the_users_actions_as_cards_and_the_filters_narrow_it() => Run(ActionsList);

        static async Task ActionsList()
        {
            var page = await OpenActionsList();
            var texts = await OnMain(() => CardTexts(page));
            Assert.Equal(new[] { "Repair guard rail", "Executor: Maintenance team", "Responsible: Ines Inspector" }, texts.Take(3));
            Assert.Contains("2026", texts[3]);
            Assert.NotNull(await OnMain(() => page.FindByName<CollectionView>("ListViewActions").ItemViews[0].Descendants().OfType<CachedImage>().First().Source));

            BoxFilterText name = null, responsible = null, executor = null;
            await OnMain(() =>
            {
                Tap(page.FindByName<View>("FilterActionButton"));
                Assert.True(page.ViewModel.AreFiltersVisible);
                var boxes = page.Descendants().OfType<BoxFilterText>().ToArray();
                (name, responsible, executor) = (boxes[0], boxes[1], boxes[2]);
            });
            async Task<int> Type(BoxFilterText box, string text)
            {
                await OnMain(() => { var entry = box.Descendants().OfType<Entry>().First(); entry.Focus(); entry.Text = text; entry.Unfocus(); });
                return page.ViewModel.ActionsList.Count;
            }
            async Task<int> Clear(View filter)
            {
                await OnMain(() => Tap(filter.FindByName<View>("CloseImage")));
                return page.ViewModel.ActionsList.Count;
            }
            async Task<int> Pick(string pickerName, DateTime date)
            {
                await OnMain(() => { var picker = page.FindByName<View>(pickerName).Descendants().OfType<DatePicker>().First(); picker.Focus(); picker.Date = date; picker.Unfocus(); });
                return page.ViewModel.ActionsList.Count;
            }

            Assert.Equal((1, 0, 1), (await Type(name, "guard"), await Type(name, "chair"), await Clear(name)));
            Assert.Equal((1, 0, 1), (await Type(responsible, "ines"), await Type(executor, "nobody"), await Clear(executor)));
            Assert.Equal((1, 0, 1), (await Pick("EDES_Picker", new DateTime(2026, 1, 15)), await Pick("SDES_Picker", new DateTime(2026, 1, 20)), await Clear(page.FindByName<View>("SDES_Picker"))));
            Assert.Equal(0, await Pick("SDE_Picker", new DateTime(2026, 1, 1))); // no execution date yet
        }
    }
}
