/*
 * Drives one player's progress through an investigation. It loads the investigation definition and
 * the player's saved state, opens and closes scenes behind hashed scan codes, and hands out clues,
 * log entries, people and inventory objects when the player scans codes, analyses body parts,
 * opens objects or reaches places. A Load method has to run first, because most members read the
 * shared fields _investigation, _userInvestigationState, _sceneState and _currentScene. Starting
 * or resuming a scene replaces _ctsScene and launches a timer loop and a geolocation loop, which
 * fire clues through DialogHandler and end the scene when its time runs out. Each change is saved
 * through the user investigation service and announced with Prism events.
 */
using Microsoft.AppCenter.Crashes;
using Tormenex.Manager.Game;
using Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.InvestigationDataStore;
using Tormenex.Mobile.Forms.Services.UserInvestigation;
using Tormenex.Mobile.Forms.Services.UserInvestigation.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Prism.Events;
using Xamarin.Essentials;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    /// <summary>
    /// Holds the state of a single player and a single investigation at a time. Loading another
    /// investigation overwrites every cached field, so one instance cannot follow two games at
    /// once.
    /// </summary>
    public class GameService : IGameService
    {
        /// <summary>
        /// Token source shared by the timer loop and the geolocation loop of the active scene. Each
        /// caller swaps it out with Interlocked.Exchange before cancelling and disposing it, so a
        /// second caller gets null instead of a source that is already disposed.
        /// </summary>
        private CancellationTokenSource _ctsScene;
        /// <summary>
        /// Player identity and display names. SubstitutePeopleIdentifiers reads the two names, and
        /// only the id-based LoadInvestigation sets them; the state-based overload leaves them as
        /// they were.
        /// </summary>
        private string _userId;
        private string _playerName;
        private string _teamName;
        /// <summary>
        /// Definition of the loaded investigation. All scene, clue, object, person and log entry
        /// lookups by id go through this object graph.
        /// </summary>
        private InvestigationJsonDto _investigation;
        /// <summary>
        /// Definition and saved state of the scene being played. BeginScene sets them together, and
        /// EndScene, the loops and the inventory and clue methods all assume they refer to the same
        /// scene.
        /// </summary>
        private InvestigationSceneJsonDto _currentScene;
        private UserInvestigationState _userInvestigationState;
        private UserInvestigationSceneState _sceneState;
        private readonly InvestigationDataStore.InvestigationDataStore _investigationDataStore;
        private readonly IUserInvestigationService _userInvestigationService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ModelConverter _modelConverter;
        private readonly IExceptionTracker _exceptionTracker;

        public GameService(InvestigationDataStore.InvestigationDataStore investigationDataStore, IUserInvestigationService userInvestigationService, IEventAggregator eventAggregator, ModelConverter modelConverter, IExceptionTracker exceptionTracker)
        {
            _investigationDataStore = investigationDataStore;
            _userInvestigationService = userInvestigationService;
            _eventAggregator = eventAggregator;
            _modelConverter = modelConverter;
            _exceptionTracker = exceptionTracker;
        }

        #region Properties
        /// <summary>
        /// Receives a DialogHandlerInput that describes the outcome of a player action or of a
        /// triggered clue. Its bool result decides whether rewards are granted. ScanClue,
        /// StartBodyPartAnalysis, OpenInventoryObject and PickClueChoice call it directly, so it
        /// must be assigned before they run. The two loops treat a null handler as declined.
        /// </summary>
        public Func<DialogHandlerInput, Task<bool>> DialogHandler
        {
            get;
            set;
        }
        /// <summary>
        /// Awaited by the timer loop after it ends a scene whose time is up. Returning true stops
        /// that loop at once. Returning false, or leaving the handler null, lets the current pass
        /// finish.
        /// </summary>
        public Func<Task<bool>> SceneTimeoutHandler
        {
            get;
            set;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Clears every cached field first, so a failing load does not leave the previous
        /// investigation mixed with the new one. When the player has no saved state, a fresh one is
        /// built in memory with one scene state per scene, ordered by chapter Order and then scene
        /// Order. For example, chapters A (scenes a1, a2) and B (scene b1) give [a1, a2, b1].
        /// BeginScene relies on this order for unlocking. The new state is not saved here, and
        /// _sceneState stays null until a scene is begun, so ResumeScene does nothing after this
        /// overload.
        /// </summary>
        public async Task LoadInvestigation(Guid investigationId, string userId, string playerName, string teamName)
        {
            _investigation = null;
            _currentScene = null;
            _userInvestigationState = null;
            _sceneState = null;
            _userId = userId;
            _playerName = playerName;
            _teamName = teamName;
            _investigation = await _investigationDataStore.LoadInvestigation(investigationId)
                .ConfigureAwait(false);
            _userInvestigationState = await _userInvestigationService.GetUserInvestigationState(_userId, _investigation.Id)
                .ConfigureAwait(false);
            if (_userInvestigationState == null)
            {
                // This state exists only in memory until a later call to Save, such as a
                // successful BeginScene.
                _userInvestigationState = new UserInvestigationState
                {
                    Id = Guid.NewGuid(),
                    InvestigationId = investigationId,
                    UserId = _userId,
                    SceneStates = _investigation.Chapters.OrderBy(o => o.Order)
                        .SelectMany(o => o.Scenes.OrderBy(i => i.Order))
                        .Select(o => new UserInvestigationSceneState { SceneId = o.Id })
                        .ToList()
                };
            }
        }

        /// <summary>
        /// Restores a game from a saved state. The current scene is the one begun but not yet
        /// ended; if several match, the one begun most recently wins. Unlike the id-based overload,
        /// this one neither resets the player and team names nor creates scene states.
        /// </summary>
        public async Task LoadInvestigation(UserInvestigationState userInvestigationState)
        {
            _userInvestigationState = userInvestigationState;
            _userId = userInvestigationState.UserId;
            _investigation = await _investigationDataStore.LoadInvestigation(userInvestigationState.InvestigationId)
                .ConfigureAwait(false);
            _sceneState = _userInvestigationState.SceneStates.Where(o => o.BeginDate.HasValue && !o.EndDate.HasValue)
                .OrderByDescending(o => o.BeginDate)
                .FirstOrDefault();
            _currentScene = _investigation.Chapters.SelectMany(o => o.Scenes)
                .FirstOrDefault(o => o.Id == _sceneState.SceneId);
        }

        /// <summary>
        /// The view model of chapters and scenes comes entirely from ModelConverter, using the
        /// cached state and definition.
        /// </summary>
        public Task<List<ChapterListItem>> GetInvestigationScenes()
        {
            return _modelConverter.Convert(_userInvestigationState, _investigation);
        }

        /// <summary>
        /// Opens a scene without a code where possible. A scene never begun stays locked while any
        /// earlier entry in SceneStates lacks a BeginDate or an EndDate. If it is unlocked and has
        /// no begin code it starts at once; otherwise the caller is told a scan code is needed. A
        /// scene begun but not ended becomes current and either restarts its loops or, once its
        /// duration has passed, is ended and reported AlreadyCompleted. A scene already ended is
        /// only reported as AlreadyCompleted.
        /// </summary>
        public async Task<BeginSceneResult> BeginScene(Guid id)
        {
            var sceneState = _userInvestigationState.SceneStates.FirstOrDefault(o => o.SceneId == id);
            var scene = _investigation.Chapters.SelectMany(o => o.Scenes)
                .FirstOrDefault(o => o.Id == id);
            // A missing state is appended at the end of the list, so in the unlock check every
            // previously known scene counts as earlier.
            if (sceneState == null)
            {
                sceneState = new UserInvestigationSceneState { SceneId = id };
                _userInvestigationState.SceneStates.Add(sceneState);
            }

            if (sceneState.BeginDate == null)
            {
                // on regarde si aucune des scenes précédentes n'a pas été terminée
                // si c'est le cas, on retourne le code erreur
                if (_userInvestigationState.SceneStates.Take(_userInvestigationState.SceneStates
                        .IndexOf(sceneState)).Any(o => !o.BeginDate.HasValue || !o.EndDate.HasValue))
                {
                    // Example: with SceneStates [a1 ended, a2 begun and not ended, b1],
                    // BeginScene(b1) takes the first two entries, finds a2 without an EndDate and
                    // returns NotUnlockableYet.
                    return BeginSceneResult.NotUnlockableYet;
                }

                // pas de scancode on lance la scene juste en passant le code de la scene pour
                // comparaison
                if (string.IsNullOrWhiteSpace(scene.BeginScanCode))
                {
                    // The scene's own empty or whitespace code is passed with isHashed true, so
                    // the overload compares that value with itself and the match always succeeds.
                    return await BeginScene(id, scene.BeginScanCode, true);
                }

                // sinon on retourne le code erreur signalant qu'on a besoin d'un scancode pour
                // pouvoir commencer la scene
                return BeginSceneResult.NeedsScanCode;
            }

            if (sceneState.EndDate == null)
            {
                _sceneState = sceneState;
                _currentScene = scene;
                // Elapsed time is measured from BeginDate to the wall clock, so a pause does not
                // stop it. Example: begun at 10:00 with a 30-minute duration and resumed at 10:45,
                // the 45 minutes elapsed are at least 30, so the scene is ended. Passing the
                // stored EndScanCode with isHashed true makes EndScene's comparison match even
                // when the scene normally needs a code.
                if ((DateTimeOffset.Now - sceneState.BeginDate) >= scene.Duration)
                {
                    await EndScene(scene.EndScanCode, true);
                    return BeginSceneResult.AlreadyCompleted;
                }

                // Any loops from a previous scene or resume are stopped before new ones start, so
                // at most one pair keeps ticking against _currentScene.
                var ctsScene = Interlocked.Exchange(ref _ctsScene, null);
                ctsScene?.Cancel();
                ctsScene?.Dispose();

                _ctsScene = new CancellationTokenSource();
                // Neither loop task is awaited. TimerLoop runs on a pool thread, and
                // GeolocationLoop continues asynchronously after its first await. Each loop
                // catches its own exceptions on every pass.
                TimerLoop(_ctsScene.Token);
                GeolocationLoop(_ctsScene.Token);

                return BeginSceneResult.Ok;
            }

            return BeginSceneResult.AlreadyCompleted;
        }

        /// <summary>
        /// Starts a scene when the given code matches its BeginScanCode. A raw code is hashed to
        /// lowercase hex SHA-256 of its UTF-8 bytes, 64 characters, without changing its case.
        /// Unlike the one-argument overload, this one does not look at earlier scenes or at an
        /// existing BeginDate, so a matching code always resets the scene's BeginDate to now. The
        /// investigation's own BeginDate is set only the first time any scene starts.
        /// </summary>
        public async Task<BeginSceneResult> BeginScene(Guid id, string scanCode, bool isHashed)
        {
            var sceneState = _userInvestigationState.SceneStates.FirstOrDefault(o => o.SceneId == id);
            var scene = _investigation.Chapters.SelectMany(o => o.Scenes)
                .FirstOrDefault(o => o.Id == id);
            if (sceneState == null)
            {
                sceneState = new UserInvestigationSceneState { SceneId = id };
                _userInvestigationState.SceneStates.Add(sceneState);
            }

            if (scene == null)
            {
                // Raised after a missing scene state has already been appended to SceneStates.
                throw new InvalidOperationException("scene is null");
            }

            string hashedScanCode = null;
            if (!isHashed)
            {
                using (var sha256 = SHA256.Create())
                {
                    sha256.Initialize();
                    hashedScanCode = string.Concat(sha256.ComputeHash(Encoding.UTF8.GetBytes(scanCode))
                        .Select(o => o.ToString("x2")));
                }
            }
            else
            {
                // A pre-hashed value is compared exactly as given, so it must use the same
                // lowercase hex form as the stored code.
                hashedScanCode = scanCode;
            }

            if (scene.BeginScanCode == hashedScanCode)
            {
                if (!_userInvestigationState.BeginDate.HasValue)
                {
                    _userInvestigationState.BeginDate = DateTimeOffset.Now;
                }

                _sceneState = sceneState;
                // Remaining time, log entry times and inventory FoundTime values are all measured
                // from this BeginDate.
                _sceneState.BeginDate = DateTimeOffset.Now;
                _currentScene = _investigation.Chapters.SelectMany(o => o.Scenes)
                    .FirstOrDefault(o => o.Id == id);
                // The begin is saved before the loops start, so the stored state records that the
                // scene started even if a loop later fails.
                await _userInvestigationService.Save(_userInvestigationState)
                    .ConfigureAwait(false);

                var ctsScene = Interlocked.Exchange(ref _ctsScene, null);
                ctsScene?.Cancel();
                ctsScene?.Dispose();

                _ctsScene = new CancellationTokenSource();
                TimerLoop(_ctsScene.Token);
                GeolocationLoop(_ctsScene.Token);

                return BeginSceneResult.Ok;
            }

            return BeginSceneResult.WrongScanCode;
        }

        /// <summary>
        /// Only cancels the loops; scene state and dates are untouched. Because GetRemainingTime
        /// uses BeginDate and the wall clock, the scene's time keeps running while paused. The
        /// returned task is already completed.
        /// </summary>
        public Task PauseScene()
        {
            var ctsScene = Interlocked.Exchange(ref _ctsScene, null);
            ctsScene?.Cancel();
            ctsScene?.Dispose();

            return Task.FromResult(false);
        }

        /// <summary>
        /// Restarts both loops only when an investigation, a user, a current scene and its state
        /// are all loaded. Otherwise it is a no-op, for example right after the id-based
        /// LoadInvestigation.
        /// </summary>
        public Task ResumeScene()
        {
            if (_userId != null && _currentScene != null && _investigation != null && _sceneState != null && _userInvestigationState != null)
            {
                var ctsScene = Interlocked.Exchange(ref _ctsScene, null);
                ctsScene?.Cancel();
                ctsScene?.Dispose();

                _ctsScene = new CancellationTokenSource();
                TimerLoop(_ctsScene.Token);
                GeolocationLoop(_ctsScene.Token);
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Closes the current scene. It returns NeedsScanCode when the scene has an end code and
        /// none was given. It compares the hashed code, and on a match it stops the loops, sets
        /// EndDate, grants the rewards of the whole chapter when this was the chapter's last scene,
        /// stamps the investigation's EndDate after the very last scene, and saves. TimerLoop and
        /// BeginScene call it with the stored hash to force an end.
        /// </summary>
        public async Task<EndSceneResult> EndScene(string scanCode, bool isHashed)
        {
            if (_sceneState == null)
            {
                throw new InvalidOperationException("_sceneState is null");
            }

            var scene = _investigation.Chapters.SelectMany(o => o.Scenes)
                .FirstOrDefault(o => o.Id == _sceneState.SceneId);
            if (scene == null)
            {
                throw new InvalidOperationException("scene is null");
            }

            // On vérifie si un code est nécessaire pour terminer la scene
            if (!string.IsNullOrWhiteSpace(scene.EndScanCode) && string.IsNullOrWhiteSpace(scanCode))
            {
                // Example: EndScanCode set and scanCode "" returns NeedsScanCode, and nothing is
                // changed or saved.
                return EndSceneResult.NeedsScanCode;
            }

            if (string.IsNullOrWhiteSpace(scene.EndScanCode))
            {
                // With no end code required, any code the caller supplied is discarded, so the
                // comparison below always matches.
                scanCode = scene.EndScanCode;
                isHashed = true;
            }
            string hashedScanCode = null;
            if (!isHashed)
            {
                using (var sha256 = SHA256.Create())
                {
                    sha256.Initialize();
                    hashedScanCode = string.Concat(sha256.ComputeHash(Encoding.UTF8.GetBytes(scanCode))
                        .Select(o => o.ToString("x2")));
                }
            }
            else
            {
                hashedScanCode = scanCode;
            }

            if (scene.EndScanCode == hashedScanCode)
            {
                // The loops are cancelled before EndDate is set, so they do not tick against a
                // finished scene. When EndScene is called from inside TimerLoop, this cancels the
                // loop that called it.
                // Taken atomically, since the timer loop ends a scene on a pool thread while the UI pauses, resumes or begins one.
                var ctsScene = Interlocked.Exchange(ref _ctsScene, null);
                ctsScene?.Cancel();
                ctsScene?.Dispose();

                // Once EndDate is set, BeginScene reports this scene as AlreadyCompleted, and
                // later scenes pass its unlock check.
                _sceneState.EndDate = DateTimeOffset.Now;
                // The == below compares references. This works because _currentScene and
                // chapter.Scenes both come from the same _investigation object graph.
                var chapter = _investigation.Chapters.FirstOrDefault(o => o.Scenes.Any(i => i.Id == _currentScene.Id));
                if (chapter.Scenes.OrderBy(o => o.Order).LastOrDefault() == _currentScene)
                {
                    // Hands out the rewards of every clue of every scene in the chapter, whether
                    // or not the player found them. Clue ids go into the current _sceneState's
                    // found list. Log entries from clues, and from the objects those clues give,
                    // are attributed to their own scene. People from clues and from those objects
                    // are added. The objects themselves are not put in the inventory.
                    foreach (var sceneToGive in chapter.Scenes.OrderBy(o => o.Order))
                    {
                        var sceneState = _userInvestigationState.SceneStates.FirstOrDefault(o => o.SceneId == sceneToGive.Id);
                        var clues = sceneToGive.Clues.Select(o => o.Id)
                            .ToList();
                        var logEntries = sceneToGive.Clues.Where(o => o.LogEntries != null).SelectMany(o => o.LogEntries)
                            .ToList();
                        var objects = sceneToGive.Clues.Where(o => o.Objects != null).SelectMany(o => o.Objects)
                            .ToList();
                        var persons = sceneToGive.Clues.Where(o => o.People != null).SelectMany(o => o.People)
                            .ToList();
                        var logEntriesFromObjects = _investigation.Objects.Where(o => objects.Contains(o.Id))
                            .Where(o => o.LogEntries != null)
                            .SelectMany(o => o.LogEntries)
                            .ToList();
                        var personsFromObjects = _investigation.Objects.Where(o => objects.Contains(o.Id))
                            .Where(o => o.People != null)
                            .SelectMany(o => o.People)
                            .ToList();
                        // AddFoundClues writes into _sceneState, so clue ids from other scenes of
                        // the chapter also end up in the current scene's list, which
                        // GetSceneCompletionPercent then counts.
                        await AddFoundClues(clues.ToArray()).ConfigureAwait(false);
                        // Handed-out log entries are dated one second before the scene's nominal
                        // end and flagged offeredToUser. Example: begun at 14:00 with a 45-minute
                        // duration gives 14:44:59. A scene never begun falls back to
                        // DateTimeOffset.MinValue plus its duration.
                        var endDate = sceneState.BeginDate.GetValueOrDefault()
                            .Add(sceneToGive.Duration);
                        await AddLogEntries(endDate.AddSeconds(-1), true, sceneToGive.Id, logEntries.Concat(logEntriesFromObjects).ToArray())
                            .ConfigureAwait(false);
                        await AddPersons(persons.Concat(personsFromObjects).ToArray())
                            .ConfigureAwait(false);
                    }
                }
                // Walks every scene across chapters in Order and scene Order, so only the scene
                // that comes last overall stamps the investigation's end.
                if (_investigation.Chapters.OrderBy(o => o.Order)
                        .SelectMany(o => o.Scenes.OrderBy(i => i.Order))
                        .LastOrDefault() == scene)
                {
                    // Only the first completion is recorded, so replaying the last scene does not
                    // move the end date.
                    if (!_userInvestigationState.EndDate.HasValue)
                    {
                        _userInvestigationState.EndDate = DateTimeOffset.Now;
                    }
                }

                await _userInvestigationService.Save(_userInvestigationState)
                    .ConfigureAwait(false);

                return EndSceneResult.Ok;
            }

            // A wrong code leaves the loops running and saves nothing.
            return EndSceneResult.WrongScanCode;
        }

        /// <summary>
        /// Returns Duration minus the time elapsed since BeginDate, which goes negative once the
        /// scene overruns. TimerLoop relies on that sign. Example: 30 minutes long and begun 35
        /// minutes ago gives -5 minutes. It throws if the current scene has no BeginDate, because
        /// of .Value.
        /// </summary>
        public Task<TimeSpan> GetRemainingTime()
        {
            return Task.FromResult(_currentScene.Duration - (DateTimeOffset.Now - _sceneState.BeginDate.Value));
        }

        /// <summary>
        /// Found clues over the current scene's clues, times 100, rounded with Math.Round's default
        /// to-even rule. Example: 1 of 8 is 12.5, which rounds to 12, and 3 of 8 is 37.5, which
        /// rounds to 38. A scene without clues reports 0. The whole found list is counted,
        /// including ids added at chapter end, so the value is not capped at 100.
        /// </summary>
        public Task<int> GetSceneCompletionPercent()
        {
            var percent = 0;
            if (_currentScene.Clues.Count > 0)
            {
                percent = (int)Math.Round((double)_sceneState.Clues.FoundClues.Count / _currentScene.Clues.Count * 100, 0);
            }

            return Task.FromResult(percent);
        }

        /// <summary>
        /// Lists only the current scene's inventory, newest find first. FoundTime is measured from
        /// the scene's BeginDate, and an object stays IsNew until it is opened. Unlockable objects
        /// with unlock details become UnlockableInventoryListItem, which carries the lock type and
        /// code length the view needs to ask for a password.
        /// </summary>
        public Task<List<InventoryListItem>> GetInventory()
        {
            var result = new List<InventoryListItem>();
            foreach (var objectState in _sceneState.Inventory.Objects.OrderByDescending(o => o.FoundDateTime))
            {
                var objectDefinition = _investigation.Objects.FirstOrDefault(o => o.Id == objectState.Id);
                if (objectDefinition.Type == InvestigationObjectType.Unlockable.Id && objectDefinition.UnlockableInvestigationObject != null)
                {
                    result.Add(new UnlockableInventoryListItem
                    {
                        Id = objectDefinition.Id,
                        Name = objectDefinition.Name,
                        FoundTime = objectState.FoundDateTime - _sceneState.BeginDate.Value,
                        IsNew = !objectState.UsedDateTime.HasValue,
                        Type = objectDefinition.Type,
                        LockType = objectDefinition.UnlockableInvestigationObject.LockType,
                        CodeLength = objectDefinition.UnlockableInvestigationObject.PasswordLength
                    });
                }
                else
                {
                    result.Add(new InventoryListItem
                    {
                        Id = objectDefinition.Id,
                        Name = objectDefinition.Name,
                        FoundTime = (objectState.FoundDateTime - _sceneState.BeginDate.Value),
                        IsNew = !objectState.UsedDateTime.HasValue,
                        Type = objectDefinition.Type
                    });
                }
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// Groups the whole investigation log by scene. Entries are visited newest first, so groups
        /// appear in the order of their newest entry and items inside each group are newest first.
        /// Time is measured from the owning scene's BeginDate, so an entry handed out at chapter
        /// end shows the scene's duration minus one second. Title and text go through person-name
        /// substitution, so results change when people are matched.
        /// </summary>
        public Task<List<LogSceneGroup>> GetLogEntries()
        {
            var result = new List<LogSceneGroup>();
            foreach (var logEntryState in _userInvestigationState.Log.Entries.OrderByDescending(o => o.AddedDate))
            {
                var logEntryDefinition = _investigation.LogEntries.FirstOrDefault(o => o.Id == logEntryState.Id);
                var scene = _investigation.Chapters.SelectMany(o => o.Scenes)
                    .FirstOrDefault(o => o.Id == logEntryState.SceneId);
                // The scene's position in the global chapter-then-scene order, for example 0 for
                // the first scene of the first chapter. It is sent as SceneOrder so views can sort
                // groups in play order instead of log order.
                var sceneIndex = _investigation.Chapters.OrderBy(o => o.Order)
                    .SelectMany(o => o.Scenes.OrderBy(i => i.Order))
                    .ToList()
                    .IndexOf(scene);
                var sceneState = _userInvestigationState.SceneStates.FirstOrDefault(o => o.SceneId == scene.Id);
                var sceneGroup = result.FirstOrDefault(o => o.SceneId == scene.Id);
                if (sceneGroup == null)
                {
                    sceneGroup = new LogSceneGroup
                    {
                        SceneId = scene.Id,
                        SceneName = scene.Name,
                        SceneOrder = sceneIndex,
                        Items = new List<LogEntryListItem>()
                    };
                    result.Add(sceneGroup);
                }
                var item = new LogEntryListItem
                {
                    Id = logEntryState.Id,
                    Num = logEntryDefinition.Num,
                    Title = SubstitutePeopleIdentifiers(logEntryDefinition.Title),
                    Text = SubstitutePeopleIdentifiers(logEntryDefinition.Message),
                    ImageFileId = logEntryDefinition.ImageFileId,
                    VideoFileId = logEntryDefinition.VideoFileId,
                    Time = (logEntryState.AddedDate - sceneState.BeginDate.Value)
                };
                sceneGroup.Items.Add(item);
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// Matched pairs come first, newest match first, and both sides are flagged IsMatched.
        /// Discovered people not already listed are then added to the anonymous or identified list
        /// according to IsAnonymous. The Any checks keep each person from appearing twice.
        /// </summary>
        public Task<PeopleMatchings> GetPeople()
        {
            var result = new PeopleMatchings();
            foreach (var matchingState in _userInvestigationState.People.Matchings.OrderByDescending(o => o.MatchingDateTime))
            {
                var anonymousPersonDefinition = _investigation.People.FirstOrDefault(o => o.Id == matchingState.AnonymousId);
                var identifiedPersonDefinition = _investigation.People.FirstOrDefault(o => o.Id == matchingState.IdentifiedId);
                result.AnonymousPeople.Add(new PersonListItem
                {
                    Id = anonymousPersonDefinition.Id,
                    Name = anonymousPersonDefinition.Name,
                    IsMatched = true
                });
                result.IdentifiedPeople.Add(new PersonListItem
                {
                    Id = identifiedPersonDefinition.Id,
                    Name = identifiedPersonDefinition.Name,
                    IsMatched = true
                });
            }
            foreach (var personId in _userInvestigationState.People.DiscoveredPeople)
            {
                var person = _investigation.People.FirstOrDefault(o => o.Id == personId);
                if (person.IsAnonymous)
                {
                    if (!result.AnonymousPeople.Any(o => o.Id == person.Id))
                    {
                        result.AnonymousPeople.Add(new PersonListItem
                        {
                            Id = person.Id,
                            Name = person.Name
                        });
                    }
                }
                else
                {
                    if (!result.IdentifiedPeople.Any(o => o.Id == person.Id))
                    {
                        result.IdentifiedPeople.Add(new PersonListItem
                        {
                            Id = person.Id,
                            Name = person.Name
                        });
                    }
                }
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// Builds the questions for the chapter that contains the current scene, taking only scenes
        /// of that chapter the player has begun, in scene Order and then question Order.
        /// </summary>
        public Task<List<SceneQuestion>> GetQuestions()
        {
            var result = new List<SceneQuestion>();
            // The number advances for every question in the sequence, including hidden ones, so
            // numbers stay stable as questions unlock. Example: q1 visible, q2 hidden, q3 visible
            // are shown as 1 and 3.
            int questionNumber = 1;

            foreach (var questionDefinition in _investigation.Chapters
                .Where(o => o.Scenes.Any(i => i.Id == _currentScene.Id))
                .SelectMany(o => o.Scenes.Where(i => _userInvestigationState.SceneStates.Any(s => s.SceneId == i.Id && s.BeginDate.HasValue)).OrderBy(i => i.Order))
                .SelectMany(o => o.Questions.OrderBy(q => q.Order))
                .ToList())
            {
                // Every required person must have been discovered. No list, or an empty list,
                // means no requirement.
                if (questionDefinition.RequiredPeople == null || !questionDefinition.RequiredPeople.Any()
                    || questionDefinition.RequiredPeople.Count(o => _userInvestigationState.People.DiscoveredPeople.Any(i => i == o))
                        == questionDefinition.RequiredPeople.Count)
                {
                    // Unlike the people rule, one logged entry from RequiredLogEntries is enough
                    // to show the question.
                    if (questionDefinition.RequiredLogEntries == null || !questionDefinition.RequiredLogEntries.Any()
                        || questionDefinition.RequiredLogEntries.Any(o => _userInvestigationState.Log.Entries.Any(i => i.Id == o)))
                    {
                        var question = new SceneQuestion
                        {
                            Id = questionDefinition.Id,
                            Number = questionNumber,
                            Title = SubstitutePeopleIdentifiers(questionDefinition.Text),
                            Answers = questionDefinition.Answers.Select(answerDefinition =>
                            {
                                var answerState = _userInvestigationState.Questions.Answers.FirstOrDefault(o =>
                                    o.QuestionId == questionDefinition.Id &&
                                    o.AnswerId == answerDefinition.Id);
                                // IsChecked reflects whether this exact question and answer pair
                                // has been saved by ToggleAnswer.
                                return new SceneAnswer
                                {
                                    Id = answerDefinition.Id,
                                    QuestionId = questionDefinition.Id,
                                    Title = SubstitutePeopleIdentifiers(answerDefinition.Text),
                                    IsChecked = answerState != null
                                };
                            }).ToList()
                        };
                        result.Add(question);
                    }
                }
                ++questionNumber;
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// Starts the recursion at root parts, those whose ParentBodyPartId is null, and returns
        /// them as a tree.
        /// </summary>
        public async Task<List<BodyPartItem>> GetBodyParts()
        {
            return await GetBodyParts(_investigation.BodyParts, null);
        }

        /// <summary>
        /// Aspects whose ApplicableBodyParts include the given part, sorted by name. An unknown id
        /// gives an empty list.
        /// </summary>
        public Task<List<BodyPartAspectItem>> GetBodyPartAspects(Guid bodyPartId)
        {
            var result = new List<BodyPartAspectItem>();
            foreach (BodyPartAspectJsonDto aspect in _investigation.BodyPartAspects
                .Where(o => o.ApplicableBodyParts.Any(i => i == bodyPartId))
                .OrderBy(o => o.Name)
                .ToList())
            {
                result.Add(new BodyPartAspectItem
                {
                    Id = aspect.Id,
                    Title = aspect.Name
                });
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// Hashes the scanned text without changing its case and looks for a matching
        /// scannable-code clue in the current scene. The input ends up in one of four states:
        /// irrelevant when nothing matches, AlreadyFound, RequiresLogEntry when not every required
        /// entry is logged, or Success. DialogHandler is always called, so irrelevant scans are
        /// reported as well. Rewards follow only a successful result the handler confirmed, in this
        /// order: log entries, people, objects, then the found mark. Each helper saves separately.
        /// </summary>
        public async Task ScanClue(string scanCode)
        {
            var input = new DialogHandlerInput();
            string hashedScanCode = null;
            using (var sha256 = SHA256.Create())
            {
                sha256.Initialize();
                var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(scanCode));
                hashedScanCode = string.Concat(bytes.Select(o => o.ToString("x2")));
            }

            var clue = _currentScene.Clues.Where(o => o.Type == InvestigationClueType.ScannableCode.Id && o.ScannableCodeInvestigationClue != null)
                .FirstOrDefault(o => o.ScannableCodeInvestigationClue.ScanCode == hashedScanCode);
            if (clue != null)
            {
                input.IsRelevant = true;
                if (_sceneState.Clues.FoundClues.Any(o => o == clue.Id))
                {
                    input.AlreadyFound = true;
                }
                else if (clue.RequiredLogEntries != null && clue.RequiredLogEntries.Any() &&
                         clue.RequiredLogEntries.Count(o =>
                             _userInvestigationState.Log.Entries.Any(i => i.Id == o)) !=
                         clue.RequiredLogEntries.Count)
                {
                    input.RequiresLogEntry = true;
                    input.DialogMessage = clue.RequiredLogEntryMessage;
                }
                else
                {
                    input.Success = true;
                    input.DialogTitle = clue.DialogTitle;
                    input.DialogMessage = clue.DialogMessage;
                    input.DialogImageFileId = clue.DialogImageFileId;
                    input.DialogVideoFileId = clue.DialogVideoFileId;
                    input.Clue = clue;
                    input.Choices = clue.Choices;
                }
            }

            // The handler is awaited before Success is tested, so it runs even for an empty input.
            // Success is set only in the branch where clue is not null.
            if (await DialogHandler(input) && input.Success)
            {
                if (clue.LogEntries != null)
                {
                    await AddLogEntries(DateTimeOffset.Now, false, _currentScene.Id, clue.LogEntries.ToArray())
                        .ConfigureAwait(false);
                }

                if (clue.People != null)
                {
                    await AddPersons(clue.People.ToArray())
                        .ConfigureAwait(false);
                }

                if (clue.Objects != null)
                {
                    await AddInventoryObjects(clue.Objects.ToArray())
                        .ConfigureAwait(false);
                }

                // The clue is marked found last, so the completion event fires after its rewards
                // are already stored.
                await AddFoundClues(clue.Id)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// A body-part clue matches when its part list contains the chosen part and its aspect
        /// equals the chosen aspect. Unlike ScanClue, no required log entries are checked, and the
        /// input carries no Clue or Choices. Rewards follow the same confirmed-success rule and
        /// order.
        /// </summary>
        public async Task StartBodyPartAnalysis(Guid bodyPartId, Guid aspectId)
        {
            var input = new DialogHandlerInput();
            var clue = _currentScene.Clues.Where(o => o.Type == InvestigationClueType.BodyPartAnalyzable.Id && o.BodyPartAnalyzableClue != null)
                .FirstOrDefault(o => o.BodyPartAnalyzableClue.BodyParts.Any(i => i == bodyPartId) && o.BodyPartAnalyzableClue.BodyPartAspectId == aspectId);
            if (clue != null)
            {
                input.IsRelevant = true;
                if (_sceneState.Clues.FoundClues.Any(o => o == clue.Id))
                {
                    input.AlreadyFound = true;
                }
                else
                {
                    input.Success = true;
                    input.DialogTitle = clue.DialogTitle;
                    input.DialogMessage = clue.DialogMessage;
                    input.DialogImageFileId = clue.DialogImageFileId;
                    input.DialogVideoFileId = clue.DialogVideoFileId;
                }
            }

            if (await DialogHandler(input) && input.Success)
            {
                if (clue.LogEntries != null)
                {
                    await AddLogEntries(DateTimeOffset.Now, false, _currentScene.Id, clue.LogEntries.ToArray())
                        .ConfigureAwait(false);
                }

                if (clue.People != null)
                {
                    await AddPersons(clue.People.ToArray())
                        .ConfigureAwait(false);
                }

                if (clue.Objects != null)
                {
                    await AddInventoryObjects(clue.Objects.ToArray())
                        .ConfigureAwait(false);
                }

                await AddFoundClues(clue.Id)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Opens an inventory object of the current scene. An object already opened yields a
        /// relevant dialog without success. An unlockable object only reports IsObjectLocked and
        /// changes nothing, so the password overload has to be used. Any other object gives its log
        /// entries and people, is stamped as used so it stops being IsNew, and is saved before the
        /// dialog is shown. The handler's result is ignored.
        /// </summary>
        public async Task OpenInventoryObject(Guid id)
        {
            var input = new DialogHandlerInput();
            var objectState = _sceneState.Inventory.Objects.FirstOrDefault(o => o.Id == id);
            var objectDefinition = _investigation.Objects.FirstOrDefault(o => o.Id == id);
            if (objectState != null && objectDefinition != null)
            {
                input.IsRelevant = true;
                if (!objectState.UsedDateTime.HasValue)
                {
                    if (objectDefinition.Type == InvestigationObjectType.Unlockable.Id && objectDefinition.UnlockableInvestigationObject != null)
                    {
                        input.IsObjectLocked = true;
                    }
                    else
                    {
                        if (objectDefinition.LogEntries != null)
                        {
                            await AddLogEntries(DateTimeOffset.Now, false, _currentScene.Id, objectDefinition.LogEntries.ToArray())
                                .ConfigureAwait(false);
                        }

                        if (objectDefinition.People != null)
                        {
                            await AddPersons(objectDefinition.People.ToArray())
                                .ConfigureAwait(false);
                        }

                        objectState.UsedDateTime = DateTimeOffset.Now;
                        await _userInvestigationService.Save(_userInvestigationState)
                            .ConfigureAwait(false);

                        input.DialogTitle = objectDefinition.DialogTitle;
                        input.DialogMessage = objectDefinition.DialogMessage;
                        input.DialogImageFileId = objectDefinition.DialogImageFileId;
                        input.DialogVideoFileId = objectDefinition.DialogVideoFileId;
                        _eventAggregator.GetEvent<InventoryChangedEvent>()
                            .Publish();
                        input.Success = true;
                    }
                }
            }

            await DialogHandler(input);
        }

        /// <summary>
        /// Lowercases the password before hashing, so "Key42" and "key42" unlock alike. The hash is
        /// compared with the object's stored password. A match grants the same rewards as the plain
        /// overload; a mismatch reports IsObjectLocked. The object type is not checked here, and
        /// UnlockableInvestigationObject is read directly.
        /// </summary>
        public async Task OpenInventoryObject(Guid id, string password)
        {
            var input = new DialogHandlerInput();
            var objectState = _sceneState.Inventory.Objects.FirstOrDefault(o => o.Id == id);
            var objectDefinition = _investigation.Objects.FirstOrDefault(o => o.Id == id);
            if (objectState != null && objectDefinition != null)
            {
                input.IsRelevant = true;
                if (!objectState.UsedDateTime.HasValue)
                {
                    string passwordHashed = null;
                    using (var sha256 = SHA256.Create())
                    {
                        sha256.Initialize();
                        passwordHashed = string.Concat(sha256.ComputeHash(Encoding.UTF8.GetBytes(password.ToLowerInvariant()))
                            .Select(o => o.ToString("x2")));
                    }
                    if (objectDefinition.UnlockableInvestigationObject.Password == passwordHashed)
                    {
                        if (objectDefinition.LogEntries != null)
                        {
                            await AddLogEntries(DateTimeOffset.Now, false, _currentScene.Id, objectDefinition.LogEntries.ToArray())
                                .ConfigureAwait(false);
                        }

                        if (objectDefinition.People != null)
                        {
                            await AddPersons(objectDefinition.People.ToArray())
                                .ConfigureAwait(false);
                        }

                        objectState.UsedDateTime = DateTimeOffset.Now;
                        await _userInvestigationService.Save(_userInvestigationState)
                            .ConfigureAwait(false);

                        input.DialogTitle = objectDefinition.DialogTitle;
                        input.DialogMessage = objectDefinition.DialogMessage;
                        input.DialogImageFileId = objectDefinition.DialogImageFileId;
                        input.DialogVideoFileId = objectDefinition.DialogVideoFileId;
                        _eventAggregator.GetEvent<InventoryChangedEvent>()
                            .Publish();
                        input.Success = true;
                    }
                    else
                    {
                        input.IsObjectLocked = true;
                    }
                }
            }

            await DialogHandler(input);
        }

        /// <summary>
        /// Grants the chosen option's log entries, people and objects before the dialog is shown,
        /// and ignores the handler's result. The clue is not marked found here.
        /// </summary>
        public async Task PickClueChoice(InvestigationClueJsonDto clue, InvestigationClueChoiceJsonDto clueChoice)
        {
            var input = new DialogHandlerInput();
            input.Success = true;
            input.IsRelevant = true;
            input.DialogTitle = clueChoice.DialogTitle;
            input.DialogMessage = clueChoice.DialogMessage;
            input.DialogImageFileId = clueChoice.DialogImageFileId;
            input.DialogVideoFileId = clueChoice.DialogVideoFileId;
            if (clueChoice.LogEntries != null)
            {
                await AddLogEntries(DateTimeOffset.Now, false, _currentScene.Id, clueChoice.LogEntries.ToArray())
                    .ConfigureAwait(false);
            }

            if (clueChoice.People != null)
            {
                await AddPersons(clueChoice.People.ToArray())
                    .ConfigureAwait(false);
            }

            if (clueChoice.Objects != null)
            {
                await AddInventoryObjects(clueChoice.Objects.ToArray())
                    .ConfigureAwait(false);
            }

            await DialogHandler(input);
        }

        /// <summary>
        /// Appends a pairing without checking for earlier ones. Because log titles, texts and
        /// questions are rewritten from matchings, log and question events are published along with
        /// the people event.
        /// </summary>
        public async Task MatchPeople(Guid anonymousId, Guid identifiedId)
        {
            _userInvestigationState.People.Matchings.Add(new PeopleMatchingState
            {
                AnonymousId = anonymousId,
                IdentifiedId = identifiedId,
                MatchingDateTime = DateTimeOffset.Now
            });
            await _userInvestigationService.Save(_userInvestigationState).ConfigureAwait(false);
            _eventAggregator.GetEvent<PeopleChangedEvent>().Publish();
            _eventAggregator.GetEvent<LogChangedEvent>().Publish();
            _eventAggregator.GetEvent<QuestionsChangedEvent>().Publish();
        }

        /// <summary>
        /// Removes only the first pairing that involves the person on either side. When nothing
        /// matches, it neither saves nor publishes.
        /// </summary>
        public async Task UnmatchPeople(Guid personId)
        {
            var matching = _userInvestigationState.People.Matchings.FirstOrDefault(o =>
                o.AnonymousId == personId || o.IdentifiedId == personId);
            if (matching != null)
            {
                _userInvestigationState.People.Matchings.Remove(matching);
                await _userInvestigationService.Save(_userInvestigationState).ConfigureAwait(false);
                _eventAggregator.GetEvent<PeopleChangedEvent>().Publish();
                _eventAggregator.GetEvent<LogChangedEvent>().Publish();
                _eventAggregator.GetEvent<QuestionsChangedEvent>().Publish();
            }
        }

        /// <summary>
        /// Toggles one question and answer pair, so a question can hold several checked answers.
        /// Every call saves and publishes, whichever way it toggles.
        /// </summary>
        public async Task ToggleAnswer(Guid questionId, Guid answerId)
        {
            var answerState = _userInvestigationState.Questions.Answers.FirstOrDefault(o => 
                o.QuestionId == questionId && o.AnswerId == answerId);
            if (answerState == null)
            {
                answerState = new UserInvestigationAnswerState
                {
                    QuestionId = questionId,
                    AnswerId = answerId,
                    Date = DateTimeOffset.Now
                };
                _userInvestigationState.Questions.Answers.Add(answerState);
            }
            else
            {
                _userInvestigationState.Questions.Answers.Remove(answerState);
            }
            await _userInvestigationService.Save(_userInvestigationState).ConfigureAwait(false);
            _eventAggregator.GetEvent<QuestionsChangedEvent>().Publish();
        }

        #endregion

        #region Private methods
        /// <summary>
        /// About once a second while not cancelled: reads the device position with best accuracy
        /// and a 5-second timeout, then selects the current scene's geolocated clues that have
        /// coordinates and a radius, are not yet found, and whose required log entries are all
        /// logged. A clue that the dialog declines stays unfound and fires again on the next pass.
        /// </summary>
        private async Task GeolocationLoop(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(5)), ct);
                    var clues = _currentScene.Clues
                        .Where(o => o.Type == InvestigationClueType.Geolocalized.Id && o.GeolocalizedInvestigationClue != null)
                        .Where(o => o.GeolocalizedInvestigationClue.Latitude.HasValue && o.GeolocalizedInvestigationClue.Longitude.HasValue && o.GeolocalizedInvestigationClue.Radius.HasValue)
                        .Where(o => !_sceneState.Clues.FoundClues.Any(i => i == o.Id))
                        .Where(o =>
                        {
                            var result = o.RequiredLogEntries == null || !o.RequiredLogEntries.Any();
                            if (!result && o.RequiredLogEntries != null)
                            {
                                result = o.RequiredLogEntries.All(i =>
                                    _userInvestigationState.Log.Entries.Any(p => p.Id == i));
                            }

                            if (result)
                            {
                                // Distance is in kilometres, so Radius is read in kilometres too.
                                // For example, 0.05 means 50 metres.
                                var distance = location.CalculateDistance(
                                    (double)o.GeolocalizedInvestigationClue.Latitude.Value,
                                    (double)o.GeolocalizedInvestigationClue.Longitude.Value,
                                    DistanceUnits.Kilometers);

                                // Example: a radius of 0.1 and a distance of 0.08 fires an entry
                                // clue; an exit clue fires only at 0.1 or more.
                                return o.GeolocalizedInvestigationClue.TriggerOnExit
                                    ? (distance >= (double)o.GeolocalizedInvestigationClue.Radius.Value)
                                    : (distance <= (double)o.GeolocalizedInvestigationClue.Radius.Value);
                            }

                            return false;
                        })
                        .OrderBy(o => o.Order)
                        .ToList();
                    foreach (var clue in clues)
                    {
                        var input = new DialogHandlerInput
                        {
                            IsRelevant = true,
                            Success = true,
                            Clue = clue,
                            Choices = clue.Choices,
                            DialogTitle = clue.DialogTitle,
                            DialogMessage = clue.DialogMessage,
                            DialogImageFileId = clue.DialogImageFileId,
                            DialogVideoFileId = clue.DialogVideoFileId
                        };
                        // The handler runs through MainThread, on the UI thread, whatever thread
                        // this loop resumed on. A null handler counts as declined.
                        var result = DialogHandler != null && await MainThread.InvokeOnMainThreadAsync<bool>(() => DialogHandler(input));
                        if (result)
                        {
                            if (clue.LogEntries != null)
                            {
                                await AddLogEntries(DateTimeOffset.Now, false, _currentScene.Id, clue.LogEntries.ToArray());
                            }

                            if (clue.People != null)
                            {
                                await AddPersons(clue.People.ToArray());
                            }

                            if (clue.Objects != null)
                            {
                                await AddInventoryObjects(clue.Objects.ToArray());
                            }

                            await AddFoundClues(clue.Id);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in a pass, a failed location read included, is reported to
                    // AppCenter Crashes and the loop carries on.
                    Crashes.TrackError(ex);
                }

                try
                {
                    // Cancellation makes Task.Delay throw. The exception is swallowed and the
                    // while condition then ends the loop.
                    await Task.Delay(1000, ct);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread about once per second. It ends the scene when the remaining time
        /// turns negative, fires automatic clues, and publishes the remaining time. Automatic clues
        /// without requirements fire once the scene has run for their Time. Fallback clues fire at
        /// that Time only if the required entries are still not all logged. The rest fire once
        /// every required entry has been logged for at least Time. Example: Time of 2 minutes with
        /// the entry logged at 10:05 fires from 10:07.
        /// </summary>
        private Task TimerLoop(CancellationToken ct)
        {
            return Task.Run(async () =>
            {
                while (!ct.IsCancellationRequested)
                {
                    try
                    {
                        var remainingTime = await GetRemainingTime();
                        if (remainingTime < TimeSpan.Zero)
                        {
                            // The stored hash is passed with isHashed true, so the end always
                            // matches. EndScene cancels ct, so when the timeout handler returns
                            // false or is null, the rest of this pass still runs and the loop
                            // stops at the next check.
                            await EndScene(_currentScene.EndScanCode, true);
                            if (SceneTimeoutHandler != null)
                            {
                                var end = await SceneTimeoutHandler();
                                if (end)
                                {
                                    break;
                                }
                            }
                        }

                        var automaticClues = _currentScene.Clues
                            .Where(o =>
                                o.Type == InvestigationClueType.Automatic.Id && o.AutomaticInvestigationClue != null)
                            .Where(o => !_sceneState.Clues.FoundClues.Any(i => i == o.Id))
                            .Where(o =>
                            {
                                if (o.RequiredLogEntries == null || !o.RequiredLogEntries.Any())
                                {
                                    // If BeginDate were null the lifted subtraction gives null,
                                    // and the comparison is then false, so the clue never fires.
                                    return o.AutomaticInvestigationClue.Time <=
                                           (DateTimeOffset.Now - _sceneState.BeginDate);
                                }

                                if (o.AutomaticInvestigationClue.TriggerIfRequiredLogEntriesNotFound)
                                {
                                    return o.AutomaticInvestigationClue.Time <=
                                               (DateTimeOffset.Now - _sceneState.BeginDate)
                                           && !o.RequiredLogEntries.All(i =>
                                               _userInvestigationState.Log.Entries.Any(p => p.Id == i));
                                }

                                return o.RequiredLogEntries.Count(i =>
                                        _userInvestigationState.Log.Entries.Any(p =>
                                            p.Id == i && o.AutomaticInvestigationClue.Time <=
                                            (DateTimeOffset.Now - p.AddedDate)))
                                    == o.RequiredLogEntries.Count;
                            })
                            .OrderBy(o => o.AutomaticInvestigationClue.Time)
                            .ToList();

                        foreach (var automaticClue in automaticClues)
                        {
                            var input = new DialogHandlerInput
                            {
                                IsRelevant = true,
                                Success = true,
                                Clue = automaticClue,
                                Choices = automaticClue.Choices,
                                DialogTitle = automaticClue.DialogTitle,
                                DialogMessage = automaticClue.DialogMessage,
                                DialogImageFileId = automaticClue.DialogImageFileId,
                                DialogVideoFileId = automaticClue.DialogVideoFileId
                            };
                            var result = DialogHandler != null && await MainThread.InvokeOnMainThreadAsync<bool>(() => DialogHandler(input));
                            if (result)
                            {
                                if (automaticClue.LogEntries != null)
                                {
                                    await AddLogEntries(DateTimeOffset.Now, false, _currentScene.Id,
                                        automaticClue.LogEntries.ToArray());
                                }

                                if (automaticClue.People != null)
                                {
                                    await AddPersons(automaticClue.People.ToArray());
                                }

                                if (automaticClue.Objects != null)
                                {
                                    await AddInventoryObjects(automaticClue.Objects.ToArray());
                                }

                                await AddFoundClues(automaticClue.Id);
                            }
                        }

                        // Published on every pass, including passes after an overrun, when the
                        // value is negative.
                        _eventAggregator.GetEvent<RemainingTimeChangedEvent>().Publish(await GetRemainingTime());
                    }
                    catch (Exception ex)
                    {
                        _exceptionTracker.TrackException(ex);
                    }

                    // Thread.Sleep does not watch ct, so a cancelled loop can tick for up to
                    // another second before it notices.
                    Thread.Sleep(1000);
                }
            });
        }

        /// <summary>
        /// Adds ids to the current scene's found list and skips duplicates. It saves and publishes
        /// the new completion percent only when something was actually added, so an empty or fully
        /// duplicated array does nothing.
        /// </summary>
        private async Task AddFoundClues(params Guid[] ids)
        {
            var updated = false;
            foreach (var id in ids)
            {
                if (!_sceneState.Clues.FoundClues.Contains(id))
                {
                    _sceneState.Clues.FoundClues.Add(id);
                    updated = true;
                }
            }

            if (updated)
            {
                await _userInvestigationService.Save(_userInvestigationState)
                    .ConfigureAwait(false);
                var percent = await GetSceneCompletionPercent();
                _eventAggregator.GetEvent<SceneCompletionPercentChangedEvent>().Publish(percent);
            }
        }

        /// <summary>
        /// Skips any id already in the log. The dedupe covers the whole investigation, not one
        /// scene, so an entry keeps its first date and scene. offeredToUser is true only for
        /// entries handed out at chapter end. Log and question events are published because
        /// questions can depend on log entries.
        /// </summary>
        private async Task AddLogEntries(DateTimeOffset date, bool offeredToUser, Guid sceneId, params Guid[] ids)
        {
            var updated = false;
            foreach (var id in ids)
            {
                if (!_userInvestigationState.Log.Entries.Any(o => o.Id == id))
                {
                    var entry = _investigation.LogEntries.FirstOrDefault(o => o.Id == id);
                    _userInvestigationState.Log.Entries.Add(new LogEntryState
                    {
                        Id = entry.Id,
                        AddedDate = date,
                        SceneId = sceneId,
                        OfferedToUser = offeredToUser
                    });
                    updated = true;
                }
            }

            if (updated)
            {
                await _userInvestigationService.Save(_userInvestigationState)
                    .ConfigureAwait(false);
                _eventAggregator.GetEvent<LogChangedEvent>().Publish();
                _eventAggregator.GetEvent<QuestionsChangedEvent>().Publish();
            }
        }

        /// <summary>
        /// Discovered people are tracked for the whole investigation. Saving and publishing happen
        /// only when a new id is added.
        /// </summary>
        private async Task AddPersons(params Guid[] ids)
        {
            var updated = false;
            foreach (var id in ids)
            {
                if (!_userInvestigationState.People.DiscoveredPeople.Contains(id))
                {
                    _userInvestigationState.People.DiscoveredPeople.Add(id);
                    updated = true;
                }
            }

            if (updated)
            {
                await _userInvestigationService.Save(_userInvestigationState)
                    .ConfigureAwait(false);
                _eventAggregator.GetEvent<PeopleChangedEvent>().Publish();
                _eventAggregator.GetEvent<QuestionsChangedEvent>().Publish();
            }
        }

        /// <summary>
        /// Inventory belongs to the current scene: an object found in another scene is added again
        /// here with a new FoundDateTime. A definition is looked up for each new id.
        /// </summary>
        private async Task AddInventoryObjects(params Guid[] ids)
        {
            var updated = false;
            foreach (var id in ids)
            {
                if (!_sceneState.Inventory.Objects.Any(o => o.Id == id))
                {
                    var objectDefinition = _investigation.Objects.FirstOrDefault(o => o.Id == id);
                    _sceneState.Inventory.Objects.Add(new InventoryObjectState
                    {
                        Id = objectDefinition.Id,
                        FoundDateTime = DateTimeOffset.Now
                    });
                    updated = true;
                }
            }

            if (updated)
            {
                await _userInvestigationService.Save(_userInvestigationState)
                    .ConfigureAwait(false);
                _eventAggregator.GetEvent<InventoryChangedEvent>().Publish();
            }
        }

        /// <summary>
        /// Collects the children of parentId, sorted by name, and recurses into each one to fill
        /// Parts. Because only parts reachable from a null parent are visited, a part whose parent
        /// chain never reaches a root is left out.
        /// </summary>
        private async Task<List<BodyPartItem>> GetBodyParts(List<BodyPartJsonDto> bodyParts, Guid? parentId)
        {
            var result = new List<BodyPartItem>();
            foreach (BodyPartJsonDto bodyPart in bodyParts.Where(o => o.ParentBodyPartId == parentId).OrderBy(o => o.Name).ToList())
            {
                result.Add(new BodyPartItem
                {
                    Id = bodyPart.Id,
                    Name = bodyPart.Name,
                    Parts = await GetBodyParts(bodyParts, bodyPart.Id)
                });
            }
            return result;
        }

        /// <summary>
        /// Replaces the team and player tokens, and turns null text into "". It then scans the
        /// original text for other {{Token}} markers. A token equal to a person's LogEntriesName
        /// becomes the name of the identified person matched to that person, or the person's own
        /// name when unmatched, still inside braces. Unknown tokens are left as they are. Example:
        /// "{{Suspect}} left" with Suspect named Stranger and matched to Gardener becomes
        /// "{{Gardener}} left".
        /// </summary>
        public string SubstitutePeopleIdentifiers(string text)
        {
            var result = text?.Replace("{{TeamName}}", _teamName)
                .Replace("{{PlayerName}}", _playerName) ?? "";
            if (!string.IsNullOrWhiteSpace(text))
            {
                // The pattern captures one or more characters other than braces between double
                // braces, so nested or empty markers are not matched.
                var placeholderMatches = Regex.Matches(text, @"{{([^{}]{1,})}}");
                foreach (Match match in placeholderMatches)
                {
                    var anonymousPerson = _investigation.People.FirstOrDefault(o => o.LogEntriesName == match.Groups[1].Value);
                    InvestigationPersonJsonDto person = null;
                    if (anonymousPerson != null)
                    {
                        var matching = _userInvestigationState.People.Matchings.FirstOrDefault(o => o.AnonymousId == anonymousPerson.Id);
                        if (matching != null)
                        {
                            person = _investigation.People.FirstOrDefault(o => o.Id == matching.IdentifiedId);
                        }
                    }

                    if (person != null)
                    {
                        // Replace rewrites every copy of the token at once, so a token repeated in
                        // the text is handled on its first match and later matches find nothing
                        // left to change.
                        result = result.Replace(match.Value, "{{" + person.Name + "}}");
                    }
                    else if (anonymousPerson != null)
                    {
                        result = result.Replace(match.Value, "{{" + anonymousPerson.Name + "}}");
                    }
                }
            }

            return result;
        }
        #endregion
    }
}
