/*
 * Tests of playing a scene from the sample investigation's detail page. They cover entering with a
 * begin code, the HUD clock and completion, leaving by end code or when time runs out, clue
 * dialogs and their choices, and clue codes that arrive by scan, by typing or from an NFC tag.
 * Each test starts from OpenFreshSampleAsync or a reset, so progress is empty. Card indexes scenes
 * across all chapters in order. EnterAsync taps a card and scans its code, SubmitTypedAsync goes
 * through the analysis screen's manual input, and ValidateDialogAsync answers the clue dialog on
 * top. Dialogs are answered through AppHost, and HostScreen tells which page is current.
 */
using System.Text;
using Android.Nfc;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Tormenex.Mobile.Forms.Services.InvestigationDataStore;
using Tormenex.Mobile.Forms.ViewModels;
using Tormenex.Mobile.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace Tormenex.Tests
{
    public class SceneJobTests
    {
        /// <summary>
        /// Id of the sample investigation; its package file in the local packages folder carries
        /// this name.
        /// </summary>
        static readonly Guid SampleId = Guid.Parse("10000000-0000-0000-0000-000000000001");

        [Fact]
        public async Task ASceneCardRefusesALockedSceneChecksItsBeginCodeAndBeginsTheScene()
        {
            var detail = await AppHost.OpenFreshSampleAsync();
            // The second scene overall is locked until the first ends, so tapping its card only
            // raises the locked dialog.
            await AppHost.OnMainAsync(() => detail.SelectSceneCommand.Execute(Card(detail, 1)));
            var locked = await AppHost.AnswerNextDialogAsync("OK");
            Assert.Equal(("Verrouillé", "Vous devez terminer les scènes précédentes avant de pouvoir démarrer celle-ci."), (locked.Title, locked.Message));

            await AppHost.OnMainAsync(() => detail.SelectSceneCommand.Execute(Card(detail, 0)));
            Assert.Equal("Scan du code d'entrée", (await AppHost.WaitForViewModelAsync<ScanCodePage, ScanCodePageViewModel>()).Title);
            await AppHost.ScanAsync("hall-in");   // codes are compared as typed
            Assert.Equal("Le code de démarrage n'est pas valide.", (await AppHost.AnswerNextDialogAsync("OK")).Message);

            await AppHost.OnMainAsync(() => detail.SelectSceneCommand.Execute(Card(detail, 0)));
            var scan = await AppHost.WaitForViewModelAsync<ScanCodePage, ScanCodePageViewModel>();
            // Begin-code scans allow manual input, unlike the host join scan.
            Assert.False(scan.ManualInputDisabled);
            await AppHost.OnMainAsync(() => scan.ManualInputCommand.Execute());
            var input = await AppHost.WaitForViewModelAsync<TextInputPage, TextInputPageViewModel>();
            await AppHost.OnMainAsync(() =>
            {
                input.Text = "HALL-IN";
                input.ValidateCommand.Execute();
                input.ValidateCommand.Execute();
                input.CancelCommand.Execute();
            });
            Assert.True(input.IsBusy);   // the taps after the first wait for it, then are dropped
            var scene = await AppHost.WaitForViewModelAsync<GameScenePage, GameScenePageViewModel>();
            Assert.Equal("Le hall", scene.SceneDefinition.Name);
            // The scene opens on tab index 2.
            Assert.Equal(2, scene.TabIndex);
            // The analysis screen shares the scene's definition object rather than a copy.
            Assert.Same(scene.SceneDefinition, scene.AnalysisScreenViewModel.SceneDefinition);

            // Back on the card list, the scene read again from the saved progress is in progress.
            await AppHost.OnMainAsync(() => scene.NavigateBackCommand.Execute());
            detail = await AppHost.WaitForViewModelAsync<InvestigationDetailPage, InvestigationDetailPageViewModel>();
            // The detail page reads progress again on return, so the state is polled.
            await AppHost.WaitUntilAsync(() => Card(detail, 0).StateText == "Enquête en cours");
        }

        [Fact]
        public async Task TheHudFollowsTheClockAndTheCluesFound()
        {
            var detail = await AppHost.OpenFreshSampleAsync();
            var scene = await EnterAsync(detail, 0, "HALL-IN");
            Assert.Equal(0, scene.SceneCompletionPercent);
            var first = scene.RemainingTime;
            // Fresh entry gives the hall's 30-minute budget almost whole; the lower bound allows
            // up to 6 s already spent.
            Assert.InRange(first, TimeSpan.FromMinutes(29.9), TimeSpan.FromMinutes(30));
            // The clock must move: at least one second below the first reading.
            await AppHost.WaitUntilAsync(() => scene.RemainingTime <= first - TimeSpan.FromSeconds(1));

            // EMPREINTE raises the footprints dialog; choice 0 is picked, then the follow-up
            // dialog is closed.
            await SubmitTypedAsync(scene, "EMPREINTE");
            await ValidateDialogAsync(0);
            await ValidateDialogAsync();
            await AppHost.WaitUntilAsync(() => scene.SceneCompletionPercent == 33);   // 1 clue of 3
        }

        [Fact]
        public async Task LeavingAsksConfirmationChecksTheEndCodeAndTheChaptersLastSceneGrantsItsClues()
        {
            var detail = await AppHost.OpenFreshSampleAsync();
            var scene = await EnterAsync(detail, 0, "HALL-IN");
            await AppHost.OnMainAsync(() => scene.EndSceneCommand.Execute());
            // Answering NON must keep the scene page current.
            var confirm = await AppHost.AnswerNextDialogAsync("NON");
            Assert.Equal("Sortie scène", confirm.Title);
            Assert.Equal(new[] { "OUI", "NON" }, confirm.Buttons);
            Assert.Same(scene, HostScreen.CurrentPage.BindingContext);

            await AppHost.OnMainAsync(() => scene.EndSceneCommand.Execute());
            await AppHost.AnswerNextDialogAsync("OUI");
            Assert.Equal("Scan du code de sortie", (await AppHost.WaitForViewModelAsync<ScanCodePage, ScanCodePageViewModel>()).Title);
            // The begin code is refused as an end code, and the scene stays open after the error.
            await AppHost.ScanAsync("HALL-IN");
            Assert.Equal("Le code de sortie n'est pas valide.", (await AppHost.AnswerNextDialogAsync("OK")).Message);
            Assert.Same(scene, HostScreen.CurrentPage.BindingContext);

            await AppHost.OnMainAsync(() => scene.EndSceneCommand.Execute());
            await AppHost.AnswerNextDialogAsync("OUI");
            // HALL-OUT ends the hall and returns to the detail page.
            await AppHost.ScanAsync("HALL-OUT");
            detail = await AppHost.WaitForViewModelAsync<InvestigationDetailPage, InvestigationDetailPageViewModel>();
            // Ending the first scene both completes it and unlocks the second.
            await AppHost.WaitUntilAsync(() => Card(detail, 0).StateText == "Terminé" && Card(detail, 1).StateText == "Démarrer l'enquête");
            // The current list is kept so a new list object proves it was reloaded after the
            // already-completed refusal.
            var cards = detail.Chapters;
            await AppHost.OnMainAsync(() => detail.SelectSceneCommand.Execute(Card(detail, 0)));
            Assert.Equal("Déjà complété", (await AppHost.AnswerNextDialogAsync("OK")).Title);
            await AppHost.WaitUntilAsync(() => detail.Chapters != cards);   // the list is read again

            // "Le jardin" has no codes: it opens from its card and ends on the confirmation alone.
            scene = await EnterAsync(detail, 1, null);
            await AppHost.OnMainAsync(() => scene.EndSceneCommand.Execute());
            await AppHost.AnswerNextDialogAsync("OUI");
            detail = await AppHost.WaitForViewModelAsync<InvestigationDetailPage, InvestigationDetailPageViewModel>();
            // Ending the garden completes it and unlocks the third card.
            await AppHost.WaitUntilAsync(() => Card(detail, 1).IsCompleted && Card(detail, 2).StateText == "Démarrer l'enquête");

            var game = AppHost.Resolve<IGameService>();
            // Item numbers from every log group, sorted so the order they were granted in does not
            // matter.
            var log = (await game.GetLogEntries()).SelectMany(g => g.Items).Select(i => i.Num).OrderBy(n => n);
            Assert.Equal(new[] { 1, 3, 4, 5, 6, 7, 8, 11, 12 }, log);   // the chapter's clues and their objects, no choice
            var people = await game.GetPeople();
            // Four people in all, counting the anonymous and the identified lists.
            Assert.Equal(4, people.AnonymousPeople.Count + people.IdentifiedPeople.Count);
        }

        [Fact]
        public async Task ASceneWhoseTimeRunsOutEndsAndReturnsToTheInvestigationPage()
        {
            // A copy of the installed package where "Le hall" lasts 3 s instead of 30 min.
            var detail = await AppHost.OpenInstalledSampleAsync();
            // The package file is edited in place; finally restores its text even if the test
            // fails.
            var file = Path.Combine(AppHost.Resolve<InvestigationDataStore>().GetInvestigationLocalPackagesDirectory(), SampleId.ToString());
            var original = File.ReadAllText(file);
            try
            {
                // Remove(index, 10) drops exactly the ten characters of "00:30:00", quotes
                // included, before the shorter duration is inserted.
                var index = original.IndexOf("\"00:30:00\"", StringComparison.Ordinal);
                File.WriteAllText(file, original.Remove(index, 10).Insert(index, "\"00:00:03\""));
                // Progress is reset through the detail page's own command before entering.
                var scene = await EnterAsync(await ResetProgressAsync(detail), 0, "HALL-IN");
                Assert.True(scene.RemainingTime <= TimeSpan.FromSeconds(3));

                // Running out of time returns to the detail page by itself, with no dialog
                // waiting.
                await AppHost.WaitUntilAsync(() => HostScreen.CurrentPage is InvestigationDetailPage);
                Assert.Empty(HostScreen.PendingDialogs);
                detail = await AppHost.WaitForViewModelAsync<InvestigationDetailPage, InvestigationDetailPageViewModel>();
                // The timed-out hall counts as completed.
                await AppHost.WaitUntilAsync(() => detail.Chapters != null && Card(detail, 0).IsCompleted);
            }
            finally
            {
                File.WriteAllText(file, original);
            }
        }

        [Fact]
        public async Task AFoundCluesDialogWaitsForAChoiceWhichGrantsOnlyItsOwnRewards()
        {
            var detail = await AppHost.OpenFreshSampleAsync();
            var scene = await EnterAsync(detail, 0, "HALL-IN");
            await SubmitTypedAsync(scene, "EMPREINTE");

            var dialog = await AppHost.WaitForViewModelAsync<CommonDialogPage, CommonDialogPageViewModel>();
            Assert.Equal(("Des empreintes", "Des traces de boue mènent au bureau. Que faites-vous ?"), (dialog.Title, dialog.Message));
            Assert.Equal(Guid.Parse("40000000-0000-0000-0000-000000000001"), dialog.ImageFileId);
            Assert.Equal(new[] { "Interroger le majordome", "Fouiller le bureau" }, dialog.Choices.Select(c => c.Content.Name));
            // Validate stays disabled until a choice is picked.
            Assert.False(dialog.ValidateCommand.CanExecute());

            // Choice 1, the desk, opens its own follow-up dialog.
            await ValidateDialogAsync(1);
            var choice = await AppHost.WaitForViewModelAsync<CommonDialogPage, CommonDialogPageViewModel>();
            Assert.Equal(("Le bureau", "Vous trouvez une valise."), (choice.Title, choice.Message));
            // The follow-up has no choices, so it is validated without one.
            Assert.Null(choice.Choices);
            await ValidateDialogAsync();

            // Tab 0 is the inventory, reloaded when shown, so its count is polled.
            await AppHost.OnMainAsync(() => scene.TabIndex = 0);
            await AppHost.WaitUntilAsync(() => scene.InventoryScreenViewModel.InventoryItems?.Count == 3);
            Assert.Contains(scene.InventoryScreenViewModel.InventoryItems, o => o.Name == "Valise");
            await AppHost.OnMainAsync(() => scene.TabIndex = 1);
            // Tab 1 is the log: entry 10 must appear and entry 9 must not.
            await AppHost.WaitUntilAsync(() => scene.LogScreenViewModel.LogSceneGroups?.SelectMany(g => g.Items).Any(i => i.Num == 10) == true);
            Assert.DoesNotContain(scene.LogScreenViewModel.LogSceneGroups.Single().Items, i => i.Num == 9);

            await AppHost.OnMainAsync(() => scene.TabIndex = 2);
            // Submitting the same code again is refused as already found.
            await SubmitTypedAsync(scene, "EMPREINTE");
            Assert.Equal("Indice déjà relevé", (await AppHost.AnswerNextDialogAsync("OK")).Title);
        }

        [Fact]
        public async Task ClueCodesScannedOrTypedAreMatchedInTheCurrentSceneWithTheirPrerequisites()
        {
            var detail = await AppHost.OpenFreshSampleAsync();
            var scene = await EnterAsync(detail, 0, "HALL-IN");
            var analysis = scene.AnalysisScreenViewModel;

            await AppHost.OnMainAsync(() => analysis.ScanCodeCommand.Execute());
            Assert.Equal("Scan QR-Code", (await AppHost.WaitForViewModelAsync<ScanCodePage, ScanCodePageViewModel>()).Title);
            await AppHost.ScanAsync("AVEU");   // a code of another scene
            var none = await AppHost.AnswerNextDialogAsync("OK");
            Assert.Equal(("Rien d'intéressant", "Vous ne relevez rien d'intéressant"), (none.Title, none.Message));

            // LETTRE is refused with a hint because its prerequisite has not been met yet.
            await SubmitTypedAsync(scene, "LETTRE");
            var missing = await AppHost.AnswerNextDialogAsync("OK");
            Assert.Equal(("Quelque chose manque...", "Il vous faut d'abord lire le carnet."), (missing.Title, missing.Message));

            // A blank entry is not submitted, and the analysis screen takes codes again.
            await SubmitTypedAsync(scene, " ");
            // Nothing is expected to happen, so a fixed delay gives any dialog time to appear
            // before checking.
            await Task.Delay(300);
            Assert.Empty(HostScreen.PendingDialogs);
            Assert.True(analysis.IsScanEnabled);
        }

        [Fact]
        public async Task AClueCodeReadFromAnNfcTagIsSubmitted()
        {
            var detail = await AppHost.OpenFreshSampleAsync();
            var scene = await EnterAsync(detail, 0, "HALL-IN");
            var analysis = scene.AnalysisScreenViewModel;
            await AppHost.OnMainAsync(() => analysis.NfcCommand.Execute());
            // NFC reading starts asynchronously; the wait confirms it runs before a tag arrives.
            await AppHost.WaitUntilAsync(() => analysis.IsNfcScanRunning);

            // An NDEF Text record: status byte 2 gives the language code length, followed by the
            // language code fr and the UTF-8 text.
            static NdefRecord Text(string code) => new NdefRecord(NdefRecord.TnfWellKnown, NdefRecord.RtdText.ToArray(), null,
                new byte[] { 2, (byte)'f', (byte)'r' }.Concat(Encoding.UTF8.GetBytes(code)).ToArray());
            // One tag carries two text records; the delivery must be accepted.
            Assert.True(NfcAdapter.GetDefaultAdapter(Xamarin.Essentials.Platform.AppContext).DeliverTag(new Tag(new NdefMessage(new[] { Text("EMPREINTE"), Text("AVEU") }))));

            Assert.Equal("Des empreintes", (await AppHost.WaitForViewModelAsync<CommonDialogPage, CommonDialogPageViewModel>()).Title);
            // Reading stops once a code has been taken.
            Assert.False(analysis.IsNfcScanRunning);
            // The second text comes while the first is submitted: it is dropped, and the gate stays shut until the first ends.
            await AppHost.OnMainAsync(() => { });
            Assert.False(analysis.IsScanEnabled);
            await ValidateDialogAsync(0);
            await ValidateDialogAsync();
            await AppHost.WaitUntilAsync(() => analysis.IsScanEnabled);
            Assert.Empty(HostScreen.PendingDialogs);
        }

        static async Task<InvestigationDetailPageViewModel> ResetProgressAsync(InvestigationDetailPageViewModel detail)
        {
            await AppHost.OnMainAsync(() => detail.ResetCommand.Execute());
            await AppHost.AnswerNextDialogAsync("OK");
            return detail;
        }

        /// <summary>
        /// The index counts scenes across all chapters in order, so index 1 may lie in another
        /// chapter than index 0.
        /// </summary>
        static SceneListItem Card(InvestigationDetailPageViewModel detail, int index)
            => detail.Chapters.SelectMany(c => c.Scenes).ElementAt(index);

        // Taps the scene card; a begin code is read by the scanner.
        static async Task<GameScenePageViewModel> EnterAsync(InvestigationDetailPageViewModel detail, int index, string code)
        {
            await AppHost.OnMainAsync(() => detail.SelectSceneCommand.Execute(Card(detail, index)));
            // Scenes without a begin code open straight from their card, so null skips the scan.
            if (code != null)
                await AppHost.ScanAsync(code);
            return await AppHost.WaitForViewModelAsync<GameScenePage, GameScenePageViewModel>();
        }

        // The analysis screen's manual input icon.
        static async Task SubmitTypedAsync(GameScenePageViewModel scene, string text)
        {
            await AppHost.OnMainAsync(() => scene.AnalysisScreenViewModel.ManualInputCommand.Execute());
            await AppHost.TypeAsync(text);
        }

        // Picks the given choice on the clue dialog on top, then OK.
        static async Task ValidateDialogAsync(int? choice = null)
        {
            // The dialog is captured first so the wait below can tell when it is replaced or
            // closed.
            var dialog = await AppHost.WaitForViewModelAsync<CommonDialogPage, CommonDialogPageViewModel>();
            await AppHost.OnMainAsync(() =>
            {
                // The choice is picked before validating, since validation is disabled until then.
                if (choice != null)
                    dialog.SelectChoiceCommand.Execute(dialog.Choices[choice.Value]);
                dialog.ValidateCommand.Execute();
            });
            // Ends when another page is current, either a follow-up dialog or the scene.
            await AppHost.WaitUntilAsync(() => HostScreen.CurrentPage?.BindingContext != dialog);
        }
    }
}
