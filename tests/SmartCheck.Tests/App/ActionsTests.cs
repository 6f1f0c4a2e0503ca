// The actions list and the action page (each job from the start, through the launcher).
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using SmartCheck.Common;
using SmartCheck.Controls;
using SmartCheck.Features.Acciones;
using SmartCheck.Features.DocumentsPopup;
using SmartCheck.Features.ListadoAcciones;
using SmartCheck.Features.ListadoCheckList;
using SmartCheck.Features.ListadoZonas;
using SmartCheck.Features.TemplateCheckList;
using SmartCheck.Models;
using SmartCheck.Models.DOs;
using SmartCheck.Models.VDOs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static SmartCheck.Tests.App.AppHarness;

namespace SmartCheck.Tests.App
{
    [Collection("App")]
    public class ActionsTests
    {
        /// <summary>
        /// Uid of the seeded action on the list; server rows of that action carry it as ReportUid.
        /// </summary>
        const string GuardRail = "AC000000-0000-4000-8000-000000000001";
        /// <summary>
        /// Template item uids whose answers hold the action's name and its state.
        /// </summary>
        const string NameItem = "CC79E7F2-A3E4-4597-AE15-A0CB32ECBC10", StateItem = "D44BAA48-BC5E-49B2-801C-5803733AE1BF";
        /// <summary>
        /// State values, compared with the StateItem answer and with the list's State.
        /// </summary>
        const string Executing = "93BAEF72-93D9-EB11-80FB-0050562E716F", Closed = "209104F5-FB85-EA11-80F9-0050562E716F";

        /// <summary>Taps a view (its first tap recognizer, as the app's TapAnimCommandBehavior adds one).</summary>
        static void Tap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);

        /// <summary>Logs in, downloads, opens the flyout's "Actions" and waits for the list with its cards.</summary>
        static async Task<ListadoAccionesView> OpenActionsList()
        {
            await StartLogInAndDownloadAsync();
            await OnMain(() =>
            {
                // No flyout is rendered, so the test builds one menu entry from the Shell's item
                // template itself and binds it to the first Shell item to reach the "Actions"
                // entry.
                var menu = (View)Shell.Current.ItemTemplate.CreateContent();
                menu.BindingContext = Shell.Current.Items[0];
                Tap(menu.Descendants().OfType<ShellMenuItem>().First(i => i.TextItem == "Actions"));
            });
            // The ?. makes a list that is not loaded yet count as not ready, so the wait only ends
            // once at least one card exists.
            await WaitUntil(() => OnScreen is ListadoAccionesView page && page.ViewModel.ActionsList?.Count > 0, what: "the actions list");
            return (ListadoAccionesView)OnScreen;
        }

        /// <summary>Taps the first card of the list and waits for the action page with the action loaded.</summary>
        static async Task<ActionView> OpenFirstAction(ListadoAccionesView list)
        {
            // Tap uses First(), so the first Frame of the first card must carry a tap recognizer,
            // else this throws instead of opening the action.
            await OnMain(() => Tap(list.FindByName<CollectionView>("ListViewActions").ItemViews[0].Descendants().OfType<Frame>().First()));
            await WaitUntil(() => OnScreen is ActionView page && page.ViewModel.ActionName != null, what: "the action page");
            return (ActionView)OnScreen;
        }

        /// <summary>
        /// Matches the button by its visible text; no button with that text throws
        /// InvalidOperationException.
        /// </summary>
        static Task Press(Page page, string text) => OnMain(() => page.Descendants().OfType<Button>().First(b => b.Text == text).SendClicked());

        /// <summary>What the server stand-in keeps: a row of one of its tables (files in its data folder beside the app's;
        /// null while the server is writing the file).</summary>
        static JsonObject ServerRow(string table, Func<JsonObject, bool> match)
        {
            // The server folder is a sibling of the data folder: with DataFolder at /x/app, table
            // DO_Report is read from /x/server/DO_Report.json.
            var file = Path.Combine(Path.GetDirectoryName(DataFolder), "server", table + ".json");
            // A missing file (an IOException) or a half-written one (a JsonException) gives null,
            // like a missing row, so the callers' polling just tries again.
            try { return JsonNode.Parse(File.ReadAllText(file)).AsArray().OfType<JsonObject>().FirstOrDefault(match); }
            catch (Exception e) when (e is IOException || e is System.Text.Json.JsonException) { return null; }
        }

        /// <summary>
        /// The answer stored on the server for one item of the GuardRail action, or null while
        /// there is no such row or no AnswerValue.
        /// </summary>
        static string ServerAnswer(string templateItemUid) =>
            ServerRow("DO_ReportItem", r => (string)r["ReportUid"] == GuardRail && (string)r["TemplateItemUid"] == templateItemUid)?["AnswerValue"]?.ToString();

        /// <summary>Waits until the app has sent the action and cleared it from its write database.</summary>
        static async Task Sent(Func<bool> onServer, string actionUid = GuardRail)
        {
            // The server side comes first, because the app removes the action from its write
            // database only after sending it.
            await WaitUntil(onServer, what: "the action on the server");
            // Polls at most 200 times with 50 ms pauses (about 10 s plus lookup time), then
            // returns without failing even if the row is still there.
            for (int i = 0; i < 200 && await GlobalKeys.ReportsDatabase.FindAsync<DO_Report>(actionUid) != null; i++) await Task.Delay(50);
        }

        /// <summary>
        /// Null when no popup is open or when the top popup is of another type.
        /// </summary>
        static DocumentsListPopup Popup() => PopupNavigation.Instance.PopupStack.LastOrDefault() as DocumentsListPopup;

        /// <summary>
        /// Flattens the labels of all cards in order, so the first card's labels come first:
        /// texts[0..2] are its name, executor and responsible, and texts[3] is its date.
        /// </summary>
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
            // The card's cached image must have a source set.
            Assert.NotNull(await OnMain(() => page.FindByName<CollectionView>("ListViewActions").ItemViews[0].Descendants().OfType<CachedImage>().First().Source));

            BoxFilterText name = null, responsible = null, executor = null;
            await OnMain(() =>
            {
                // The filter button reveals the filter boxes; they are then read in page order as
                // name, responsible and executor.
                Tap(page.FindByName<View>("FilterActionButton"));
                Assert.True(page.ViewModel.AreFiltersVisible);
                var boxes = page.Descendants().OfType<BoxFilterText>().ToArray();
                (name, responsible, executor) = (boxes[0], boxes[1], boxes[2]);
            });
            // Focus, text, then unfocus, as a user would, so that handlers tied to focus changes
            // run too; the count is read after the UI work has finished.
            async Task<int> Type(BoxFilterText box, string text)
            {
                await OnMain(() => { var entry = box.Descendants().OfType<Entry>().First(); entry.Focus(); entry.Text = text; entry.Unfocus(); });
                return page.ViewModel.ActionsList.Count;
            }
            async Task<int> Clear(View filter)
            {
                // Each filter clears itself through its own CloseImage.
                await OnMain(() => Tap(filter.FindByName<View>("CloseImage")));
                return page.ViewModel.ActionsList.Count;
            }
            async Task<int> Pick(string pickerName, DateTime date)
            {
                await OnMain(() => { var picker = page.FindByName<View>(pickerName).Descendants().OfType<DatePicker>().First(); picker.Focus(); picker.Date = date; picker.Unfocus(); });
                return page.ViewModel.ActionsList.Count;
            }

            // The same box is retyped: "guard" keeps the one action, "chair" replaces it and
            // matches none, and clearing brings it back.
            Assert.Equal((1, 0, 1), (await Type(name, "guard"), await Type(name, "chair"), await Clear(name)));
            // The responsible filter "ines" stays active while the executor filter goes to
            // "nobody" and back, so the filters combine.
            Assert.Equal((1, 0, 1), (await Type(responsible, "ines"), await Type(executor, "nobody"), await Clear(executor)));
            // The first date keeps the action, the second hides it, and clearing that second
            // picker shows it again.
            Assert.Equal((1, 0, 1), (await Pick("EDES_Picker", new DateTime(2026, 1, 15)), await Pick("SDES_Picker", new DateTime(2026, 1, 20)), await Clear(page.FindByName<View>("SDES_Picker"))));
            Assert.Equal(0, await Pick("SDE_Picker", new DateTime(2026, 1, 1))); // no execution date yet
        }
    
        [Fact]
        public Task An_action_opened_from_the_list_is_edited_and_saved_cancelled_and_deleted() => Run(EditAction);

        static async Task EditAction()
        {
            var list = await OpenActionsList();
            var page = await OpenFirstAction(list);
            // The seeded action's values as the page loads them.
            Assert.Equal(("Repair guard rail", "Ines Inspector", "Maintenance team", new DateTime(2026, 2, 1)),
                (page.ViewModel.ActionName, page.ViewModel.Responsible, page.ViewModel.Executor, page.ViewModel.ActionEstimatedDate));
            // No name: refused with an alert, nothing sent, still on the page.
            await OnMain(() => page.Descendants().OfType<Entry>().First().Text = "");
            await Press(page, "Guardar");
            // The alert's text, and the name on the server still the old one, show that the save
            // was refused before anything was sent.
            Assert.Equal(("You must enter the action name", "Repair guard rail"), (Page.Dialogs.Last().Message, ServerAnswer(NameItem)));
            Assert.IsType<ActionView>(OnScreen);
            await OnMain(() =>
            {
                // Entries in page order are name, responsible and executor; the editor is the
                // description; the two date pickers come in page order.
                var entries = page.Descendants().OfType<Entry>().ToArray();
                (entries[0].Text, entries[1].Text, entries[2].Text) = ("Repair guard rail today", "Ana Boss", "Welders");
                page.Descendants().OfType<Editor>().First().Text = "Weld the rail";
                var dates = page.Descendants().OfType<DatePicker>().ToArray();
                (dates[0].Date, dates[1].Date) = (new DateTime(2026, 3, 1), new DateTime(2026, 3, 5));
                // The state is chosen by the image button whose CommandParameter is the state uid.
                page.Descendants().OfType<ImageButton>().First(b => (string)b.CommandParameter == Executing).SendClicked();
            });
            await Press(page, "Guardar");
            await Sent(() => ServerAnswer(NameItem) == "Repair guard rail today");
            // Answers of the description, the two dates, executor, responsible and state items.
            // Answers that look like dates are cut to their first ten characters, e.g.
            // "2026-03-01T00:00:00" gives "2026-03-01", while "Welders" stays as it is. A missing
            // answer would throw at a.Length.
            Assert.Equal(new[] { "Weld the rail", "2026-03-01", "2026-03-05", "Welders", "Ana Boss", Executing },
                new[] { "DB2FD5DF-2F66-4F04-92B1-171D5BCA44DC", "C02244EF-1FA8-4C5A-A53D-E82EE8B5C9D3", "45BD6B96-FF85-4A9B-9C8A-92EAB8C8986A",
                    "9544A27D-DCE2-4B80-82B6-624E042F5667", "D6A6312A-D0AB-43AE-AFDB-817EA179ABBA", StateItem }.Select(ServerAnswer).Select(a => a.Length > 10 && a[4] == '-' ? a.Substring(0, 10) : a));
            // After saving, the page returns to the same list instance, which must show the new
            // name on its first card.
            await WaitUntil(() => OnScreen is ListadoAccionesView && list.ViewModel.ActionsList?.FirstOrDefault()?.ActionName == "Repair guard rail today", what: "the list with the saved name");

            // Cancel: the typed name is dropped (the view model's cancel closes the action: state Closed).
            page = await OpenFirstAction(list);
            await OnMain(() => page.Descendants().OfType<Entry>().First().Text = "Something else");
            await Press(page, "Cancelar");
            await Sent(() => ServerAnswer(StateItem) == Closed);
            await WaitUntil(() => OnScreen is ListadoAccionesView && list.ViewModel.ActionsList?.FirstOrDefault()?.State == Closed, what: "the list after cancel");
            // The name typed before cancelling reached neither the server nor the list.
            Assert.Equal(("Repair guard rail today", "Repair guard rail today"), (ServerAnswer(NameItem), list.ViewModel.ActionsList[0].ActionName));

            // Delete, confirmed: gone from the list, disabled on the server.
            page = await OpenFirstAction(list);
            // Confirms only the dialog with this message; any other dialog gets false.
            Page.DialogHandler = d => d.Message == "Delete action";
            await Press(page, "Eliminar");
            await WaitUntil(() => OnScreen is ListadoAccionesView && list.ViewModel.ActionsList?.Count == 0, what: "the empty list after delete");
            // A missing row or a missing Enabled field gives null, not false, so the wait goes on
            // until the server row is disabled.
            await WaitUntil(() => ServerRow("DO_Report", r => (string)r["ReportUid"] == GuardRail)?["Enabled"]?.GetValue<bool>() == false, what: "the action disabled on the server");
        }
    
        [Fact]
        public Task An_action_is_created_from_a_checklist_items_documents_popup_and_back_returns_to_the_checklist() => Run(ActionFromChecklist);

        static async Task ActionFromChecklist()
        {
            // Zone "Warehouse A", its templates, "Daily safety inspection", confirmed; its first options item answered.
            await ChecklistTests.OpenNewChecklistAsync();
            // Confirms the creation prompt that the checklist flow shows.
            Page.DialogHandler = d => d.Message == "Create Report";
            var checklist = (TemplateCheckListView)OnScreen;
            var item = ((TemplateCheckListViewModel)checklist.BindingContext).ListItemsChecklist.OfType<VDO_ChecklistItemOptions>().First();
            // The option is set before the command runs, so the command sees the selection.
            await OnMain(() => { item.SelectedOption = item.ItemsOptions[0]; return item.OptionSelectedCommand.ExecuteAsync(null); });

            // The item's documents popup, its "action" icon: a new action of that checklist.
            await OnMain(() => item.AgregateDocumentsCommand.Execute(null));
            await WaitUntil(() => Popup() != null, what: "the documents popup");
            await OnMain(() => Tap(Popup().FindByName<View>("action")));
            await WaitUntil(() => OnScreen is ActionView, what: "the action page");
            var page = (ActionView)OnScreen;
            // A new action from a checklist takes its zone (with the separator) and template as
            // titles and cannot be deleted yet.
            Assert.Equal(("Warehouse A > ", "Daily safety inspection", false), (page.ViewModel.ActionTitleZone, page.ViewModel.ActionTitleTemplate, page.ViewModel.CanDelete));
            await OnMain(() => page.Descendants().OfType<Entry>().First().Text = "Fix the fridge door");
            await Press(page, "Guardar");

            // Saved and sent; back on the same checklist with the item's popup open again.
            await WaitUntil(() => OnScreen == checklist && Popup() != null, what: "the checklist and its popup again");
            // The item's local row links it to the action just created; that uid is then used both
            // on the server and for the local clean-up check.
            var actionUid = (await GlobalKeys.ReportsDatabase.FindAsync<DO_ReportItem>(item.ReportItemUid)).ActionUid;
            await Sent(() => ServerRow("DO_Report", r => (string)r["ReportUid"] == actionUid)?["ReportName"]?.ToString() == "Fix the fridge door", actionUid);

            // The icon now opens that action; the back key returns to the checklist.
            await OnMain(() => Tap(Popup().FindByName<View>("action")));
            await WaitUntil(() => OnScreen is ActionView && page.ViewModel.ActionName == "Fix the fridge door", what: "the saved action");
            // True means the app handled the back key itself, so the activity would not end.
            await OnMain(() => Assert.True(Application.Current.MainPage.SendBackButtonPressed()));
            await WaitUntil(() => OnScreen == checklist, what: "back on the checklist");
        }
    
        [Fact]
        public Task An_actions_documents_are_opened_and_a_photo_is_attached() => Run(ActionDocuments);

        static async Task ActionDocuments()
        {
            var page = await OpenFirstAction(await OpenActionsList());
            // The documents button is found by its command, since it has no text.
            await OnMain(() => page.Descendants().OfType<ImageButton>().First(b => b.Command == page.ViewModel.AgregateDocumentsCommand).SendClicked());
            // The seeded action has exactly one document, a photo.
            await WaitUntil(() => Popup()?.FindByName<CollectionView>("DocumentsList").ItemViews.Count == 1, what: "the documents popup with the action's photo");
            var popup = Popup();
            await OnMain(() => Tap(popup.FindByName<CollectionView>("DocumentsList").ItemViews[0]));
            // Opening a document may go through Browser or Launcher, so both records are searched.
            await WaitUntil(() => Browser.Opened.Concat(Launcher.Opened).Any(f => f.Contains("E9000000-0000-4000-8000-000000000004")), what: "the photo opened");

            Plugin.Media.CrossMedia.Current.Camera = () => File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
            await OnMain(() => Tap(popup.FindByName<View>("takePhoto")));
            // The new photo is added to the open popup's list next to the existing document.
            await WaitUntil(() => popup.FindByName<CollectionView>("DocumentsList").ItemViews.Count == 2, what: "the photo taken");
            await OnMain(() => popup.FindByName<Button>("closeButton").SendClicked());
            await WaitUntil(() => Popup() == null, what: "the popup closed");
            await Press(page, "Guardar");
            // The photo is uploaded with the save as a binary row of the action named Foto.jpg.
            await Sent(() => ServerRow("DO_ReportBinary", r => (string)r["ReportUid"] == GuardRail && (string)r["ReportBinaryName"] == "Foto.jpg") != null);
            var binaryUid = (string)ServerRow("DO_ReportBinary", r => (string)r["ReportBinaryName"] == "Foto.jpg")["BinaryUid"];
            // The file of the photo's content is stored under files, named by the row's BinaryUid.
            await WaitUntil(() => File.Exists(Path.Combine(Path.GetDirectoryName(DataFolder), "server", "files", binaryUid)), what: "the photo's bytes on the server");
        }
    }
}
