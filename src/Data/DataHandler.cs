/*
 * Declares the contract for the exercise data store: loading local and remote exercises,
 * navigating a tree of exercise groups, reading and changing each exercise's status, and notifying
 * listeners. Listeners are plain parameterless delegates, registered and deregistered in pairs;
 * some pairs are keyed by a group or exercise id and others are global. Because the delegates
 * carry no arguments, a listener must query the handler again, for example CurrentExerciseGroup or
 * ExerciseById, to learn the new state.
 */
using System.Collections.Generic;
using UnityEngine;

using Newtonsoft.Json;
using SmartLocalization;

namespace Data
{
    public delegate void ExerciseChanged(); // Notification about a changed exercose: Exercise has been renamed, has new state or had a problem loading the original
    /// <summary>
    /// Fired with no arguments, so a listener reads the newly opened group back from the handler.
    /// </summary>
    public delegate void ExerciseGroupChanged();
    public delegate void ExerciseGroupInfoChanged();
    public delegate void DirectoryChanged();

    public interface DataHandler
    {
        // update and administration
        void LoadLocalDemoExercises();
        void DownloadMyExercisesFromServer();
        void DownloadPublicDemoExercises();
        void UpdateFromServer();      // triggers update check on downloaded exercises and fetches missing local data
        void MountFromServer(string exerciseGroupId); // mounts a remote directory structure to local store
        void AbortRequests();

        void UpdatePaths(List<object> path);
        void DeleteAll();
        void LanguageHasChanged(LanguageManager thisLanguageManager);

        bool ManualUpdateHandling { get; set; }
    
        // directory navigation
        ExerciseGroup CurrentExerciseGroup();
        /// <summary>
        /// Directory callbacks take no id, unlike the group-info and exercise callbacks below.
        /// </summary>
        void RegisterDirectoryChangedCallback(DirectoryChanged callback);
        void DeregisterDirectoryChangedCallback(DirectoryChanged callback);
    
        void LoadExerciseGroup(string exerciseGroupId);
        /// <summary>
        /// Overloads of the same operation, by id or by the group object itself.
        /// </summary>
        void LoadExerciseGroup(ExerciseGroup exerciseGroup);
        void RegisterOpenGroupChangedCallback(ExerciseGroupChanged callback);
        void DeregisterOpenGroupChangedCallback(ExerciseGroupChanged callback);
        /// <summary>
        /// Keyed by group id, so deregistering must pass the same id and the same delegate that
        /// were registered.
        /// </summary>
        void RegisterGroupInfoChangedCallback(string groupId, ExerciseGroupInfoChanged callback);
        void DeregisterGroupInfoChangedCallback(string groupId, ExerciseGroupInfoChanged callback);
        /// <summary>
        /// IsAtRoot, Root and MoveUp move through the group tree relative to CurrentExerciseGroup.
        /// </summary>
        bool IsAtRoot();
        ExerciseGroup Root();
        ExerciseGroup ExerciseGroupById(string exerciseGroupId);
        ExerciseGroup ExerciseGroupByExerciseId(string exerciseId);
        void MoveUp();

        // info per exercise
        void RegisterExerciseChangedCallback(string exerciseId, ExerciseChanged callback);
        /// <summary>
        /// Must pass the same exercise id and delegate used in RegisterExerciseChangedCallback.
        /// </summary>
        void DeregisterExerciseChangedCallback(string exerciseId, ExerciseChanged callback);
        void SaveExercise(string exerciseId);
        void SaveExercise(Exercise exercise);
        void LoadExercise(string exerciseId);
        void LoadExercise(Exercise exercise);
        void SetExerciseState(Exercise exercise, ExerciseState newState);
        Exercise ExerciseById(string exerciseId);
        string ExerciseNameById(string exerciseId);
        /// <summary>
        /// Each status query takes an id rather than an Exercise, so a caller can ask about an
        /// exercise it knows only by id.
        /// </summary>
        bool ExerciseLocallyAvailable(string exerciseId);
        bool ExerciseIsAwaitingDownload(string exerciseId);
        bool ExerciseIsDownloading(string exerciseId);
        bool ExerciseIsLoading(string exerciseId);
        bool ExerciseIsUpdating(string exerciseId);
        bool ExerciseIsValid(string exerciseId);
        string ExerciseErrorMessage(string exerciseId);
        bool ExerciseIsDeleted(string exerciseId);

        Dictionary<string, bool> BuildExerciseDictionary();
    }
}
