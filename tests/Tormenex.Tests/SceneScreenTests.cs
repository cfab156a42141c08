/*
 * Drives each tab of the scene page through its view models and its tab bar: the body pickers, the
 * analysis web content and flashlight, inventory objects including a code lock, the logbook web
 * view, people matching, questions, and the garden's timed and position clues. Most tests start
 * with EnterHallAsync, which resets progress and waits for the page to settle on tab index 2. Tabs
 * are then switched through TapTabAsync so the page reacts as to a tap, and ShowTabAsync waits for
 * the data that tab loads. Scripts sent to the log web view are caught by WatchLogScripts and
 * parsed by LogGroups. The garden test moves the player through the TORMENEX_POSITION environment
 * variable and restores it afterwards.
 */
using Newtonsoft.Json.Linq;
using Tormenex.Mobile.Forms.Controls;
using Tormenex.Mobile.Forms.Controls.GameSceneScreens;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Tormenex.Mobile.Forms.ViewModels;
using Tormenex.Mobile.Forms.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace Tormenex.Tests
{
    /// <summary>The scene screen's tabs, played on "Le hall" and "Le jardin" of the sample investigation.</summary>
    public class SceneScreenTests
    {
        [Fact]
        public async Task BodyPickersSortAndClimbAndCancelAndOnlyTheCluesPartAndAspectMatch()
        {
            var scene = Vm(await EnterHallAsync());
            await AppHost.OnMainAsync(() => scene.AnalysisScreenViewModel.BodyAnalysisCommand.Execute());
            var parts = await AppHost.WaitForViewModelAsync<BodyPartPickerPage, BodyPartPickerPageViewModel>();
            // Parts are listed sorted by name; picking Tête lists its children, and the parent
            // command climbs back to the top level.
            Assert.Equal(new[] { "Mains", "Tête" }, parts.BodyParts.Select(p => p.Name));
            await AppHost.OnMainAsync(() => parts.SelectedBodyPart = parts.BodyParts[1]);
            Assert.Equal(new[] { "Bouche", "Yeux" }, parts.BodyParts.Select(p => p.Name));
            Assert.True(parts.HasParentBodyPart);
            await AppHost.OnMainAsync(() => parts.NavigateToParentBodyPartCommand.Execute());
            Assert.Equal(new[] { "Mains", "Tête" }, parts.BodyParts.Select(p => p.Name));
            // Cancel leaves the picker with nothing analysed.
            await AppHost.OnMainAsync(() => parts.CancelCommand.Execute());
            await AppHost.WaitForPageAsync<GameScenePage>();

            // An aspect with no clue behind it gives the nothing-found dialog.
            await AnalyseBodyAsync(scene, "Lèvres bleutées", "Tête", "Bouche");
            Assert.Equal("Rien d'intéressant", (await AppHost.AnswerNextDialogAsync("OK")).Title);
            await AnalyseBodyAsync(scene, "Pupilles dilatées", "Tête", "Yeux");
            // The right part and aspect open the clue dialog, which CloseClueDialogAsync closes.
            Assert.Equal("Analyse des yeux", (await AppHost.CloseClueDialogAsync()).Title);
            await AnalyseBodyAsync(scene, "Pupilles dilatées", "Tête", "Yeux");
            Assert.Equal("Indice déjà relevé", (await AppHost.AnswerNextDialogAsync("OK")).Title);
            // One clue of the hall's three: 1/3 shown as 33.
            Assert.Equal(33, scene.SceneCompletionPercent);
        }

        [Fact]
        public async Task AnalysisTabShowsTheScenesOwnContentAndTogglesTheFlashlight()
        {
            var page = await EnterHallAsync();
            var analysis = Vm(page).AnalysisScreenViewModel;
            // The analysis content is the scene package's own index.html, served by the app's
            // local server on port 59002.
            Assert.Equal("http://127.0.0.1:59002/_appData/investigationPackages/4/40000000-0000-0000-0000-000000000002_dir/index.html", analysis.WebViewSource);
            // Fetching it over HTTP checks that the page is really served and is the hall's.
            using (var http = new HttpClient())
                Assert.Contains("Le hall", await http.GetStringAsync(analysis.WebViewSource));
            // The screen is kept on while the analysis tab is shown.
            Assert.True(DeviceDisplay.KeepScreenOn);

            await AppHost.OnMainAsync(() => analysis.ToggleFlashlightCommand.Execute());
            // The flashlight state changes asynchronously, so each toggle is awaited by polling.
            await AppHost.WaitUntilAsync(() => analysis.FlashlightEnabled);
            await AppHost.OnMainAsync(() => analysis.ToggleFlashlightCommand.Execute());
            await AppHost.WaitUntilAsync(() => !analysis.FlashlightEnabled);
            // Counts change events to check that one tap raises exactly one.
            var changes = 0;
            ((Grid)page.Content).Children.OfType<GameSceneTabBar>().Single().SelectedIndexChanged += (sender, index) => changes++;
            await TapTabAsync(page, "0");
            Assert.Equal(1, changes);
            // Leaving the analysis tab lets the screen sleep and stops code scanning.
            Assert.False(DeviceDisplay.KeepScreenOn);
            Assert.False(analysis.IsScanEnabled);
        }

        [Fact]
        public async Task InspectingTheNotebookGivesItsPersonOnce()
        {
            var page = await EnterHallAsync();
            var inventory = Vm(page).InventoryScreenViewModel;
            // The footprints clue puts the notebook in the inventory.
            await AppHost.FindFootprintsAsync(Vm(page));
            await ShowTabAsync(page, "0", () => inventory.InventoryItems);
            var notebook = inventory.InventoryItems.Single(i => i.Name == "Carnet");
            // IsNew marks an object not yet inspected.
            Assert.True(notebook.IsNew);

            await AppHost.OnMainAsync(() => inventory.OpenObjectCommand.Execute(notebook));
            // The object dialog's inspect button opens the notebook's clue.
            Assert.Equal("Carnet", (await AppHost.AnswerNextDialogAsync("Cliquez ici pour inspecter")).Title);
            Assert.Equal("Le carnet", (await AppHost.CloseClueDialogAsync()).Title);
            // The inventory is reloaded, so the item is looked up again rather than held.
            await AppHost.WaitUntilAsync(() => !inventory.InventoryItems.Single(i => i.Name == "Carnet").IsNew);
            // A second open raises no dialog.
            await AppHost.OnMainAsync(() => inventory.OpenObjectCommand.Execute(inventory.InventoryItems.Single(i => i.Name == "Carnet")));
            Assert.Empty(HostScreen.PendingDialogs);

            var people = Vm(page).PeopleScreenViewModel;
            var identified = (await ShowTabAsync(page, "3", () => people.PeopleMatchings)).IdentifiedPeople;
            // Inspecting the notebook leaves these two identified.
            Assert.Equal(new[] { "Jeanne Moreau", "Victor Moreau" }, identified.Select(p => p.Name).OrderBy(n => n));
        }

        [Fact]
        public async Task ACodeLockedObjectRefusesAWrongCodeAndOpensWithItsCode()
        {
            var page = await EnterHallAsync();
            var inventory = Vm(page).InventoryScreenViewModel;
            await AppHost.FindFootprintsAsync(Vm(page));
            await ShowTabAsync(page, "0", () => inventory.InventoryItems);

            // A wrong code first; the lock expects four characters on a numeric keyboard.
            var box = await OpenLockAsync(inventory, "Coffret", "0000");
            Assert.Equal(4, box.CodeLength);
            Assert.Equal(Keyboard.Numeric, box.Keyboard);
            Assert.Equal("Code invalide", (await AppHost.AnswerNextDialogAsync("OK")).Title);
            // The right code opens the box's clue and marks the box as seen.
            await OpenLockAsync(inventory, "Coffret", "1234");
            Assert.Equal("Le coffret s'ouvre", (await AppHost.CloseClueDialogAsync()).Title);
            await AppHost.WaitUntilAsync(() => !inventory.InventoryItems.Single(i => i.Name == "Coffret").IsNew);
        }

        [Fact]
        public async Task LogbookPushesItsEntriesWithTeamAndPlayerNamesToTheWebView()
        {
            var page = await EnterHallAsync();
            await AppHost.FindFootprintsAsync(Vm(page));
            // Set up before the tab is tapped so the script sent on appearing is caught.
            var scripts = WatchLogScripts(page);
            await TapTabAsync(page, "1");
            await AppHost.WaitUntilAsync(() => scripts.Count > 0);

            // Only the hall has entries, so there is one group.
            var group = (JObject)Assert.Single(LogGroups(scripts.Last()));
            Assert.Equal("Le hall", (string)group["sceneName"]);
            var items = (JArray)group["items"];
            // Sorted because the order of the pushed items is not checked.
            Assert.Equal(new[] { 1, 3, 9 }, items.Select(i => (int)i["num"]).OrderBy(n => n));
            // Team and player names are filled in, while the unmatched person stays in double
            // braces under their anonymous label.
            Assert.Equal("Les Limiers, vous arrivez au manoir. Alice Martin remarque {{L'homme au chapeau}} près de la grille.",
                (string)items.Single(i => (int)i["num"] == 1)["text"]);
        }

        [Fact]
        public async Task MatchingPeopleRenamesTheLogAndUnmatchingAsksFirst()
        {
            var page = await EnterHallAsync();
            var people = Vm(page).PeopleScreenViewModel;
            await AppHost.FindFootprintsAsync(Vm(page));
            var listed = await ShowTabAsync(page, "3", () => people.PeopleMatchings);
            var hat = Assert.Single(listed.AnonymousPeople);
            // A second tap on the person chosen first drops the choice.
            await TapPersonAsync(people, hat);
            // The first tap highlights the person and shows a help message until a second person
            // is tapped.
            Assert.True(hat.IsMatchingOperationHighlighted);
            Assert.NotNull(people.HelpMessage);
            await TapPersonAsync(people, hat);
            Assert.False(hat.IsMatchingOperationHighlighted);
            Assert.Null(people.HelpMessage);

            await TapPersonAsync(people, hat);
            // Tapping an identified person second makes the match.
            await TapPersonAsync(people, Assert.Single(listed.IdentifiedPeople));
            // Index 0 is read from the reloaded lists, not from the held items.
            await AppHost.WaitUntilAsync(() => people.PeopleMatchings.AnonymousPeople[0].IsMatched && people.PeopleMatchings.IdentifiedPeople[0].IsMatched);
            Assert.Null(people.HelpMessage);

            var scripts = WatchLogScripts(page);
            await TapTabAsync(page, "1");
            await AppHost.WaitUntilAsync(() => scripts.Count > 0);
            // The log now shows the matched person's name inside the braces.
            Assert.Contains("remarque {{Victor Moreau}}", scripts.Last());

            // Tapping a matched person asks to remove the link, and OUI confirms.
            await TapPersonAsync(people, (await ShowTabAsync(page, "3", () => people.PeopleMatchings)).AnonymousPeople[0]);
            Assert.Equal("Supprimer lien ?", (await AppHost.AnswerNextDialogAsync("OUI")).Title);
            await AppHost.WaitUntilAsync(() => !people.PeopleMatchings.AnonymousPeople[0].IsMatched);
        }

        [Fact]
        public async Task QuestionsShowOnceTheirEntriesAreFoundKeepTheirNumberAndToggleAnswers()
        {
            var page = await EnterHallAsync();
            var scene = Vm(page);
            var questions = scene.QuestionsScreenViewModel;
            // No entries found yet, so no questions are shown.
            Assert.Empty(await ShowTabAsync(page, "4", () => questions.Questions));

            await TapTabAsync(page, "2");
            // Analysing the eyes finds the entry that shows question 2.
            await AnalyseBodyAsync(scene, "Pupilles dilatées", "Tête", "Yeux");
            await AppHost.CloseClueDialogAsync();
            await TapTabAsync(page, "4");
            await AppHost.WaitUntilAsync(() => questions.Questions.Count == 1);
            var question = questions.Questions[0];
            // The question keeps its number 2 although it is the only one shown.
            Assert.Equal(2, question.Number);
            Assert.Equal("Comment Jeanne Moreau est-elle morte ?", question.Title);

            // Toggling checks answers in turn; toggling Poison again unchecks it.
            await ToggleAnswersAsync(questions, "Poison", "Chute");
            await AppHost.WaitUntilAsync(() => Checked(questions).SequenceEqual(new[] { "Poison", "Chute" }));
            await ToggleAnswersAsync(questions, "Poison");
            await AppHost.WaitUntilAsync(() => Checked(questions).SequenceEqual(new[] { "Chute" }));
        }

        [Fact]
        public async Task InTheGardenAWitnessComesInTimeAndTheGreenhouseOnArrivalThere()
        {
            // Kept so finally can restore the variable for later tests.
            var previous = Environment.GetEnvironmentVariable("TORMENEX_POSITION");
            try
            {
                // Far from the greenhouse (at the hall) until the witness has come, then at the greenhouse.
                Environment.SetEnvironmentVariable("TORMENEX_POSITION", "48.8566,2.3522");
                var page = await EnterHallAsync();
                await AppHost.OnMainAsync(() => Vm(page).EndSceneCommand.Execute());
                await AppHost.AnswerNextDialogAsync("OUI");
                // Ending the hall with its end code opens the garden.
                await AppHost.ScanAsync("HALL-OUT");
                var detail = await AppHost.WaitForViewModelAsync<InvestigationDetailPage, InvestigationDetailPageViewModel>();
                // The scene list reloads the game on this return: the garden card is tapped once it shows as open.
                await AppHost.WaitUntilAsync(() => Card(detail, "Le jardin").StateText == "Démarrer l'enquête");
                // The garden has no begin code.
                page = await EnterSceneAsync(detail, "Le jardin", null);

                // The witness clue comes on time alone, while the position is still far from the
                // greenhouse.
                var witness = await AppHost.CloseClueDialogAsync();
                Assert.Equal("Un témoin", witness.Title);
                Assert.Equal("La femme en noir vous interpelle.", witness.Message);
                // Moving the position to the greenhouse brings its clue on arrival.
                Environment.SetEnvironmentVariable("TORMENEX_POSITION", "48.86,2.34");
                Assert.Equal("La serre", (await AppHost.CloseClueDialogAsync()).Title);
                Assert.Equal("Le jardinier", (await AppHost.CloseClueDialogAsync()).Title);
                // Completion reaches 100 once these clues are found.
                await AppHost.WaitUntilAsync(() => Vm(page).SceneCompletionPercent == 100);
            }
            finally
            {
                // Restoring a null value removes the variable again.
                Environment.SetEnvironmentVariable("TORMENEX_POSITION", previous);
            }
        }

        static GameScenePageViewModel Vm(GameScenePage page) => (GameScenePageViewModel)page.BindingContext;

        // The sample opened with its progress reset (as the detail page's reset does), then "Le hall" entered
        // with its begin code, on its first tab (Analyse).
        static async Task<GameScenePage> EnterHallAsync()
        {
            return await EnterSceneAsync(await AppHost.OpenFreshSampleAsync(), "Le hall", "HALL-IN");
        }

        static async Task<GameScenePage> EnterSceneAsync(InvestigationDetailPageViewModel detail, string name, string code)
        {
            var card = Card(detail, name);
            await AppHost.OnMainAsync(() => detail.SelectSceneCommand.Execute(card));
            if (code != null)
                await AppHost.ScanAsync(code);
            var page = await AppHost.WaitForPageAsync<GameScenePage>();
            // Waits for the page to settle on tab index 2 before returning it.
            await AppHost.WaitUntilAsync(() => Vm(page).TabIndex == 2);
            return page;
        }

        /// <summary>
        /// Single fails the test if the name is missing or appears twice.
        /// </summary>
        static SceneListItem Card(InvestigationDetailPageViewModel detail, string name)
            => detail.Chapters.SelectMany(c => c.Scenes).Single(s => s.Name == name);

        // Taps a tab and waits for what it loads on appearing.
        static async Task<T> ShowTabAsync<T>(GameScenePage page, string index, Func<T> loaded) where T : class
        {
            // The value before the tap is kept so the wait ends only when the tab has loaded a new
            // object; T is a reference type so != compares references.
            var before = loaded();
            await TapTabAsync(page, index);
            await AppHost.WaitUntilAsync(() => loaded() != before);
            return loaded();
        }

        static async Task ToggleAnswersAsync(QuestionsScreenViewModel questions, params string[] answers)
        {
            // One UI-thread turn per answer, each looked up by title on the first question.
            foreach (var answer in answers)
                await AppHost.OnMainAsync(() => questions.ToggleAnswerCommand.Execute(questions.Questions[0].Answers.Single(a => a.Title == answer)));
        }

        static IEnumerable<string> Checked(QuestionsScreenViewModel questions)
            => questions.Questions[0].Answers.Where(a => a.IsChecked).Select(a => a.Title);

        static Task TapPersonAsync(PeopleScreenViewModel people, PersonListItem person)
            => AppHost.OnMainAsync(() => people.StartPeopleMatchingCommand.Execute(person));

        // The player taps a tab of the scene's tab bar.
        static Task TapTabAsync(GameScenePage page, string index) => AppHost.OnMainAsync(() =>
            ((Grid)page.Content).Children.OfType<GameSceneTabBar>().Single().TabItemTappedCommand.Execute(index));

        static async Task AnalyseBodyAsync(GameScenePageViewModel scene, string aspect, params string[] path)
        {
            await AppHost.OnMainAsync(() => scene.AnalysisScreenViewModel.BodyAnalysisCommand.Execute());
            var parts = await AppHost.WaitForViewModelAsync<BodyPartPickerPage, BodyPartPickerPageViewModel>();
            // Each name is picked at the level the previous pick opened, and the last pick leads
            // to the aspect picker.
            foreach (var name in path)
                await AppHost.OnMainAsync(() => parts.SelectedBodyPart = parts.BodyParts.Single(p => p.Name == name));
            var aspects = await AppHost.WaitForViewModelAsync<BodyPartAspectPickerPage, BodyPartAspectPickerPageViewModel>();
            // Picking the aspect submits the analysis.
            await AppHost.OnMainAsync(() => aspects.SelectedBodyPartAspect = aspects.BodyPartAspects.Single(a => a.Title == aspect));
        }

        static async Task<UnlockableObjectPasswordPageViewModel> OpenLockAsync(InventoryScreenViewModel inventory, string name, string code)
        {
            await AppHost.OnMainAsync(() => inventory.OpenObjectCommand.Execute(inventory.InventoryItems.Single(i => i.Name == name)));
            // The object dialog's unlock button opens the code page.
            await AppHost.AnswerNextDialogAsync("Cliquez ici pour déverrouiller");
            var password = await AppHost.WaitForViewModelAsync<UnlockableObjectPasswordPage, UnlockableObjectPasswordPageViewModel>();
            await AppHost.OnMainAsync(() =>
            {
                password.Code = code;
                password.ValidateCommand.Execute();
            });
            // The view model is returned after its page has closed, so its CodeLength and Keyboard
            // can still be read.
            await AppHost.WaitUntilAsync(() => HostScreen.CurrentPage?.BindingContext != password);
            return password;
        }

        // What the log screen hands to its web view, as the web view would receive it.
        static List<string> WatchLogScripts(GameScenePage page)
        {
            var scripts = new List<string>();
            // The log screen's single web view inside the page's grid.
            var webView = ((Grid)page.Content).Children.OfType<LogScreen>().Single().Children.OfType<WebView>().Single();
            ((IWebViewController)webView).EvaluateJavaScriptRequested += script =>
            {
                // Locked because the event may be raised on another thread.
                lock (scripts) scripts.Add(script);
                return Task.FromResult("null");
            };
            return scripts;
        }

        static JArray LogGroups(string script)
        {
            const string call = "window.onLogEntriesReceived(";
            Assert.StartsWith(call, script);
            // Strips the prefix and the closing parenthesis, leaving the JSON array argument: its
            // length is the script length minus the prefix length minus 1.
            return JArray.Parse(script.Substring(call.Length, script.Length - call.Length - 1));
        }
    }
}
