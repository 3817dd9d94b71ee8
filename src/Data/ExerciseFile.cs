using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using SmartLocalization;
using UnityEngine;

namespace Data
{
    internal class ExerciseFile : FileSystemResource
    {
        [JsonIgnore]
        private ExerciseFolder parent;
        [JsonProperty]
        private FileState currentState;


        /// The unique id of the Exercise associated with this file
        [JsonProperty]
        private string exerciseId;

        /// The currently loaded exercise version to compare with the online resource
        [JsonProperty]
        private uint exerciseVersion;

        /// Since metadata needs to be loaded first, this will be set asynchronously
        [JsonProperty]
        private string name;
        [JsonProperty]
        private int position;

        [JsonIgnore]
        private Exercise ex;

        /// The callback will be called if  the File changed it's state, i.e. gets loaded tdhrough the Loader
        [JsonIgnore]
        public ExerciseChanged exerciseChangedCallback;

        [JsonIgnore]
        private string errorMsg;

        [JsonIgnore]
        private Option<IRequestHandle> activeRequestHandle = Option<IRequestHandle>.None;
        [JsonIgnore]
        private List<string> requiredLanguageCdoes = new List<string>();

        /**
         * Construct a new object with the given id, no exercise is actually loaded at this point.
         */
        public ExerciseFile(ExerciseFolder parent, string id, string name, int position, uint version)
        {
            this.parent = parent;
            this.exerciseId = id;
            this.name = name;
            this.position = position;
            this.exerciseVersion = version;
            this.currentState = FileState.NOT_AVAILABLE;
        }

        public bool HasParent()
        {
            if (parent != null)
            {
                return true;
            }
            return false;
        }

        [JsonIgnore]
        public ExerciseFolder Parent { get { return this.parent; } set { this.parent = value; } }

        /// <summary>
        /// Serialized so the parent can be found again on load. Returns an empty string when there
        /// is no parent.
        /// </summary>
        [JsonProperty]
        public string ParentId
        {
            get
            {
                if (parent != null)
                {
                    return parent.Id;
                }
                return "";
            }
        }

        /// <summary>
        /// Save the whole exercise at the perdsitent data path.
        /// </summary>
        public void PersistentSave()
        {
            PersistentSave(Application.persistentDataPath);
        }

        /// <summary>
        /// Save the whole exercise.
        /// </summary>
        /// <param name="directory">Directory to save to.</param>
        public void PersistentSave(string directory)
        {
            // Writes only when there are unsaved changes, then clears the change list, so repeated
            // calls do not rewrite the file.
            if (ex != null && ex.ModifiedFields.Count > 0)
            {
                File.WriteAllText(Path.Combine(directory, FileName),
                                  JsonConvert.SerializeObject(ex));
                ex.clearModifiedFields();
            }
        }

        /// <summary>
        /// Check if an exercise file is available.
        /// </summary>
        /// <returns>If available.</returns>
        public bool LocallyAvailable()
        {
            if (currentState == FileState.AVAILABLE || currentState == FileState.UPDATING)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Load the exercise.
        /// </summary>
        /// <param name="ep">Exercise provider.</param>
        /// <param name="langCode">Language to load in.</param>
        public void FetchData(ExerciseProvider ep, string langCode)
        {
            // When a download is needed, nothing is fetched. The file only moves to
            // AWAITING_DOWNLOAD and listeners are told.
            if (ep.DownloadRequired)
            {
                currentState = FileState.AWAITING_DOWNLOAD;
                ExecuteExerciseChangedCallback();
                return;
            }

            if (ep.FetchingFromRemoteSource())
            {
                currentState = FileState.DOWNLOADING;
            }
            else
            {
                currentState = FileState.LOADING;
            }
            ExecuteExerciseChangedCallback();

            Fetch(ep, langCode, (exception, exercise) =>
            {
                if (exception != null || exercise == null)
                {
                    currentState = FileState.ERROR;
                    ErrorMessage = LanguageManager.Instance.GetTextValue("ExerciseNotAvailable");
                    ExecuteExerciseChangedCallback();
                    return;
                }

                ErrorMessage = "";

                // The Exercise setter already sets AVAILABLE and fires the callback, so listeners
                // are notified twice.
                this.Exercise = exercise;
                name = this.Exercise.Name;
                position = this.Exercise.Position;
                currentState = FileState.AVAILABLE;
                ExecuteExerciseChangedCallback();


                if (ep.LocalSaveRequired)
                {
                    PersistentSave(ep.LocalSaveDirectory);
                }

                // Ensure any languages loaded after the first language have been loaded
                if (!this.Exercise.AvailableLanguageCodes.Contains(LanguageManager.Instance.CurrentlyLoadedCulture.languageCode))
                {
                    LanguageChanged(LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
                }
            });
        }

        /// <summary>
        /// Load the actual exercise object through the given provider if it is not loaded yet.
        /// </summary>
        /// <param name="ep">Exercise provider to fetch from.</param>
        /// <param name="langCode">Language.</param>
        public void Load(ExerciseProvider ep, string langCode)
        {
            // Fetches only from states that hold no usable exercise. AVAILABLE, UPDATING and
            // in-progress states are left as they are.
            if (currentState == FileState.NOT_AVAILABLE ||
                currentState == FileState.AWAITING_DOWNLOAD ||
                currentState == FileState.ERROR)
            {
                if (!ep.DownloadRequired)
                {
                    FetchData(ep, langCode);
                }
            }
        }

        /// <summary>
        /// Update this file from the currently selected remote source, where the file was originally fetched from
        /// </summary>
        public void Refresh()
        {
            // No callback fires here, so listeners first see UPDATING when a later state change is
            // reported.
            currentState = FileState.UPDATING;

            ExerciseProvider ep = new PseudoExerciseProvider();
            if (Singleton<WAS>.Instance.Offline)
            {
                // Case Offline, e.g. using public source
                ep = new PublicRemoteExerciseProvider(Application.persistentDataPath);
            }
            else
            {
                // Case Online
                ep = new RemoteExerciseProvider(Application.persistentDataPath);
            }

            Fetch(ep,
                  LanguageManager.Instance.CurrentlyLoadedCulture.languageCode, // Only pull current language

                  (exception, exercise) =>
                  {
                      if (exception != null || exercise == null)
                      {
                          currentState = FileState.ERROR;
                          ErrorMessage = LanguageManager.Instance.GetTextValue("ExerciseNotAvailable");
                          ExecuteExerciseChangedCallback();
                          return;
                      }

                      ErrorMessage = "";

                      // The old file is deleted only after a successful fetch. Delete sets DELETED
                      // and clears exerciseChangedCallback, so the listener is set again for the
                      // notifications after it.
                      ExerciseChanged listener = exerciseChangedCallback;
                      this.Delete();
                      exerciseChangedCallback = listener;
                      this.Exercise = exercise;
                      name = this.Exercise.Name;
                      position = this.Exercise.Position;
                      currentState = FileState.AVAILABLE;
                      ExecuteExerciseChangedCallback();


                    if (ep.LocalSaveRequired)
                      {
                          PersistentSave(ep.LocalSaveDirectory);
                      }
                  });
        }

        /// <summary>
        /// Utility function to be able to just call fetch and not particulary care about which registered ExerciseProvider to use...
        /// </summary>
        /// <param name="ep"></param>
        /// <param name="langCode"></param>
        /// <param name="callback"></param>
        private void Fetch(ExerciseProvider ep, string langCode, ExerciseReady callback)
        {
            this.activeRequestHandle = ep.FetchExercise(Id, langCode, (exception, exercise) =>
            {
                // Clears the handle before the callback, so AbortRequest does nothing once the
                // request has finished.
                this.activeRequestHandle = Option<IRequestHandle>.None;

                // Call the callback
                callback(exception, exercise);
            });
        }

        /**
         * Stop any running fetch requests.
         * 
         * This usually means some download and it will stop the downloading.
         */
        public void AbortRequest()
        {
            // Does nothing when no request is active.
            this.activeRequestHandle.ExecSome(h => h.Abort());
        }

        /// <summary>
        /// Delete any persistently stored file
        /// </summary>
        public void Delete()
        {
            File.Delete(Path.Combine(Application.persistentDataPath, FileName));

            currentState = FileState.DELETED;

            ExecuteExerciseChangedCallback();

            // Runs after the queued notification is scheduled. That notification checks the field
            // again on the main thread, finds it null and skips.
            exerciseChangedCallback = null;
        }

        /// <summary>
        /// If the language is changed, the exercise object needs to be updated
        /// </summary>
        /// <param name="locale">Locale.</param>
        public void LanguageChanged(string locale)
        {
            currentState = FileState.UPDATING;
            ExecuteExerciseChangedCallback();

            // A language already in the exercise switches at once. Otherwise only the text fields
            // for that locale are fetched and merged into the current exercise.
            if (Exercise.AvailableLanguageCodes.Contains(locale))
            {
                Exercise.SwitchLanguage(locale);
                currentState = FileState.AVAILABLE;
                ExecuteExerciseChangedCallback();
            }
            else
            {
                ExerciseProvider ep = new PseudoExerciseProvider();
                // Chooses the provider by authentication here, while Refresh chooses by the
                // Offline flag.
                if (Singleton<ServerConnection>.Instance.IsAuthenticated)
                {
                    // Case Online
                    ep = new RemoteExerciseProvider(Application.persistentDataPath);
                }
                else
                {
                    // Case Offline, e.g. using public source
                    ep = new PublicRemoteExerciseProvider(Application.persistentDataPath);
                }

                Fetch(ep, locale, (exception, exercise) =>
                {
                    if (exception != null || exercise == null)
                    {
                        currentState = FileState.ERROR;
                        ErrorMessage = LanguageManager.Instance.GetTextValue("ExerciseNotAvailable");
                        ExecuteExerciseChangedCallback();
                        return;
                    }

                    ErrorMessage = "";

                    this.Exercise.addName(locale, exercise.Name);
                    this.Exercise.addDescription(locale, exercise.Description);
                    this.Exercise.addInformation(locale, exercise.Information);
                    this.Exercise.addFunfact(locale, exercise.Funfacts);
                    this.Exercise.SwitchLanguage(locale);
                    currentState = FileState.AVAILABLE;
                    ExecuteExerciseChangedCallback();


                    if (ep.LocalSaveRequired)
                    {
                        PersistentSave(ep.LocalSaveDirectory);
                    }
                });
            }
        }

        [JsonIgnore]
        public FileState State
        {
            get { return currentState; }
        }

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The identifier.</value>
        [JsonIgnore]
        public string Id { get { return exerciseId; } }

        [JsonIgnore]
        public uint Version { get { return exerciseVersion; } }

        [JsonIgnore]
        public string Name
        {
            get
            {
                // The loaded exercise's name comes first. The stored name is used only until the
                // exercise is loaded.
                if (ex != null)
                {
                    return ex.Name;
                }
                return name;
            }
        }

        [JsonIgnore]
        public int Position { get { return position; } }

        [JsonIgnore]
        public Exercise Exercise
        {
            get { return ex; }
            set
            {
                ex = value;
                currentState = FileState.AVAILABLE;
                ExecuteExerciseChangedCallback();
            }
        }

        [JsonIgnore]
        public string ErrorMessage
        {
            get { return errorMsg; }
            set { errorMsg = value; }
        }

        private string FileName
        {
            // Example: id "abc" gives "abc.json", the name used for saving and deleting.
            get { return Id + ".json"; }
        }

        /**
         * Execute the callback on the main thread
         */

        private void ExecuteExerciseChangedCallback()
        {
            // The callback is checked twice: here to avoid queuing work, and again on the main
            // thread because it may have been cleared, as Delete does, before the update runs.
            if (exerciseChangedCallback != null)
            {
                UnityThread.executeInUpdate(() =>
                {
                    if (exerciseChangedCallback != null)
                    {
                        exerciseChangedCallback();
                    }
                });
            }
        }

        public enum FileState
        {
            NOT_AVAILABLE,
            AWAITING_DOWNLOAD,
            DOWNLOADING,
            LOADING,
            AVAILABLE,
            UPDATING,
            ERROR,
            DELETED
        }
    }
}
