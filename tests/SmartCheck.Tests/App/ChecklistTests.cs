// Fill a checklist with every item type, attach documents, finish and send it (each job from the start,
// on template 1 of the server stand-in: "Daily safety inspection" in zone "Warehouse A").
using System;
using System.Globalization;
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
    /// <summary>
    /// Joins the App collection, which runs without parallelism because each scenario changes
    /// process-wide environment variables. Each Fact passes a static Job to Run, which executes it
    /// inside a fresh isolated app.
    /// </summary>
    [Collection("App")]
    public class ChecklistTests
    {
        /// <summary>
        /// Uids from the test server's data. They are only compared as strings, never parsed.
        /// </summary>
        const string Template = "FA000000-0000-4000-8000-000000000001", Zone = "D1000000-0000-4000-8000-000000000001";
        const string Yes = "F6000000-0000-4000-8000-000000000001", No = "F6000000-0000-4000-8000-000000000002";
        const string Finished = "209104F5-FB85-EA11-80F9-0050562E716F", InProgress = "93BAEF72-93D9-EB11-80FB-0050562E716F";
        /// <summary>
        /// The bytes the camera handler returns as a picture. The tests check only that a picture
        /// was stored, not its content.
        /// </summary>
        static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };

        /// <summary>
        /// Valid only while the checklist page is on screen; any other page gives a cast failure or
        /// a null reference.
        /// </summary>
        static TemplateCheckListViewModel Vm => (TemplateCheckListViewModel)OnScreen.BindingContext;
        /// <summary>
        /// Returns the first item of type T with that name and throws when there is none. Because
        /// of OfType, asking for a base type such as VDO_ChecklistItem matches any derived item
        /// type.
        /// </summary>
        static T Item<T>(string name) where T : VDO_ChecklistGeneralItem => Vm.ListItemsChecklist.OfType<T>().First(i => i.ItemName == name);
        /// <summary>
        /// Reads the stored answer row for one item of one report. FindWithQueryAsync gives null
        /// when no row exists, which the info-item check relies on.
        /// </summary>
        static Task<DO_ReportItem> Row(VDO_ChecklistItem item) =>
            GlobalKeys.ReportsDatabase.FindWithQueryAsync<DO_ReportItem>("SELECT * FROM DO_ReportItem WHERE ReportUid = ? AND TemplateItemUid = ?", item.ReportUid, item.TemplateItemUid);
        /// <summary>
        /// The header counterpart of Row, keyed by the template header item instead.
        /// </summary>
        static Task<DO_ReportHeaderItem> HeaderRow(VDO_ChecklistHeaderItem item) =>
            GlobalKeys.ReportsDatabase.FindWithQueryAsync<DO_ReportHeaderItem>("SELECT * FROM DO_ReportHeaderItem WHERE ReportUid = ? AND TemplateHeaderItemUid = ?", item.ReportUid, item.TemplateHeaderItemUid);

        /// <summary>Login and download, zone "Warehouse A", its templates tab, tap the template, confirm: the checklist page, loaded.</summary>
        internal static async Task OpenNewChecklistAsync()
        {
            await StartLogInAndDownloadAsync();
            // Every dialog is answered with whether its message differs from the photo-download
            // question, so that question gets false and every other dialog, including
            // confirmations, gets true.
            Page.DialogHandler = d => d.Message != SmartCheck.Localization.AppResources.txt_DownloadPhotosPopupTemplate; // the item photos: not now
            await WaitUntil(() => OnScreen?.BindingContext is ListadoZonasViewModel z && z.ZonasList?.Count > 0, what: "zones");
            // Selects the zone by running the view model's own command with the zone object taken
            // from its list.
            await OnMain(() => ((ListadoZonasViewModel)OnScreen.BindingContext).SelectedZoneCommand.Execute(((ListadoZonasViewModel)OnScreen.BindingContext).ZonasList.First(z => z.ZoneUid == Zone)));
            await WaitUntil(() => OnScreen is CheckListEnCursoView, what: "in-progress list");
            // Navigates the shell to the templates tab by route.
            await OnMain(() => Shell.Current.GoToAsync("//ContentApp/ListChecklistPlantillas/Plantillas"));
            // Waits for rendered item views, not just data, because the tap below needs a view to
            // fire its gesture on.
            await WaitUntil(() => OnScreen is ListadoCheckListView && Find<CollectionView>("CheckListTemplates").ItemViews.Count > 0, what: "templates");
            // Taps the row whose bound checklist has the wanted template uid.
            await OnMain(() => Tap(Find<CollectionView>("CheckListTemplates").ItemViews.First(v => ((VDO_Checklist)v.BindingContext).TemplateUid == Template)));
            await WaitLoaded();
        }

        /// <summary>
        /// Loaded means two things hold: the item list ends with the end marker, and the end-row
        /// control is already in the visual tree. Both the view model and the views are then ready.
        /// </summary>
        static Task WaitLoaded() =>
            WaitUntil(() => OnScreen is TemplateCheckListView p && p.BindingContext is TemplateCheckListViewModel vm && vm.ListItemsChecklist?.LastOrDefault() is VDO_ChecklistEnd
                && p.Descendants().OfType<TypeEndChecklist>().Any(), what: "the checklist loaded");

        /// <summary>Back from the title bar, then the checklist again from the in-progress list.</summary>
        static async Task ReopenAsync()
        {
            // Captured before leaving, so the same report can be found again in the in-progress
            // list.
            var reportUid = Shared.Instance.VDOTemplateSelected.ReportUid;
            // The back image sits in the title bar's content; tapping it fires its tap recognizers
            // as a user's tap would.
            await OnMain(() => Tap(OnScreen.Descendants().OfType<TitleViewContent>().Single().FindByName("backImage") as View));
            // Also waits until the report shows in the list, since the tap below needs its row
            // view.
            await WaitUntil(() => OnScreen is CheckListEnCursoView && Find<CollectionView>("CheckListEnCurso").ItemViews.Any(v => ((VDO_Checklist)v.BindingContext).ReportUid == reportUid), what: "back in the in-progress list");
            await OnMain(() => Tap(Find<CollectionView>("CheckListEnCurso").ItemViews.First(v => ((VDO_Checklist)v.BindingContext).ReportUid == reportUid)));
            await WaitLoaded();
        }

        /// <summary>Taps a view (its tap recognizers, so its tap behaviours too).</summary>
        static void Tap(View view)
        {
            // Copies the recognizers with ToList before firing them. A view without tap
            // recognizers does nothing.
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(view);
        }

        /// <summary>Taps, under the root, the view whose tap runs the command (with that parameter when given).</summary>
        static void TapCommand(Element root, ICommand command, object parameter = null) =>
            Tap(root.Descendants().OfType<View>().Prepend(root as View).First(v => v != null && (
                v.Behaviors.OfType<TapAnimCommandBehavior>().Any(b => b.Command == command && (parameter == null || Equals(b.CommandParameter, parameter)))
                || v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => g.Command == command))));

        /// <summary>The row (item control) that shows the item.</summary>
        static View RowOf(VDO_ChecklistGeneralItem item) => OnScreen.Descendants().OfType<ContentView>().First(v => v.BindingContext == item && v.GetType().Name.StartsWith("Type"));

        /// <summary>
        /// Finds the item's row control, the first ContentView bound to the item whose type name
        /// starts with "Type". Under it, including the row itself, it taps the first view wired to
        /// the command, either by a TapAnimCommandBehavior with a matching parameter or by a
        /// TapGestureRecognizer. When none matches, First throws.
        /// </summary>
        static Task TapRow(VDO_ChecklistGeneralItem item, Func<VDO_ChecklistGeneralItem, ICommand> command, object parameter = null) =>
            OnMain(() => TapCommand(RowOf(item), command(item), parameter));

        /// <summary>
        /// Waits until the top popup is a T. The cast goes through object because the stack's
        /// element type does not convert directly to an unrelated generic T.
        /// </summary>
        static async Task<T> PopupAsync<T>() where T : class
        {
            await WaitUntil(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is T, what: typeof(T).Name);
            return (T)(object)PopupNavigation.Instance.PopupStack.Last();
        }

        /// <summary>Taps a text item's answer, writes it in the question popup and saves it; waits until it is saved.</summary>
        static async Task AnswerTextAsync(VDO_ChecklistGeneralItem item, string answer)
        {
            // Text items come as header or body items; any other type fails the cast in the
            // selector.
            await TapRow(item, i => i is VDO_ChecklistItemString s ? s.WriteAnswerTextCommand : ((VDO_ChecklistHeaderItemString)i).WriteAnswerTextCommand);
            var popup = await PopupAsync<QuestionTextPopup>();
            // Sets the editor text and taps save in one main-thread step, so the popup saves the
            // typed answer.
            await OnMain(() => { ((Editor)popup.FindByName("editorAnswerText")).Text = answer; TapCommand(popup, popup.SaveCommand); });
            // Waits for both the answered flag and the end of report saving, so the next step
            // starts on settled state.
            await WaitUntil(() => item.IsAnswered && !Shared.Instance.IsBusyFromReportActions, what: "the answer " + answer);
        }

        /// <summary>
        /// Gives null when no element has that name, and throws when the element is not a View.
        /// </summary>
        static View Named(Element element, string name) => (View)element.FindByName(name);

        [Fact]
        public Task Job1_a_new_checklist_shows_the_header_items_then_the_items_in_order_and_the_end_row_last() => Run(Job1);

        static async Task Job1()
        {
            // Job1 opens a brand-new checklist and checks its item order, title and stored status.
            await OpenNewChecklistAsync();
            var names = Vm.ListItemsChecklist.Select(i => i.ItemName).ToList();

            // Header items come first, then the body items in template order; only the first nine
            // names are checked.
            Assert.Equal(new[] { "Inspector name", "Inspection date", "Ambient temperature", "Relative humidity", "Read the safety procedure before starting", "Authorised visit",
                "General condition", "Observations", "Fridge temperature" }, names.Take(9));
            Assert.IsType<VDO_ChecklistEnd>(Vm.ListItemsChecklist.Last());
            // The page title is read from the title bar's label, not from the view model.
            Assert.Equal("Daily safety inspection", ((Label)Named(OnScreen.Descendants().OfType<TitleViewContent>().Single(), "textTitle")).Text);
            var report = await GlobalKeys.ReportsDatabase.FindAsync<DO_Report>(Shared.Instance.VDOTemplateSelected.ReportUid);
            // Opening the template already stores a report, and its status is in progress.
            Assert.Equal(InProgress, report.StatusUid);
        }

        [Fact]
        public Task Job2_every_item_type_is_answered_saved_and_shown_again_on_reopening() => Run(Job2);

        static async Task Job2()
        {
            // Job2 answers each item type, checks the stored rows, then reopens the checklist to
            // check that every answer is shown again.
            await OpenNewChecklistAsync();
            // text (question popup), header and item
            await AnswerTextAsync(Item<VDO_ChecklistHeaderItemString>("Inspector name"), "An");
            await AnswerTextAsync(Item<VDO_ChecklistItemString>("Observations"), "All clean");
            // numeric (< 5 °C: 8 is wrong, red) and numeric range ([5, 10]: 7 is right, green); header numeric (< 35: 22, green), header range ([30, 70]: 85, red)
            var fridge = Item<VDO_ChecklistItemNumeric>("Fridge temperature");
            // Each range item's bounds come from the template, and the colour follows the value
            // typed.
            var gap = Item<VDO_ChecklistItemNumericRange>("Gap between guard and belt");
            var humidity = Item<VDO_ChecklistHeaderItemNumericRange>("Relative humidity");
            // Each value goes in as focus, text and unfocus, so the row sees the same focus
            // changes as when a user types and leaves the field.
            foreach (var (item, value) in new (VDO_ChecklistGeneralItem, string)[] { (fridge, "8"), (gap, "7"), (Item<VDO_ChecklistHeaderItemNumeric>("Ambient temperature"), "22"), (humidity, "85") })
                await OnMain(() => { var entry = RowOf(item).Descendants().OfType<Entry>().First(); entry.Focus(); entry.Text = value; entry.Unfocus(); });
            // The unit label joins the operator and the unit; Trim drops the surrounding spaces.
            Assert.Equal("< 5 °C", fridge.UnitOperand.Trim());
            // date and time: the picker, then its end
            var day = new DateTime(2026, 3, 14);
            // Date and time items each wrap a native picker, set below through the focus, value
            // and unfocus cycle.
            var date = Item<VDO_ChecklistItemDateTime>("Last maintenance date");
            var time = Item<VDO_ChecklistItemTime>("Start time of the check");
            await OnMain(() =>
            {
                // Both picker controls name their inner picker "datePicker", even the time one.
                var datePicker = (DatePicker)RowOf(date).Descendants().OfType<NDatePicker>().First().FindByName("datePicker");
                datePicker.Focus(); datePicker.Date = day; datePicker.Unfocus();
                var timePicker = (TimePicker)RowOf(time).Descendants().OfType<NTimePicker>().First().FindByName("datePicker");
                timePicker.Focus(); timePicker.Time = new TimeSpan(7, 45, 0); timePicker.Unfocus();
            });
            // two and three options, option picker
            var exit = Item<VDO_ChecklistItemOptionsTwoButtons>("Emergency exit clear");
            var extinguisher = Item<VDO_ChecklistItemOptionsThreeButtons>("Fire extinguisher in place");
            var guard = Item<VDO_ChecklistItemOptions>("Guard condition");
            // The parameter picks which button's behaviour to tap: Yes selects the first option.
            await TapRow(exit, i => exit.OptionSelectedCommand, Yes);
            // The three-button item is answered with its third option, matched by that option's
            // uid.
            await TapRow(extinguisher, i => extinguisher.OptionSelectedCommand, extinguisher.Option3.QuestionOptionUid);
            // The picker control's first Grid carries the tap that opens the PickerPopup.
            await OnMain(() => Tap(RowOf(guard).Descendants().OfType<ItemPickerControl>().First().Descendants().OfType<Grid>().First()));
            var picker = await PopupAsync<PickerPopup>();
            // Setting SelectedItem on the popup chooses the item's last option.
            await OnMain(() => picker.SelectedItem = guard.ItemsOptions.Last());
            // photo: take (camera stand-in), view, delete, take again
            var photo = Item<VDO_ChecklistItemPhoto>("Photo of the area");
            // The camera handler returns the Jpeg bytes, so a photo tap stores a picture without a
            // device camera.
            CrossMedia.Current.Camera = () => Jpeg;
            await TapRow(photo, i => photo.OnPhotoClicked);
            // A photo name appears once the picture is stored.
            await WaitUntil(() => photo.PhotoName != null && !Shared.Instance.IsBusyFromReportActions, what: "the photo");
            await TapRow(photo, i => photo.OnShowPhotoClicked);
            // The image viewer is closed on the main thread before the delete tap.
            await OnMain(async () => await PopupNavigation.Instance.RemovePageAsync(await PopupAsync<ImageViewerPopUp>()));
            await TapRow(photo, i => photo.OnDeleteClicked);
            // Deleting clears both the photo name and the answered flag.
            await WaitUntil(() => photo.PhotoName == null && !photo.IsAnswered && !Shared.Instance.IsBusyFromReportActions, what: "the photo deleted");
            await TapRow(photo, i => photo.OnPhotoClicked);
            await WaitUntil(() => photo.PhotoName != null && !Shared.Instance.IsBusyFromReportActions, what: "the photo again");
            // signature: sign in the popup, view, delete, sign again
            var signature = Item<VDO_ChecklistItemSignature>("Inspector signature");
            // Round 0 signs, views and deletes the signature; round 1 signs again and stops, so
            // the item ends up signed.
            for (int round = 0; round < 2; round++)
            {
                await TapRow(signature, i => signature.OnSignClicked);
                var pad = await PopupAsync<SingaturePopUp>();
                await OnMain(() =>
                {
                    // The pad's first Entry holds the signer's name, which becomes SignatureName
                    // after saving.
                    pad.Descendants().OfType<Entry>().First().Text = "Ana";
                    var view = (SignaturePad.Forms.SignaturePadView)pad.FindByName("signaturePad");
                    // Draws on the pad through the given points, so it has strokes to save.
                    view.Draw((0, 0), (20, 10), (40, 0));
                    TapCommand(pad, ((SignaturePopUpViewModel)pad.BindingContext).OnSaveClicked);
                });
                // The signature counts as saved when its name matches the one typed and no report
                // action is busy.
                await WaitUntil(() => signature.SignatureName == "Ana" && !Shared.Instance.IsBusyFromReportActions, what: "the signature");
                if (round == 1) break;
                await TapRow(signature, i => signature.OnShowSignatureClicked);
                await OnMain(async () => await PopupNavigation.Instance.RemovePageAsync(await PopupAsync<ImageViewerPopUp>()));
                await TapRow(signature, i => signature.OnDeleteClicked);
                await WaitUntil(() => signature.SignatureName == null && !Shared.Instance.IsBusyFromReportActions, what: "the signature deleted");
            }
            // Waits until the photo, picker and time answers are all in before checking the stored
            // rows.
            await WaitUntil(() => photo.PhotoName != null && guard.IsAnswered && time.IsAnswered, what: "all answered");

            // A fridge value of 8 is outside "< 5", so its text turns red.
            Assert.Equal(Color.Red, fridge.TextColor);
            // The order of these names fixes the indexes used below: 0 to 4 hold answer values, 5
            // to 7 option uids, 8 and 9 images.
            var rows = new[] { "Observations", "Fridge temperature", "Gap between guard and belt", "Last maintenance date", "Start time of the check",
                "Emergency exit clear", "Fire extinguisher in place", "Guard condition", "Photo of the area", "Inspector signature" };
            // All rows are read at once; Task.WhenAll keeps the results in the order of the names.
            var saved = await Task.WhenAll(rows.Select(n => Row(Item<VDO_ChecklistItem>(n))));
            // Numbers are stored as typed, while the date and the time are stored in fixed text
            // formats.
            Assert.Equal(new[] { "All clean", "8", "7", "2026-03-14 00:00:00.000", "07:45:00.000" }, saved.Take(5).Select(r => r.AnswerValue));
            // saved[1] is the fridge row; its score uid comes from the template's score for that
            // value.
            Assert.Equal("523BF0E7-EC74-EA11-80F9-0050562E716F", saved[1].ScoreUid);
            // For option items the stored value is the chosen option's uid, not an answer text.
            Assert.Equal(new[] { Yes, extinguisher.Option3.QuestionOptionUid, guard.ItemsOptions.Last().QuestionOptionUid }, saved.Skip(5).Take(3).Select(r => r.QuestionOptionUid));
            // The photo and signature rows point at an image row stored in DO_Binary.
            Assert.All(saved.Skip(8), r => Assert.NotNull(GlobalKeys.ReportsDatabase.FindAsync<DO_Binary>(r.ReportItemBinaryImageUid).Result));
            // the changed answer's ChangedAt is stored as a date, not as the phone's culture text
            await AnswerTextAsync(Item<VDO_ChecklistHeaderItemString>("Inspector name"), "Ana");
            // AnswerTextAsync returns at once here because the item was already answered, so this
            // wait checks the stored row for the new text.
            await WaitUntil(() => HeaderRow(Item<VDO_ChecklistHeaderItemString>("Inspector name")).Result.AnswerValue == "Ana", what: "the answer changed");
            var changedAt = await GlobalKeys.ReportsDatabase.ExecuteScalarAsync<string>("SELECT ChangedAt FROM DO_ReportHeaderItem WHERE ReportHeaderItemUid = ?", Item<VDO_ChecklistHeaderItemString>("Inspector name").ReportHeaderItemUid);
            // Parsing exactly with the invariant culture proves the column holds the fixed format
            // rather than culture-formatted text.
            Assert.True(DateTime.TryParseExact(changedAt, "yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out _), changedAt);
            // The humidity value of 85 lies above its range, so its indicator is red and it gets
            // the same score uid as the fridge.
            Assert.Equal((Color.Red, "523BF0E7-EC74-EA11-80F9-0050562E716F"), (humidity.RangeIndicator, (await HeaderRow(humidity)).ScoreUid));
            // An info item takes no answer, so it has no report row.
            Assert.Null(await Row(Item<VDO_ChecklistItemInfo>("Wear gloves in this area")));
            // A group item is rendered with the TypeGroup control.
            Assert.IsType<TypeGroup>(RowOf(Item<VDO_ChecklistItem>("General condition")));

            // Reopening builds the page again from the stored data, so the checks below read what
            // was saved.
            await ReopenAsync();
            // The header shows the changed answer, not the first one typed.
            Assert.Equal(("Ana", "All clean", "8", "7"), (Item<VDO_ChecklistHeaderItemString>("Inspector name").Answer, Item<VDO_ChecklistItemString>("Observations").Answer,
                Item<VDO_ChecklistItemNumeric>("Fridge temperature").Answer, Item<VDO_ChecklistItemNumericRange>("Gap between guard and belt").Answer));
            Assert.Equal(Color.Red, Item<VDO_ChecklistItemNumeric>("Fridge temperature").TextColor);
            Assert.Equal((Color.Green, Color.Red), (Item<VDO_ChecklistHeaderItemNumeric>("Ambient temperature").TextColor, Item<VDO_ChecklistHeaderItemNumericRange>("Relative humidity").RangeIndicator));
            // The time item keeps a full DateTime; only its time of day is compared.
            Assert.Equal((day, new TimeSpan(7, 45, 0)), (Item<VDO_ChecklistItemDateTime>("Last maintenance date").SelectedDate, Item<VDO_ChecklistItemTime>("Start time of the check").SelectedDate?.TimeOfDay));
            Assert.Equal((Yes, guard.ItemsOptions.Last().QuestionOptionName), (Item<VDO_ChecklistItemOptionsTwoButtons>("Emergency exit clear").AnswerOption, Item<VDO_ChecklistItemOptions>("Guard condition").SelectedOption?.QuestionOptionName));
            // The photo and signature items count as answered after the reopen.
            Assert.True(Item<VDO_ChecklistItemPhoto>("Photo of the area").IsAnswered && Item<VDO_ChecklistItemSignature>("Inspector signature").IsAnswered);
        }

        [Fact]
        public Task Job3_conditional_questions_first_value_and_score_colours_follow_the_answers() => Run(Job3);

        static async Task Job3()
        {
            // Job3 checks the conditional question, the score colours of options and numbers, and
            // the first-value switch.
            await OpenNewChecklistAsync();
            var exit = Item<VDO_ChecklistItemOptionsTwoButtons>("Emergency exit clear");
            var obstruction = Item<VDO_ChecklistItemString>("Describe the obstruction");
            var fridge = Item<VDO_ChecklistItemNumeric>("Fridge temperature");
            // The conditional question is hidden until its trigger option is chosen.
            Assert.False(obstruction.IsVisible);

            // No reveals the conditional question and marks the No button red.
            await TapRow(exit, i => exit.OptionSelectedCommand, No);
            await WaitUntil(() => obstruction.IsVisible && exit.Option2Color == Color.Red, what: "the conditional question");
            await AnswerTextAsync(obstruction, "Boxes");
            // Yes hides the question again: Yes turns green and No returns to white.
            await TapRow(exit, i => exit.OptionSelectedCommand, Yes);
            await WaitUntil(() => !obstruction.IsVisible && exit.Option1Color == Color.Green && exit.Option2Color == Color.White, what: "the conditional question hidden");
            // Hiding the question stores an empty answer, not null. The ?. handles a row that does
            // not exist yet.
            await WaitUntil(() => Row(obstruction).Result?.AnswerValue == "", what: "its answer cleared");

            // Against "< 5", 3 gives green and then 8 gives red, so the colour follows each new
            // value.
            foreach (var (value, colour) in new[] { ("3", Color.Green), ("8", Color.Red) })
            {
                await OnMain(() => { var entry = RowOf(fridge).Descendants().OfType<Entry>().First(); entry.Focus(); entry.Text = value; entry.Unfocus(); });
                await WaitUntil(() => fridge.TextColor == colour, what: "the numeric colour " + value);
            }

            // first value: the answer of the template's first item goes to the report
            var first = Item<VDO_ChecklistItemString>("Observations");
            // The item is answered before the switch is turned on, so there is already a value to
            // copy.
            await AnswerTextAsync(first, "Line 3");
            await WaitUntil(() => Row(first).Result?.AnswerValue == "Line 3", what: "the first item answered");
            // The switch sits in the title bar. Turning it on copies the template's first item
            // answer into the report's FirstValue and sets IsFirstValueActivated.
            await OnMain(() => ((Switch)OnScreen.Descendants().OfType<TitleViewContent>().Single().FindByName("FirstValueSwitch")).IsToggled = true);
            await WaitUntil(() => GlobalKeys.ReportsDatabase.FindAsync<DO_Report>(first.ReportUid).Result?.FirstValue == "Line 3", what: "the first value");
            Assert.True((await GlobalKeys.ReportsDatabase.FindAsync<DO_Report>(first.ReportUid)).IsFirstValueActivated);
        }

        [Fact]
        public Task Job4_item_documents_photo_image_file_comment_open_and_delete() => Run(Job4);

        static async Task Job4()
        {
            // Job4 attaches a photo, an image and a file to an item, adds a comment, opens and
            // deletes documents, then checks what is stored.
            await OpenNewChecklistAsync();
            var fridge = Item<VDO_ChecklistItemNumeric>("Fridge temperature");
            // The files handed back by the gallery and the file picker live under the app's data
            // folder.
            var folder = Directory.CreateDirectory(Path.Combine(DataFolder, "device")).FullName;
            // Only the names and extensions of these files matter to the checks below.
            File.WriteAllBytes(Path.Combine(folder, "label.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47, 9 });
            File.WriteAllText(Path.Combine(folder, "manual.pdf"), "%PDF-1.4 manual");
            // Each source gets its own handler: the camera returns bytes, the gallery returns the
            // image path, and the file picker returns the PDF path.
            CrossMedia.Current.Camera = () => Jpeg;
            CrossMedia.Current.Gallery = () => Path.Combine(folder, "label.png");
            Xamarin.Essentials.FilePicker.Handler = o => Path.Combine(folder, "manual.pdf");

            await TapRow(fridge, i => fridge.AgregateDocumentsCommand);
            var popup = await PopupAsync<DocumentsListPopup>();
            var vm = (DocumentsListPopupViewModel)popup.BindingContext;
            // Each button adds one document, so the list grows to 1, 2 and 3; the wait also
            // requires the popup to be idle.
            foreach (var (button, count) in new[] { ("takePhoto", 1), ("pickImage", 2), ("pickFile", 3) })
            {
                await OnMain(() => Tap(Named(popup, button)));
                await WaitUntil(() => vm.BinaryList.Count == count && !vm.IsBusy, what: button);
            }
            // The comment popup opens from the documents popup and returns to it when saved.
            await OnMain(() => Tap(Named(popup, "comment")));
            var comment = await PopupAsync<CommentPopup>();
            await OnMain(() => { ((Editor)comment.FindByName("editorComment")).Text = "Check the seal"; TapCommand(comment, comment.SaveCommand); });
            // The documents popup must be on top of the stack again once the comment is saved.
            await WaitUntil(() => vm.Comment == "Check the seal" && PopupNavigation.Instance.PopupStack.Last() == popup, what: "the comment");

            // Re-reads the item views on each call, because the list changes after the delete.
            var rows = () => ((CollectionView)popup.FindByName("DocumentsList")).ItemViews;
            // Opening the PDF goes to the external launcher, which records the opened path.
            await OnMain(() => TapCommand(rows().First(v => ((DO_Binary)v.BindingContext).BinaryName == "manual.pdf"), vm.ShowCommand));
            await WaitUntil(() => Xamarin.Essentials.Launcher.Opened.Any(f => f.EndsWith("manual.pdf")), what: "the file opened");
            // Opening an image shows the image viewer popup instead; the next line closes it.
            await OnMain(() => TapCommand(rows().First(v => ((DO_Binary)v.BindingContext).BinaryName == "label.png"), vm.ShowCommand));
            await OnMain(async () => await PopupNavigation.Instance.RemovePageAsync(await PopupAsync<ImageViewerPopUp>()));
            // The camera picture is stored under the name Foto.jpg; deleting it leaves two
            // documents.
            await OnMain(() => TapCommand(rows().First(v => ((DO_Binary)v.BindingContext).BinaryName == "Foto.jpg"), vm.DeleteCommand));
            await WaitUntil(() => vm.BinaryList.Count == 2, what: "the photo deleted");
            await OnMain(() => ((Button)Named(popup, "closeButton")).SendClicked());
            // Closing the popup sets the item's HasDocument flag once the report work finishes.
            await WaitUntil(() => PopupNavigation.Instance.PopupStack.Count == 0 && fridge.HasDocument && !Shared.Instance.IsBusyFromReportActions, what: "the popup closed");

            // The row is read once; the document links are polled next because they may be written
            // after the popup closes.
            var row = await Row(fridge);
            await WaitUntil(() => DocumentCount(row.ReportItemUid) == 2, what: "two documents saved");
            // The comment is stored on the item's row, not as a document.
            Assert.Equal("Check the seal", (await Row(fridge)).ReportItemComment);
            // The names are sorted, so the check ignores order; the deleted photo must be absent.
            Assert.Equal(new[] { "label.png", "manual.pdf" }, (await GlobalKeys.ReportsDatabase.QueryAsync<DO_Binary>(
                "SELECT DO_Binary.* FROM DO_Binary JOIN DO_ReportItemBinary ON DO_ReportItemBinary.BinaryUid = DO_Binary.BinaryUid WHERE ReportItemUid = ?", row.ReportItemUid)).Select(b => b.BinaryName).OrderBy(n => n));
        }

        /// <summary>
        /// Counts the document links of one report item, blocking on the query so it can serve as a
        /// WaitUntil condition.
        /// </summary>
        static int DocumentCount(string reportItemUid) =>
            GlobalKeys.ReportsDatabase.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM DO_ReportItemBinary WHERE ReportItemUid = ?", reportItemUid).Result;

        [Fact]
        public Task Job5_a_related_report_is_linked_by_its_QR_code() => Run(Job5);

        static async Task Job5()
        {
            // Job5 links a related report by scanning a QR code and checks that the code is saved
            // on the report.
            await OpenNewChecklistAsync();
            // The nested-report popup opens from the openNested element in the title bar.
            await OnMain(() => Tap(Named(OnScreen.Descendants().OfType<TitleViewContent>().Single(), "openNested")));
            var popup = await PopupAsync<NestedReportPopUp>();
            // The read command pushes the QR scanner page onto the modal stack.
            await OnMain(() => TapCommand(popup, ((NestedReportPopUpViewModel)popup.BindingContext).ReadQRCommand));
            await WaitUntil(() => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() is ZXing.Net.Mobile.Forms.ZXingScannerPage, what: "the QR scanner");
            // Scan delivers the code as if the camera had read it.
            await OnMain(() => ((ZXing.Net.Mobile.Forms.ZXingScannerPage)Application.Current.MainPage.Navigation.ModalStack.Last()).Scan("REPORT-0042"));
            // After the scan the popup is on top again and holds the code.
            await WaitUntil(() => PopupNavigation.Instance.PopupStack.LastOrDefault() == popup && ((NestedReportPopUpViewModel)popup.BindingContext).ReportRelatedElement == "REPORT-0042", what: "the popup again with the code");
            await OnMain(() => TapCommand(popup, ((NestedReportPopUpViewModel)popup.BindingContext).SaveCommand));
            // Saving writes the code into the report's ReportRelatedElement.
            await WaitUntil(() => GlobalKeys.ReportsDatabase.FindAsync<DO_Report>(Shared.Instance.VDOTemplateSelected.ReportUid).Result.ReportRelatedElement == "REPORT-0042", what: "the related report saved");
        }

        /// <summary>Answers the mandatory items (header text and date, emergency exit, signature) and takes a photo.</summary>
        static async Task AnswerMandatoryAsync()
        {
            // Only these items are mandatory, so answering them lets the finish step pass its
            // check.
            await AnswerTextAsync(Item<VDO_ChecklistHeaderItemString>("Inspector name"), "Ana");
            await OnMain(() =>
            {
                // The header date is set to today through its inner picker.
                var picker = (DatePicker)RowOf(Item<VDO_ChecklistHeaderDate>("Inspection date")).Descendants().OfType<NDatePicker>().First().FindByName("datePicker");
                picker.Focus(); picker.Date = DateTime.Today; picker.Unfocus();
            });
            var exit = Item<VDO_ChecklistItemOptionsTwoButtons>("Emergency exit clear");
            await TapRow(exit, i => exit.OptionSelectedCommand, Yes);
            var photo = Item<VDO_ChecklistItemPhoto>("Photo of the area");
            CrossMedia.Current.Camera = () => Jpeg;
            await TapRow(photo, i => photo.OnPhotoClicked);
            // Waits until the photo is answered and the report work is done.
            await WaitUntil(() => photo.IsAnswered && !Shared.Instance.IsBusyFromReportActions, what: "the photo");
            var signature = Item<VDO_ChecklistItemSignature>("Inspector signature");
            await TapRow(signature, i => signature.OnSignClicked);
            var pad = await PopupAsync<SingaturePopUp>();
            await OnMain(() =>
            {
                // The signer's name goes into the pad's first Entry.
                pad.Descendants().OfType<Entry>().First().Text = "Ana";
                ((SignaturePad.Forms.SignaturePadView)pad.FindByName("signaturePad")).Draw((0, 0), (30, 12));
                // Saving needs both the name and the drawn strokes.
                TapCommand(pad, ((SignaturePopUpViewModel)pad.BindingContext).OnSaveClicked);
            });
            // Every header date must be answered, not just the one set above.
            await WaitUntil(() => signature.IsAnswered && exit.IsAnswered && Vm.ListItemsChecklist.OfType<VDO_ChecklistHeaderDate>().All(d => d.IsAnswered) && !Shared.Instance.IsBusyFromReportActions, what: "all mandatory answered");
        }

        /// <summary>
        /// The end row must hold exactly one Button; Single throws otherwise.
        /// </summary>
        static Task TapFinish() => OnMain(() => OnScreen.Descendants().OfType<TypeEndChecklist>().Single().Descendants().OfType<Button>().Single().SendClicked());

        /// <summary>A table of the server stand-in, as it keeps it (its data folder beside the app's).</summary>
        static System.Collections.Generic.List<Newtonsoft.Json.Linq.JObject> ServerRows(string table)
        {
            // Run places the server's folder beside the app's data folder under one root. The
            // table file is searched for recursively, a missing file gives an empty list, and
            // SingleOrDefault throws if more than one matches.
            var file = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(DataFolder), "server"), table + ".json", SearchOption.AllDirectories).SingleOrDefault();
            // An I/O or JSON error is retried after 50 ms while attempt is below 20. The failure
            // at attempt 20 propagates, so the retries last about one second.
            for (int attempt = 0; ; attempt++)
                try { return file == null ? new System.Collections.Generic.List<Newtonsoft.Json.Linq.JObject>() : Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(file)).Cast<Newtonsoft.Json.Linq.JObject>().ToList(); }
                catch (Exception e) when (attempt < 20 && (e is IOException || e is Newtonsoft.Json.JsonException)) { System.Threading.Thread.Sleep(50); } // the server is writing it
        }

        [Fact]
        public Task Job6_finish_checks_mandatory_items_then_sends_binaries_and_report() => Run(Job6);

        static async Task Job6()
        {
            // Job6 finishes a checklist twice: first with nothing answered, then with the
            // mandatory items done, and checks the sending.
            await OpenNewChecklistAsync();
            var reportUid = Shared.Instance.VDOTemplateSelected.ReportUid;
            // Finishing with nothing answered raises the mandatory alert and leaves the report in
            // progress.
            await TapFinish();
            await WaitUntil(() => Page.Dialogs.Any(d => d.Message == SmartCheck.Localization.AppResources.txt_ObligatoryQuestionNotAnswered), what: "the mandatory alert");
            Assert.Equal(InProgress, (await GlobalKeys.ReportsDatabase.FindAsync<DO_Report>(reportUid)).StatusUid);

            await AnswerMandatoryAsync();
            // With the mandatory items answered, finishing sends the report and returns to the
            // in-progress list.
            await TapFinish();
            await WaitUntil(() => OnScreen is CheckListEnCursoView, what: "the in-progress list");
            // The server's data file is polled until it shows the report as finished.
            await WaitUntil(() => ServerRows("DO_Report").Any(r => (string)r["ReportUid"] == reportUid && (string)r["StatusUid"] == Finished), 30, "the report on the server");

            // The send confirmation was shown and answered yes by the dialog handler set when the
            // checklist opened.
            Assert.Contains(Page.Dialogs, d => d.Message == SmartCheck.Localization.AppResources.txt_SendChecklist && Equals(d.Answer, true));
            Assert.Contains(Page.Dialogs, d => d.Message?.StartsWith(SmartCheck.Localization.AppResources.txt_QRGenerationOk) == true);
            // A QR image named after the report uid is saved in the pictures folder.
            Assert.True(File.Exists(Path.Combine(Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures).AbsolutePath, reportUid + ".png")));
            var items = ServerRows("DO_ReportItem").Where(r => (string)r["ReportUid"] == reportUid).ToList();
            // Three rows count: the Yes option row plus the photo and signature rows, which carry
            // images.
            Assert.Equal(3, items.Count(r => (string)r["QuestionOptionUid"] == Yes || (string)r["ReportItemBinaryImageUid"] != null));
            var images = items.Select(r => (string)r["ReportItemBinaryImageUid"]).Where(u => u != null).ToList();
            Assert.Equal(2, images.Count);
            // Each sent image has a binary row on the server with a URL.
            Assert.All(images, uid => Assert.Contains(ServerRows("DO_Binary"), b => (string)b["BinaryUid"] == uid && (string)b["BinaryUrl"] != null));
            // Exactly one header row on the server carries the inspector name answer.
            Assert.Single(ServerRows("DO_ReportHeaderItem"), r => (string)r["ReportUid"] == reportUid && (string)r["AnswerValue"] == "Ana");

            // Once sent, the report is removed from the local reports database.
            await WaitUntil(() => GlobalKeys.ReportsDatabase.FindAsync<DO_Report>(reportUid).Result == null, what: "the report out of the reports DB");
            await OnMain(() => Shell.Current.GoToAsync("//ContentApp/ListChecklistEnviados/Enviados"));
            await WaitUntil(() => OnScreen.BindingContext is SmartCheck.Features.CheckListEnviados.CheckListEnviadosViewModel sent && sent.ReporstEnded?.Any(r => r.ReportUid == reportUid) == true, what: "the report in the sent list");
            // The sent list shows the report with an end date of today in UTC.
            Assert.Equal(DateTime.UtcNow.Date, ((SmartCheck.Features.CheckListEnviados.CheckListEnviadosViewModel)OnScreen.BindingContext).ReporstEnded.Single(r => r.ReportUid == reportUid).ReportEndDate?.Date);
        }

        [Fact]
        public Task Job7_finished_offline_the_report_is_pending_and_sent_at_the_next_sync() => Run(Job7);

        static async Task Job7()
        {
            // Job7 finishes the checklist offline, checks that it is pending, then goes online and
            // checks that the sync sends it.
            await OpenNewChecklistAsync();
            var reportUid = Shared.Instance.VDOTemplateSelected.ReportUid;
            await AnswerMandatoryAsync();
            // Builds a copy of the flyout menu from its template; its first Switch is the online
            // switch.
            var menu = (View)Shell.Current.ItemTemplate.CreateContent(); // the flyout's menu
            var online = menu.Descendants().OfType<Switch>().First();
            await OnMain(() => online.IsToggled = false);
            // Waits until the app has actually switched to offline mode before finishing.
            await WaitUntil(() => !GlobalKeys.Online, what: "offline mode");

            await TapFinish();
            // Finished offline, the report is marked Pending and stays in the local database.
            await WaitUntil(() => OnScreen is CheckListEnCursoView && GlobalKeys.ReportsDatabase.FindAsync<DO_Report>(reportUid).Result?.Pending == true, what: "the report pending");
            Assert.Equal(Finished, (await GlobalKeys.ReportsDatabase.FindAsync<DO_Report>(reportUid)).StatusUid);
            // The server must not show the report as finished while the app is offline.
            Assert.DoesNotContain(ServerRows("DO_Report"), r => (string)r["ReportUid"] == reportUid && (string)r["StatusUid"] == Finished);

            // Going back online starts a sync, which sends the pending report; it gets up to 60
            // seconds.
            await OnMain(() => online.IsToggled = true);
            await WaitUntil(() => ServerRows("DO_Report").Any(r => (string)r["ReportUid"] == reportUid && (string)r["StatusUid"] == Finished), 60, "the report sent at the sync");
            // After the sync sends it, the report leaves the local database.
            await WaitUntil(() => GlobalKeys.ReportsDatabase.FindAsync<DO_Report>(reportUid).Result == null, what: "the report out of the reports DB");
        }

        [Fact]
        public Task Job8_delete_from_the_title_bar_removes_the_checklist_here_and_on_the_server() => Run(Job8);

        static async Task Job8()
        {
            // Job8 deletes a report from the title bar and checks that it is gone locally and
            // disabled on the server.
            await OpenNewChecklistAsync();
            var reportUid = Shared.Instance.VDOTemplateSelected.ReportUid;
            var text = Item<VDO_ChecklistItemString>("Observations");
            await AnswerTextAsync(text, "To delete");
            // Waits until the answer is stored, so the reopen sends a report that has content.
            await WaitUntil(() => Row(text).Result?.AnswerValue == "To delete", what: "the answer");
            await ReopenAsync(); // back sends the report in progress
            // The report in progress is on the server before the delete.
            await WaitUntil(() => ServerRows("DO_ReportItem").Any(r => (string)r["ReportUid"] == reportUid), what: "the report in progress on the server");

            // The delete image in the title bar asks for confirmation, which the dialog handler
            // answers yes.
            await OnMain(() => Tap(Named(OnScreen.Descendants().OfType<TitleViewContent>().Single(), "deleteImage")));
            await WaitUntil(() => OnScreen is CheckListEnCursoView, what: "back in the in-progress list");
            await WaitUntil(() => GlobalKeys.ReportsDatabase.FindAsync<DO_Report>(reportUid).Result == null, what: "the report gone here");
            Assert.Contains(Page.Dialogs, d => d.Message == SmartCheck.Localization.AppResources.txt_ConfirmDeleteChecklist);
            // The report's local item rows are deleted along with it.
            Assert.Equal(0, await GlobalKeys.ReportsDatabase.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM DO_ReportItem WHERE ReportUid = ?", reportUid));
            // On the server the report and its items stay but are disabled, with Enabled set to
            // false.
            Assert.False((bool)ServerRows("DO_Report").Single(r => (string)r["ReportUid"] == reportUid)["Enabled"]);
            Assert.All(ServerRows("DO_ReportItem").Where(r => (string)r["ReportUid"] == reportUid), r => Assert.False((bool)r["Enabled"]));
            // The list's rows may refresh after navigation, so their removal is waited for.
            await WaitUntil(() => !Find<CollectionView>("CheckListEnCurso").ItemViews.Any(v => ((VDO_Checklist)v.BindingContext).ReportUid == reportUid), what: "gone from the list");
        }
    }
}
