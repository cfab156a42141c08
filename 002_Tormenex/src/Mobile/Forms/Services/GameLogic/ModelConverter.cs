/*
 * Turns an investigation definition and the player's saved progress into the chapter and scene
 * list shown to the player. Chapters and their scenes are sorted by Order. Each scene's label,
 * color, icon and completed flag come from its matching entry in SceneStates. The work is
 * synchronous, and the list is returned as an already-completed task.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition;
using Tormenex.Mobile.Forms.Services.UserInvestigation.Dto;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    public class ModelConverter
    {
        /// <summary>
        /// A null Chapters collection yields an empty list. A chapter with null Scenes still
        /// appears, with an empty Scenes list.
        /// </summary>
        public Task<List<ChapterListItem>> Convert(UserInvestigationState userInvestigationState, InvestigationJsonDto investigation)
        {
            var mappedChapters =
                new List<ChapterListItem>();

            if (investigation.Chapters != null)
            {
                foreach (var chapter in investigation.Chapters.OrderBy(o => o.Order))
                {
                    var mappedChapter = new ChapterListItem
                    {
                        Id = chapter.Id,
                        Name = chapter.Name,
                        Summary = chapter.Summary
                    };

                    var mappedScenes = new List<SceneListItem>();

                    if (chapter.Scenes != null)
                    {
                        foreach (var sceneDefinition in chapter.Scenes.OrderBy(o => o.Order))
                        {
                            var mappedScene = new SceneListItem
                            {
                                Id = sceneDefinition.Id,
                                Name = sceneDefinition.Name,
                                Duration = sceneDefinition.Duration,
                                PhotoFileId = sceneDefinition.PhotoFileId,
                                AnalysisWebContentFileId = sceneDefinition.AnalysisWebContentFileId,
                                Latitude = sceneDefinition.Latitude,
                                Longitude = sceneDefinition.Longitude
                            };

                            // When SceneStates is null, or no state matches the scene, the state
                            // text, color and icon keep their defaults and IsCompleted is not set.
                            if (userInvestigationState.SceneStates != null)
                            {
                                // Only the first state with a matching SceneId is used; any
                                // further duplicates are ignored.
                                var sceneState =
                                    userInvestigationState.SceneStates.FirstOrDefault(
                                        o => o.SceneId == sceneDefinition.Id);
                                if (sceneState != null)
                                {
                                    if (sceneState.BeginDate == null)
                                    {
                                        // Readiness depends on position in the SceneStates list,
                                        // not on scene Order. A scene can start only if every
                                        // earlier entry has both BeginDate and EndDate. Example:
                                        // with states [A finished, B begun only, C not begun], C
                                        // is locked; with [A finished, B finished, C not begun], C
                                        // is ready. A scene at index 0 takes nothing and is always
                                        // ready.
                                        var sceneIndex =
                                            userInvestigationState.SceneStates.IndexOf(sceneState);
                                        var isReadyForStart =
                                            !userInvestigationState.SceneStates.Take(sceneIndex).Any(
                                        o => o.BeginDate == null || o.EndDate == null);

                                        mappedScene.StateText = isReadyForStart ? "Démarrer l'enquête" : "Verrouillé";
                                        // Both unstarted variants share this color and icon; only
                                        // the text tells ready and locked scenes apart.
                                        mappedScene.StateColor = "#c3393e";
                                        mappedScene.StateIcon = "\uf023";
                                    }
                                    else if (sceneState.EndDate == null)
                                    {
                                        // Begun without an EndDate means the scene is in progress.
                                        mappedScene.StateText = "Enquête en cours";
                                        mappedScene.StateColor = "#f2b532";
                                        mappedScene.StateIcon = "\uf002";
                                    }
                                    else
                                    {
                                        // IsCompleted is set only here, when both BeginDate and
                                        // EndDate are present.
                                        mappedScene.IsCompleted = true;

                                        mappedScene.StateText = "Terminé";
                                        mappedScene.StateColor = "#50c158";
                                        mappedScene.StateIcon = "\uf00c";
                                    }
                                }
                            }

                            mappedScenes.Add(mappedScene);
                        }
                    }


                    // Scenes are attached only after the loop, so a chapter never exposes a partly
                    // built list.
                    mappedChapter.Scenes = mappedScenes;

                    mappedChapters.Add(mappedChapter);
                }
            }

            // Task.FromResult wraps the finished list, so awaiting callers continue without a real
            // asynchronous wait.
            return Task.FromResult(mappedChapters);
        }
    }
}
