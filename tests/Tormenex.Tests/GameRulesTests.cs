/*
 * Checks the game rules on the app's own IGameService over the sample investigation. Each test
 * starts from FreshSampleAsync, which pauses any running scene, clears the player's saved progress
 * and reloads it. A Recorder swaps in a dialog handler that accepts every dialog and logs it with
 * its arrival time, so rules are read from the dialogs they raise; disposing it pauses the scene
 * and restores the old handler. Saved progress is read back through SavedAsync, or polled with
 * SavedWhenAsync where timed or positional clues write it from their own clocks. Ids come from Id,
 * built from a prefix and a number, and Num reads the number back.
 */
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Prism.Events;
using Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Tormenex.Mobile.Forms.Services.InvestigationDataStore;
using Tormenex.Mobile.Forms.Services.UserInvestigation;
using Tormenex.Mobile.Forms.Services.UserInvestigation.Dto;
using Xunit;

namespace Tormenex.Tests
{
    /// <summary>
    /// The game rules as the running app's GameService holds them, on the sample investigation loaded
    /// for team player T-0001 (ids and codes from stubs/GameServer/data/README.md).
    /// </summary>
    public class GameRulesTests
    {
        /// <summary>
        /// The player id under which T-0001's progress is saved; Reset and every reload use it.
        /// </summary>
        const string Player = "7e000000-0000-0000-0000-000000000001";
        static readonly Guid Sample = Id("10", 1);

        [Fact]
        public async Task ScenesUnlockInChapterThenSceneOrderAndABegunSceneResumesWithoutItsCode()
        {
            var game = await FreshSampleAsync();
            using var dialogs = new Recorder(game);
            // The next chapter's first scene is locked from the start.
            Assert.Equal(BeginSceneResult.NotUnlockableYet, await game.BeginScene(Id("5ce", 3)));

            // The last argument false means the code is the typed text, not its hash.
            Assert.Equal(BeginSceneResult.Ok, await game.BeginScene(Id("5ce", 1), "HALL-IN", false));
            // Begun is not enough: the next scene waits for this one's end.
            Assert.Equal(BeginSceneResult.NotUnlockableYet, await game.BeginScene(Id("5ce", 2)));
            // A begun scene resumes without its code.
            Assert.Equal(BeginSceneResult.Ok, await game.BeginScene(Id("5ce", 1)));
        }

        [Fact]
        public async Task CodesAreComparedAsSha256OfTheTypedTextAndClueChecksGoNotRelevantFoundThenPrerequisite()
        {
            var game = await FreshSampleAsync();
            using var dialogs = new Recorder(game);
            // A code given as hashed is compared with the SHA-256 of the scene's code.
            Assert.Equal(BeginSceneResult.WrongScanCode, await game.BeginScene(Id("5ce", 1), "HALL-IN", true));
            Assert.Equal(BeginSceneResult.Ok, await game.BeginScene(Id("5ce", 1), Sha256("HALL-IN"), true));

            // Lowercase gives a not-relevant dialog, so clue codes are matched case-sensitively,
            // unlike the valise's text password further down.
            await game.ScanClue("empreinte");
            Assert.False(dialogs.Last.IsRelevant);
            await game.ScanClue("EMPREINTE");
            Assert.True(dialogs.Last.Success);

            // LETTRE needs the notebook's entry: once the notebook is opened, the clue is found.
            await game.OpenInventoryObject(Id("0b", 1));
            Assert.True(dialogs.Last.Success);
            await game.ScanClue("LETTRE");
            Assert.True(dialogs.Last.Success);
            Assert.True(HasLog(await SavedAsync(), 11));

            // Without a code the scene will not end; the hashed HALL-OUT then ends it.
            Assert.Equal(EndSceneResult.NeedsScanCode, await game.EndScene(null, false));
            Assert.Equal(EndSceneResult.Ok, await game.EndScene(Sha256("HALL-OUT"), true));
        }

        [Fact]
        public async Task UnlockPasswordsOpenDigitAndTextLocksInAnyCaseAndAWrongOneKeepsTheObjectLocked()
        {
            var game = await FreshSampleAsync();
            using var dialogs = new Recorder(game);
            Guid coffret = Id("0b", 2), valise = Id("0b", 3);
            await game.BeginScene(Id("5ce", 1), "HALL-IN", false);
            // Before the EMPREINTE choice below, the valise gives a not-relevant dialog; after it,
            // the valise is listed as a text lock.
            await game.OpenInventoryObject(valise, "rose");
            Assert.False(dialogs.Last.IsRelevant);

            await game.ScanClue("EMPREINTE");
            var clue = dialogs.Last.Clue;
            // Choice cc…2 of EMPREINTE is picked, and the dialog it raises is titled Le bureau.
            await game.PickClueChoice(clue, clue.Choices.Single(c => c.Id == Id("cc", 2)));
            Assert.Equal("Le bureau", dialogs.Last.DialogTitle);
            // ToDictionary throws if two lockable items share an id.
            var locks = (await game.GetInventory()).OfType<UnlockableInventoryListItem>().ToDictionary(i => i.Id);
            Assert.Equal(("digit", 4), (locks[coffret].LockType, locks[coffret].CodeLength));
            Assert.Equal("text", locks[valise].LockType);

            // With no password the coffret only reports itself locked.
            await game.OpenInventoryObject(coffret);
            Assert.True(dialogs.Last.IsObjectLocked);
            // A wrong code keeps the coffret locked, fails and grants none of its rewards: entry 6
            // is still missing afterwards.
            await game.OpenInventoryObject(coffret, "4321");
            Assert.True(dialogs.Last.IsObjectLocked && !dialogs.Last.Success);
            Assert.False(HasLog(await SavedAsync(), 6));
            // The right code grants entry 6 and discovers person 9e…3.
            await game.OpenInventoryObject(coffret, "1234");
            Assert.Equal("Le coffret s'ouvre", dialogs.Last.DialogTitle);
            var saved = await SavedAsync();
            Assert.True(HasLog(saved, 6));
            Assert.Contains(Id("9e", 3), saved.People.DiscoveredPeople);
            // Used once: the right code again opens nothing (the scene page then shows no dialog).
            await game.OpenInventoryObject(coffret, "1234");
            Assert.False(dialogs.Last.Success || dialogs.Last.IsObjectLocked);

            // RoSE opens the text lock, so text passwords are compared without regard to case.
            await game.OpenInventoryObject(valise, "RoSE");
            Assert.True(dialogs.Last.Success);
            Assert.Equal("La valise s'ouvre", dialogs.Last.DialogTitle);
            // Opening the valise clears its IsNew flag.
            Assert.False((await game.GetInventory()).Single(i => i.Id == valise).IsNew);
        }

        [Fact]
        public async Task CompletionCountsTheSceneCluesAndAChapterEndGrantsAllItsCluesRewardsUntilTheLastSceneEndsTheInvestigation()
        {
            var game = await FreshSampleAsync();
            using var dialogs = new Recorder(game);
            await game.BeginScene(Id("5ce", 1), "HALL-IN", false);
            // The steps fit a scene of three clues, rounded to the nearest percent: 1/3 gives 33,
            // and 2/3 = 66.67 gives 67, not the 66 that truncation would give.
            Assert.Equal(0, await game.GetSceneCompletionPercent());
            await game.ScanClue("EMPREINTE");
            Assert.Equal(33, await game.GetSceneCompletionPercent());
            // A body part analysis counts toward completion like a found clue.
            await game.StartBodyPartAnalysis(Id("b0", 2), Id("ba", 1));
            Assert.Equal(67, await game.GetSceneCompletionPercent());
            await game.EndScene("HALL-OUT", false);
            var saved = await SavedAsync();
            // Kept to check at the end that finishing the investigation leaves its begin date
            // unchanged.
            var investigationBegin = saved.BeginDate;
            Assert.NotNull(investigationBegin);
            // The hall is not the chapter's last scene: its missed clue is not given yet.
            Assert.False(HasLog(saved, 11));

            // The garden begins with no code once the hall has ended.
            Assert.Equal(BeginSceneResult.Ok, await game.BeginScene(Id("5ce", 2)));
            // Completion is per scene: the new scene starts again at 0.
            Assert.Equal(0, await game.GetSceneCompletionPercent());
            Assert.Equal(EndSceneResult.Ok, await game.EndScene());
            saved = await SavedAsync();
            // Every log entry of the chapter's clues and of the objects they hold; not the choices' (9, 10).
            Assert.Equal(new[] { 1, 3, 4, 5, 6, 7, 8, 11, 12 }, saved.Log.Entries.Select(e => Num(e.Id)).OrderBy(n => n));
            Assert.Equal(new[] { 1, 2, 3, 4 }, saved.People.DiscoveredPeople.Select(Num).OrderBy(n => n));
            var scan = saved.Log.Entries.Single(e => e.Id == Id("1e", 1));
            // Entry 1 came from the player's own scan, so it is not marked as offered.
            Assert.False(scan.OfferedToUser);
            // Entries 11 and 12, given by the chapter's end, are credited to the hall (index 0)
            // and the garden (index 1). Each is dated one second before its scene's 30 minutes run
            // out: a scene begun at T gets T + 29 min 59 s.
            foreach (var (num, scene) in new[] { (11, 0), (12, 1) })
            {
                var given = saved.Log.Entries.Single(e => e.Id == Id("1e", num));
                Assert.True(given.OfferedToUser);
                Assert.Equal(saved.SceneStates[scene].SceneId, given.SceneId);
                Assert.Equal(saved.SceneStates[scene].BeginDate.Value.AddMinutes(30).AddSeconds(-1), given.AddedDate);
            }
            // The garden ends with nothing in its inventory.
            Assert.Empty(saved.SceneStates[1].Inventory.Objects);
            // The chapter's end does not end the investigation; EndDate is set only when the last
            // scene ends.
            Assert.Null(saved.EndDate);

            Assert.Equal(BeginSceneResult.Ok, await game.BeginScene(Id("5ce", 3), "POLICE-IN", false));
            Assert.Equal(EndSceneResult.Ok, await game.EndScene("POLICE-OUT", false));
            Assert.Equal(BeginSceneResult.Ok, await game.BeginScene(Id("5ce", 4), "FINAL-IN", false));
            Assert.Null((await SavedAsync()).EndDate);
            Assert.Equal(EndSceneResult.Ok, await game.EndScene("FINAL-OUT", false));
            saved = await SavedAsync();
            Assert.NotNull(saved.EndDate);
            Assert.Equal(investigationBegin, saved.BeginDate);
        }

        [Fact]
        public async Task AutomaticCluesFireAfterTheirTimeOrAfterTheirEntriesHaveBeenHeldForIt()
        {
            var game = await FreshSampleAsync();
            // Kept so the finally can restore it, since the position variable is process-wide and
            // later tests read it.
            var position = Environment.GetEnvironmentVariable("TORMENEX_POSITION");
            Environment.SetEnvironmentVariable("TORMENEX_POSITION", "48.87,2.34"); // 1.1 km from the greenhouse
            using var dialogs = new Recorder(game);
            try
            {
                await game.BeginScene(Id("5ce", 1), "HALL-IN", false);
                await game.EndScene("HALL-OUT", false);
                Assert.Equal(BeginSceneResult.Ok, await game.BeginScene(Id("5ce", 2)));
                // Index 1 is the garden, the second scene state.
                var begin = (await SavedAsync()).SceneStates[1].BeginDate.Value;

                // A clue is marked found after its rewards.
                var saved = await SavedWhenAsync(s => s.SceneStates[1].Clues.FoundClues.Contains(Id("c1e", 5)));
                // Clue c1e…5 fires no sooner than 3 s after the garden began.
                Assert.True(dialogs.At(Id("c1e", 5)) - begin >= TimeSpan.FromSeconds(3));
                // Its rewards are entry 7 and person 9e…2.
                Assert.True(HasLog(saved, 7));
                Assert.Contains(Id("9e", 2), saved.People.DiscoveredPeople);

                // The gardener waits for entry 8, which only the greenhouse's position gives.
                Assert.Null(dialogs.At(Id("c1e", 6)));
                // Into the greenhouse's range, so entry 8 arrives and the gardener's wait starts.
                Environment.SetEnvironmentVariable("TORMENEX_POSITION", "48.86,2.34");
                saved = await SavedWhenAsync(s => s.SceneStates[1].Clues.FoundClues.Contains(Id("c1e", 6)));
                // The gardener's entry 12 arrives at least 2 s after entry 8: the entry must be
                // held that long, not merely be present.
                Assert.True(Log(saved, 12).AddedDate - Log(saved, 8).AddedDate >= TimeSpan.FromSeconds(2));
            }
            finally
            {
                // Passing a null value removes the variable if it was not set before.
                Environment.SetEnvironmentVariable("TORMENEX_POSITION", position);
            }
        }

        [Fact]
        public async Task TriggerIfMissingClueFiresOnlyWhileItsEntryIsMissingAndAnOverdueSceneEndsWhenResumed()
        {
            var game = await FreshSampleAsync();
            using var dialogs = new Recorder(game);
            // Leaves the hall and the garden ended and scene 5ce…3, which is SceneStates[2],
            // begun.
            await PlayToInterrogationAsync(game);
            await game.ScanClue("AVEU");
            Assert.Equal(BeginSceneResult.Ok, await MoveSceneStartBackAsync(game, 2, TimeSpan.FromSeconds(21)));
            // With AVEU found, clue c1e…8 stays silent even 21 s plus 2.5 s into the scene, and
            // entry 14 is never given.
            await Task.Delay(2500);
            Assert.Null(dialogs.At(Id("c1e", 8)));
            Assert.False(HasLog(await SavedAsync(), 14));

            // A second run from a fresh reset, this time without AVEU.
            game = await FreshSampleAsync();
            await PlayToInterrogationAsync(game);
            Assert.Equal(BeginSceneResult.Ok, await MoveSceneStartBackAsync(game, 2, TimeSpan.FromSeconds(21)));
            var remaining = await game.GetRemainingTime();
            // The range fits a scene of 1800 s moved back 21 s: 1800 - 21 = 1779 s left, less up
            // to 2 s spent reloading.
            Assert.InRange(remaining, TimeSpan.FromSeconds(1777), TimeSpan.FromSeconds(1779.5));
            // Without AVEU the clue fires and gives entry 14.
            Assert.True(HasLog(await SavedWhenAsync(s => s.SceneStates[2].Clues.FoundClues.Contains(Id("c1e", 8))), 14));

            // Loaded from saved progress instead (as a guest mirrors it), an overdue scene is ended once paused and resumed.
            var mirrored = await SavedAsync();
            // Only this in-memory copy is aged by an hour; the saved progress is untouched until
            // the guest writes it.
            mirrored.SceneStates[2].BeginDate -= TimeSpan.FromHours(1);
            // Resolved by its concrete type and loaded from the state object rather than by ids.
            var guest = AppHost.Resolve<GameService>();
            await guest.LoadInvestigation(mirrored);
            await guest.PauseScene();
            await guest.ResumeScene();
            // Pausing and then resuming makes the guest end the overdue scene and save its
            // EndDate.
            await SavedWhenAsync(s => s.SceneStates[2].EndDate != null);
            // Paused again so its clocks stop before the test goes on with game.
            await guest.PauseScene();

            // The confrontation lasts 30 s: resumed 31 s after its start, it is ended with its stored code.
            await game.EndScene("POLICE-OUT", false);
            await game.BeginScene(Id("5ce", 4), "FINAL-IN", false);
            // With the confrontation's start moved 31 s back, resuming it ends the scene instead
            // of beginning it, and that also ends the investigation.
            Assert.Equal(BeginSceneResult.AlreadyCompleted, await MoveSceneStartBackAsync(game, 3, TimeSpan.FromSeconds(31)));
            var saved = await SavedAsync();
            Assert.NotNull(saved.SceneStates[3].EndDate);
            Assert.NotNull(saved.EndDate);
        }

        [Fact]
        public async Task GeolocatedCluesFireWithinTheirRadiusInKilometresOrOutsideItOnExitOnceTheirEntriesArePresent()
        {
            // Installs the sample, so its package is on disk to load and copy.
            await AppHost.OpenInstalledSampleAsync();
            var store = AppHost.Resolve<InvestigationDataStore>();
            // The sample's garden alone, with a second greenhouse clue that fires on leaving, once entry 8 is held.
            var definition = await store.LoadInvestigation(Sample);
            var garden = definition.Chapters[0].Scenes[1];
            var enter = garden.Clues.Single(c => c.Id == Id("c1e", 4));
            // A JSON round trip gives a deep copy, so editing exit leaves enter unchanged.
            var exit = JsonConvert.DeserializeObject<InvestigationClueJsonDto>(JsonConvert.SerializeObject(enter));
            exit.Id = Guid.NewGuid();
            exit.GeolocalizedInvestigationClue.TriggerOnExit = true;
            // Leaving fires exit only once entry 8 is held; the test expects entry 8 to be logged
            // before entry 2.
            exit.LogEntries = new List<Guid> { Id("1e", 2) };
            exit.RequiredLogEntries = new List<Guid> { Id("1e", 8) };
            garden.Clues = new List<InvestigationClueJsonDto> { enter, exit };
            // A new id, so the file written below sits beside the sample's package instead of
            // replacing it.
            definition.Id = Guid.NewGuid();
            definition.Chapters = new List<InvestigationChapterJsonDto> { definition.Chapters[0] };
            definition.Chapters[0].Scenes = new List<InvestigationSceneJsonDto> { garden };
            var file = Path.Combine(store.GetInvestigationLocalPackagesDirectory(), definition.Id.ToString());
            File.WriteAllText(file, JsonConvert.SerializeObject(definition));

            // A GameService built by hand over the app's services, so the app's own IGameService
            // and its dialog handler are left alone.
            var game = new GameService(store, AppHost.Resolve<IUserInvestigationService>(), AppHost.Resolve<IEventAggregator>(),
                AppHost.Resolve<ModelConverter>(), AppHost.Resolve<IExceptionTracker>());
            var position = Environment.GetEnvironmentVariable("TORMENEX_POSITION");
            using var dialogs = new Recorder(game);
            try
            {
                // A player id of its own keeps this run's progress apart from T-0001's.
                await game.LoadInvestigation(definition.Id, "geo-" + definition.Id, "Alice Martin", "Les Limiers");
                Environment.SetEnvironmentVariable("TORMENEX_POSITION", "48.8611,2.34"); // 122 m away
                Assert.Equal(BeginSceneResult.Ok, await game.BeginScene(garden.Id));
                // Outside the radius nothing fires: there is no dialog after 2.5 s.
                await Task.Delay(2500);
                Assert.Empty(dialogs.Inputs);

                Environment.SetEnvironmentVariable("TORMENEX_POSITION", "48.8608,2.34"); // 89 m away
                // At 89 m the enter clue fires, so its radius lies between 89 m and 122 m.
                await AppHost.WaitUntilAsync(() => dialogs.At(enter.Id) != null);
                await Task.Delay(1500);
                // While the position is still inside, the exit clue waits.
                Assert.Null(dialogs.At(exit.Id));

                Environment.SetEnvironmentVariable("TORMENEX_POSITION", "48.8611,2.34");
                // Back outside, the exit clue fires; 100% means both clues are found.
                await AppHost.WaitUntilAsync(() => game.GetSceneCompletionPercent().Result == 100);
                Assert.Equal(2, dialogs.Inputs.Count);
                // Reversed, the single group's items read 8 then 2, the order in which the two
                // clues fired.
                Assert.Equal(new[] { 8, 2 }, (await game.GetLogEntries()).Single().Items.Select(i => i.Num).Reverse());
            }
            finally
            {
                Environment.SetEnvironmentVariable("TORMENEX_POSITION", position);
                // The extra package is deleted even when an assertion fails.
                File.Delete(file);
            }
        }

        /// <summary>The app's GameService over the sample with T-0001's progress cleared, as after the detail page's reset.</summary>
        static async Task<IGameService> FreshSampleAsync()
        {
            // Opens the installed sample through the UI first, so the package is on disk and the
            // app is on its detail page.
            await AppHost.OpenInstalledSampleAsync();
            var game = AppHost.Resolve<IGameService>();
            // Stops the previous test's scene clocks before its progress is cleared, so they
            // cannot save over the reset.
            await game.PauseScene();
            await AppHost.Resolve<IUserInvestigationService>().Reset(Player, Sample);
            // Reloads so the service's in-memory state matches the cleared save.
            await game.LoadInvestigation(Sample, Player, "Alice Martin", "Les Limiers");
            return game;
        }

        static async Task PlayToInterrogationAsync(IGameService game)
        {
            await game.BeginScene(Id("5ce", 1), "HALL-IN", false);
            await game.EndScene("HALL-OUT", false);
            await game.BeginScene(Id("5ce", 2));
            await game.EndScene();
            Assert.Equal(BeginSceneResult.Ok, await game.BeginScene(Id("5ce", 3), "POLICE-IN", false));
        }

        /// <summary>Saved progress with a scene begun earlier, reloaded and resumed as the scene list does.</summary>
        static async Task<BeginSceneResult> MoveSceneStartBackAsync(IGameService game, int scene, TimeSpan by)
        {
            // Paused first so a running scene clock cannot save over the edited date.
            await game.PauseScene();
            var service = AppHost.Resolve<IUserInvestigationService>();
            var state = await service.GetUserInvestigationState(Player, Sample);
            // BeginDate is nullable: a scene that was never begun stays null, since subtracting
            // from null gives null.
            state.SceneStates[scene].BeginDate -= by;
            await service.Save(state);
            await game.LoadInvestigation(Sample, Player, "Alice Martin", "Les Limiers");
            // Returns the resume's result, so callers see Ok or AlreadyCompleted.
            return await game.BeginScene(state.SceneStates[scene].SceneId);
        }

        static Task<UserInvestigationState> SavedAsync()
            => AppHost.Resolve<IUserInvestigationService>().GetUserInvestigationState(Player, Sample);

        static async Task<UserInvestigationState> SavedWhenAsync(Func<UserInvestigationState, bool> condition)
        {
            // Reads, tests the condition, then checks the deadline, so a match found late is still
            // returned; otherwise it reads again every 50 ms for up to AppHost.Timeout.
            var until = DateTime.UtcNow + AppHost.Timeout;
            while (true)
            {
                var saved = await SavedAsync();
                if (condition(saved))
                    return saved;
                if (DateTime.UtcNow > until)
                    throw new TimeoutException("Saved progress not reached in time.");
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Single throws when the entry is absent or present twice.
        /// </summary>
        static LogEntryState Log(UserInvestigationState state, int num) => state.Log.Entries.Single(e => e.Id == Id("1e", num));

        static bool HasLog(UserInvestigationState state, int num) => state.Log.Entries.Any(e => e.Id == Id("1e", num));

        /// <summary>
        /// Example: Id("5ce", 3) pads the prefix to 5ce00000 and gives
        /// 5ce00000-0000-0000-0000-000000000003. A prefix longer than 8 characters is not cut, and
        /// a negative n adds a sign, so Guid.Parse throws in both cases.
        /// </summary>
        static Guid Id(string prefix, int n) => Guid.Parse($"{prefix.PadRight(8, '0')}-0000-0000-0000-{n:D12}");

        /// <summary>
        /// Parses the last 12 characters as a decimal number, which fits ids made by Id: the
        /// example above gives back 3.
        /// </summary>
        static int Num(Guid id) => int.Parse(id.ToString()[^12..]);

        /// <summary>
        /// Lowercase 64-character hex of the UTF-8 bytes; Convert.ToHexString itself gives
        /// uppercase.
        /// </summary>
        static string Sha256(string text)
            => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        /// <summary>Stands in the scene page's DialogHandler, which accepts every dialog, recording each; puts the previous one back.</summary>
        sealed class Recorder : IDisposable
        {
            readonly IGameService _game;
            readonly Func<DialogHandlerInput, Task<bool>> _previous;
            /// <summary>
            /// Locked because the handler can be called from another thread while the test thread
            /// reads the list.
            /// </summary>
            readonly List<(DateTimeOffset At, DialogHandlerInput Input)> _seen = new();

            public Recorder(IGameService game)
            {
                _game = game;
                _previous = game.DialogHandler;
                // Answers every dialog at once with true, stamping it with the local time of its
                // arrival.
                game.DialogHandler = input =>
                {
                    lock (_seen)
                        _seen.Add((DateTimeOffset.Now, input));
                    return Task.FromResult(true);
                };
            }

            public List<DialogHandlerInput> Inputs
            {
                // Copies under the lock, so callers iterate a snapshot.
                get { lock (_seen) return _seen.Select(s => s.Input).ToList(); }
            }

            /// <summary>
            /// Throws if no dialog has been seen yet.
            /// </summary>
            public DialogHandlerInput Last => Inputs.Last();

            /// <summary>When the dialog of this clue was first shown, or null.</summary>
            public DateTimeOffset? At(Guid clue)
            {
                lock (_seen)
                    return _seen.Where(s => s.Input.Clue?.Id == clue).Select(s => (DateTimeOffset?)s.At).FirstOrDefault();
            }

            public void Dispose()
            {
                // Pauses first so timed clues stop firing before the previous handler is put back.
                _game.PauseScene();
                _game.DialogHandler = _previous;
            }
        }
    }
}
