/*
 * Keeps a tree of exercise folders, each holding child folders and exercise files, and serializes
 * it with Json.NET while leaving out the parent link. Child and file lists have separate locks.
 * Most tree-wide operations (save, fetch, load, abort, delete, language change) lock and walk the
 * children first and then the files, recursing into each child. Changes raise callbacks that
 * UnityThread queues for Unity's update loop. Refresh empties a folder, takes the lists of a
 * remotely fetched copy, rebuilds parent links with PropagateParent and then loads the exercises.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Data {
    internal class ExerciseFolder : FileSystemResource, ExerciseGroup {
        /// <summary>
        /// Left out of JSON, so after deserialization this stays null until AddChild or
        /// PropagateParent sets it; serializing it would also form a parent/child reference loop.
        /// </summary>
        [JsonIgnore]
        private ExerciseFolder parent;

        [JsonProperty]
        private List<ExerciseFolder> children;

        [JsonProperty]
        private List<ExerciseFile> files;

        /// <summary>
        /// Returned by Id and matched by FindFolder; during Refresh, a folder whose Id equals
        /// CLASSROOM_ID is fetched by aliasGroupId instead.
        /// </summary>
        [JsonProperty]
        private string groupId;

        /// <summary>
        /// Never initialized here, so it stays null unless set; FindAlias(null) therefore matches
        /// any folder whose alias was never assigned.
        /// </summary>
        [JsonProperty]
        private string aliasGroupId;

        [JsonProperty]
        private int position;

        [JsonProperty]
        private string name;

        /// <summary>
        /// Maps a locale code to a display name; AddName uses Dictionary.Add, so adding a locale
        /// twice throws ArgumentException.
        /// </summary>
        [JsonProperty]
        private Dictionary<string, string> localeName;

        // Callbacks
        [JsonIgnore]
        public ExerciseGroupChanged exerciseGroupChangedCallback;

        /// <summary>
        /// Both callbacks run later on Unity's update loop rather than on the thread that made the
        /// change.
        /// </summary>
        [JsonIgnore]
        public ExerciseGroupInfoChanged groupInfoChangedCallback;

        /// <summary>
        /// Two locks let work on children and work on files proceed apart; recursive walks hold a
        /// parent's childrenSync while taking a child's locks, so locks are taken from the top of
        /// the tree down.
        /// </summary>
        private object childrenSync = new object();
        private object fileSync = new object();

        /// <summary>
        /// Gives every folder non-null lists, dictionary and name, so loops and lookups never meet
        /// null collections; aliasGroupId is left null.
        /// </summary>
        public ExerciseFolder() {
            this.groupId = "";
            this.name = "";
            this.children = new List<ExerciseFolder>();
            this.files = new List<ExerciseFile>();
            this.localeName = new Dictionary<string, string>();
        }

        public ExerciseFolder(ExerciseFolder parent) : this() {
            this.parent = parent;
        }

        /// <summary>
        /// Copies id and position from an existing group and stores its name under "en"; since name
        /// is still empty, AddName also makes it the display name.
        /// </summary>
        public ExerciseFolder(ExerciseFolder parent, ExerciseGroup group) : this(parent) {
            this.groupId = group.Id;
            this.AddName("en", group.Name);
            this.position = group.Position;
        }

        /// <summary>
        /// Adds one by one, so the change callback is queued once per child.
        /// </summary>
        public void AddChildren(List<ExerciseFolder> groups) {
            foreach (ExerciseFolder folder in groups)
                this.AddChild(folder);
        }

        /// <summary>
        /// The callback is queued after the lock is released.
        /// </summary>
        public void AddChild(ExerciseFolder group) {
            lock (this.childrenSync) {
                this.Children.Add(group);
                group.Parent = this;
            }

            this.ExecuteExerciseGroupChangedCallback();
        }
        
        /// <summary>
        /// function runs while childrenSync is held and the list is being enumerated, so adding or
        /// removing children from inside it throws InvalidOperationException.
        /// </summary>
        public void ForEachExerciseFolder(Action<ExerciseFolder> function) {
            lock (this.childrenSync) {
                foreach (ExerciseFolder folder in this.Children)
                    function(folder);
            }
        }

        [JsonIgnore]
        public ExerciseFolder Parent {
            get { return this.parent; }
            set { this.parent = value; }
        }

        /// <summary>
        /// Returns "" for a root folder.
        /// </summary>
        public string ParentId {
            get {
                if (this.parent != null)
                    return this.parent.Id;

                return "";
            }
        }

        /// <summary>
        /// Returns the live list, not a copy; changing it directly skips both the lock and the
        /// parent link that AddChild sets.
        /// </summary>
        [JsonIgnore]
        public List<ExerciseFolder> Children {
            get { return this.children; }
        }

        /// <summary>
        /// Builds a new list under the lock, so callers get a snapshot that later changes do not
        /// affect.
        /// </summary>
        [JsonIgnore]
        public List<string> ChildrenIds {
            get {
                List<string> ids = new List<string>();
                lock (this.childrenSync) {
                    foreach (ExerciseFolder child in this.Children)
                        ids.Add(child.Id);
                }

                return ids;
            }
        }

        public void AddExercises(List<ExerciseFile> exercises) {
            foreach (ExerciseFile file in exercises)
                this.AddExercise(file);
        }

        public void AddExercise(ExerciseFile exercise) {
            lock (this.fileSync) {
                this.Files.Add(exercise);
                exercise.Parent = this;
            }

            this.ExecuteExerciseGroupChangedCallback();
        }

        /// <summary>
        /// Calls the file's own Delete first, then removes every entry whose Id matches, so
        /// duplicates with the same Id all go.
        /// </summary>
        public void DeleteExercise(ExerciseFile exercise) {
            exercise.Delete();
            lock (this.fileSync)
                this.Files.RemoveAll(file => file.Id == exercise.Id);

            this.ExecuteExerciseGroupChangedCallback();
        }
        
        public void ForEachExercise(Action<ExerciseFile> function) {
            lock (this.fileSync) {
                foreach (ExerciseFile file in this.Files)
                    function(file);
            }
        }

        [JsonIgnore]
        public List<ExerciseFile> Files {
            get { return this.files; }
        }

        [JsonIgnore]
        public List<string> FileIds {
            get {
                List<string> ids = new List<string>();
                lock (this.fileSync) {
                    foreach (ExerciseFile file in this.files)
                        ids.Add(file.Id);
                }

                return ids;
            }
        }

        [JsonIgnore]
        public string Name {
            get { return this.name; }
        }

        /// <summary>
        /// Walks down the tree one id at a time, shortening the caller's list as it goes. For
        /// example, ["a","b"] finds child "a", removes "a", and "a" then finds "b" with an empty
        /// path, so "b" refreshes. If a segment matches no child, the walk stops without any
        /// refresh.
        /// </summary>
        public void UpdatePath(List<object> path) {
            if (path.Count > 0) {
                ExerciseFolder folder = this.FindFolderInFolder(path[0].ToString());
                if (folder != null) {
                    path.RemoveAt(0);
                    folder.UpdatePath(path);
                }
            }
            else {
                this.Refresh();
            }
        }

        /// <summary>
        /// The first name added becomes the fallback display name. For example,
        /// AddName("en","Maths") on an empty folder sets "Maths"; a later AddName("de","Mathe")
        /// while German is loaded switches it to "Mathe".
        /// </summary>
        public void AddName(string locale, string name) {
            if (string.IsNullOrEmpty(this.name))
                this.name = name;

            this.localeName.Add(locale, name);

            if (locale == SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode)
                this.name = this.localeName[locale];
        }

        [JsonIgnore]
        public string Id {
            get { return this.groupId; }
            set { this.groupId = value; }
        }

        [JsonIgnore]
        public string AliasId {
            get { return this.aliasGroupId; }
            set { this.aliasGroupId = value; }
        }

        /// <summary>
        /// True only when a parent link is set, which is not the case right after deserialization.
        /// </summary>
        public bool HasParent() {
            if (this.parent != null)
                return true;

            return false;
        }

        public void PersistentSave() {
            lock (this.childrenSync) {
                foreach (ExerciseFolder folder in this.Children)
                    folder.PersistentSave();
            }
            lock (this.fileSync) {
                foreach (ExerciseFile file in this.files)
                    file.PersistentSave();
            }
        }

        /// <summary>
        /// True when the folder has any children or files; counts only direct contents.
        /// </summary>
        public bool LocallyAvailable() {
            lock (this.childrenSync)
                return this.Children.Count > 0 || this.Files.Count > 0;
        }

        public void FetchData(ExerciseProvider ep, string langCode) {
            lock (this.childrenSync) {
                foreach (ExerciseFolder folder in this.Children)
                    folder.FetchData(ep, langCode);
            }
            lock (this.fileSync) {
                foreach (ExerciseFile file in this.Files)
                    file.FetchData(ep, langCode);
            }
        }

        public void AbortRequest() {
            lock (this.childrenSync) {
                foreach (ExerciseFolder folder in this.Children)
                    folder.AbortRequest();
            }
            lock (this.fileSync) {
                foreach (ExerciseFile file in this.Files)
                    file.AbortRequest();
            }
        }

        /// <summary>
        /// Recurses through child folders and calls Load on each file with the same provider and
        /// language.
        /// </summary>
        public void LoadExercises(ExerciseProvider ep, string langCode) {
            lock (this.childrenSync) {
                foreach (ExerciseFolder folder in this.Children)
                    folder.LoadExercises(ep, langCode);
            }
            lock (this.fileSync) {
                foreach (ExerciseFile file in this.Files)
                    file.Load(ep, langCode);
            }
        }

        /// <summary>
        /// Delete empties the folder and queues a change callback before the fetch begins; the
        /// persistent data path is read beforehand so the fetch callback has it.
        /// </summary>
        public void Refresh() {
            this.Delete();

            string persistentDataPath = Application.persistentDataPath;

            // An error leaves the folder empty. The last argument is passed through unchanged.
            ExerciseFolderProvider.FetchRemoteExerciseGroup(this.Id == JsonDataHandler.CLASSROOM_ID ? this.AliasId : this.Id, delegate(Exception exception, ExerciseFolder exerciseFolder) {
                // A failed fetch leaves the folder empty, as the Delete above made it.
                if (exception != null)
                    return;

                // The classroom folder keeps its local name, translations and position; only its
                // contents come from the fetched copy.
                if (this.Id != JsonDataHandler.CLASSROOM_ID) {
                    this.name = exerciseFolder.Name;
                    this.localeName = exerciseFolder.localeName;
                    this.position = exerciseFolder.position;
                }
                
                // The fetched lists are taken over by reference and replace the ones Delete
                // emptied.
                this.children = exerciseFolder.children;
                this.files = exerciseFolder.files;

                // Deserialized folders and files have no parent links, so they are set before
                // exercises load.
                this.PropagateParent();
                this.LoadExercises(new RemoteExerciseProvider(persistentDataPath), SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);

                this.ExecuteExerciseGroupChangedCallback();
            }, false);
        }

        /// <summary>
        /// Goes from the end to the start so that RemoveAt never shifts entries not yet visited;
        /// each child deletes its own subtree (and queues its own callback) before it is removed.
        /// </summary>
        public void Delete() {
            lock (this.childrenSync) {
                for (int i = this.Children.Count - 1; i >= 0; i--) {
                    Children[i].Delete();
                    Children.RemoveAt(i);
                }
            }
            lock (this.fileSync) {
                for (int i = this.Files.Count - 1; i >= 0; i--) {
                    Files[i].Delete();
                    Files.RemoveAt(i);
                }
            }


            this.ExecuteExerciseGroupChangedCallback();
        }

        /// <summary>
        /// Without locale info, a folder lacking a name for this locale keeps its current name.
        /// </summary>
        public void LanguageChanged(string locale) {
            LanguageChanged(locale, null);
        }

        /// <summary>
        /// Updates descendants first, then this folder. A stored translation wins; otherwise
        /// localeInfo, keyed by folder id, provides one. The info callback is queued even if the
        /// name did not change.
        /// </summary>
        public void LanguageChanged(string locale, Dictionary<string, string> localeInfo, bool propagate = true) {
            if (propagate)
                this.PropagateLanguageChanged(locale, localeInfo);

            if (this.localeName.ContainsKey(locale))
                this.name = this.localeName[locale];
            else if (localeInfo != null && localeInfo.ContainsKey(this.Id)) {
                // AddName switches the name only when the locale matches the loaded culture, so
                // the next line sets it in any case.
                this.AddName(locale, localeInfo[this.Id]);
                this.name = this.localeName[locale];
            }

            this.ExecuteGroupInfoChangedCallback();
        }

        /// <summary>
        /// Children are always told to propagate further, so the whole subtree updates.
        /// </summary>
        public void PropagateLanguageChanged(string locale, Dictionary<string, string> localeInfo) {
            lock (this.childrenSync) {
                foreach (ExerciseFolder folder in this.Children)
                    folder.LanguageChanged(locale, localeInfo, true);
            }

            lock (this.fileSync) {
                foreach (ExerciseFile file in this.Files)
                    file.LanguageChanged(locale);
            }
        }

        /// <summary>
        /// Returns a new list holding the same child folder objects typed as ExerciseGroup.
        /// </summary>
        [JsonIgnore]
        public List<ExerciseGroup> ExerciseGroups {
            get {
                List<ExerciseGroup> exerciseGroups = new List<ExerciseGroup>();
                lock (this.childrenSync) {
                    foreach (ExerciseFolder folder in this.Children)
                        exerciseGroups.Add(folder);
                }
                return exerciseGroups;
            }
        }

        /// <summary>
        /// Collects the Exercise of each file, in list order.
        /// </summary>
        [JsonIgnore]
        public List<Exercise> Exercises {
            get {
                List<Exercise> exercises = new List<Exercise>();
                lock (this.fileSync) {
                    foreach (ExerciseFile exerciseFile in this.files)
                        exercises.Add(exerciseFile.Exercise);
                }
                return exercises;
            }
        }

        [JsonIgnore]
        public int Position {
            get { return this.position; }
            set {
                this.position = value;
            }
        }

        [JsonIgnore]
        public List<string> ExerciseGroupIds {
            get {
                List<string> ids = new List<string>();
                lock (this.childrenSync) {
                    foreach (ExerciseFolder folder in this.Children)
                        ids.Add(folder.Id);
                }
                return ids;
            }
        }

        [JsonIgnore]
        public List<string> ExerciseIds {
            get {
                List<string> ids = new List<string>();
                lock (this.fileSync) {
                    foreach (ExerciseFile file in this.files)
                        ids.Add(file.Id);
                }
                return ids;
            }
        }

        /// <summary>
        /// Checks direct children first, so a shallow match beats a deeper one; otherwise it
        /// searches every subtree with no early exit, so the last subtree that matches wins. This
        /// folder's own Id is never tested.
        /// </summary>
        public ExerciseFolder FindFolder(string id) {
            ExerciseFolder found = this.FindFolderInFolder(id);

            if (found != null)
                return found;

            ExerciseFolder child = null;

            lock (this.childrenSync) {
                foreach (ExerciseFolder exerciseFolder in this.Children) {
                    child = exerciseFolder.FindFolder(id);

                    if (child != null)
                        found = child;
                }
            }
            
            return found;
        }

        /// <summary>
        /// Returns the first direct child with this id, or null.
        /// </summary>
        public ExerciseFolder FindFolderInFolder(string id) {
            ExerciseFolder found = null;
            lock (this.childrenSync) {
                foreach (ExerciseFolder folder in this.Children) {
                    if (folder.Id == id)
                        return folder;
                }
            }
            return found;
        }

        /// <summary>
        /// Same order as FindFolder: direct children first, then the last matching subtree.
        /// </summary>
        public ExerciseFolder FindAlias(string aliasId) {
            ExerciseFolder found = this.FindAliasInFolder(aliasId);

            if (found != null)
                return found;

            ExerciseFolder child = null;

            lock (this.childrenSync) {
                foreach (ExerciseFolder exerciseFolder in this.Children) {
                    child = exerciseFolder.FindAlias(aliasId);

                    if (child != null)
                        found = child;
                }
            }

            return found;
        }

        public ExerciseFolder FindAliasInFolder(string aliasId) {
            ExerciseFolder found = null;
            lock (this.childrenSync) {
                foreach (ExerciseFolder folder in this.Children) {
                    if (folder.AliasId == aliasId)
                        return folder;
                }
            }
            return found;
        }

        /// <summary>
        /// Direct files first, then every subtree; the last subtree with a match wins.
        /// </summary>
        public ExerciseFile FindFile(string id) {
            ExerciseFile found = this.FindFileInFolder(id);

            if (found != null)
                return found;

            ExerciseFile child = null;

            lock (this.childrenSync) {
                foreach (ExerciseFolder exerciseFolder in this.Children) {
                    child = exerciseFolder.FindFile(id);

                    if (child != null)
                        found = child;
                }
            }

            return found;
        }

        /// <summary>
        /// Unlike FindFolderInFolder, this keeps scanning, so when ids repeat the last matching
        /// file is returned.
        /// </summary>
        public ExerciseFile FindFileInFolder(string id) {
            ExerciseFile found = null;

            lock (this.fileSync) {
                foreach (ExerciseFile exerciseFile in this.files) {
                    if (exerciseFile.Id == id)
                        found = exerciseFile;
                }
            }

            return found;
        }

        /// <summary>
        /// Relinks files before children, then recurses, so the whole subtree has consistent
        /// parents after deserialization or Refresh.
        /// </summary>
        public void PropagateParent() {
            lock (this.fileSync) {
                foreach (ExerciseFile file in this.Files)
                    file.Parent = this;
            }

            lock (this.childrenSync) {
                foreach (ExerciseFolder child in this.Children) {
                    child.Parent = this;
                    child.PropagateParent();
                }
            }
        }

        public bool HasLocale(string locale) {
            return this.localeName.ContainsKey(locale);
        }

        /// <summary>
        /// The first check avoids queuing work when nobody listens; the second covers a callback
        /// cleared before the update loop runs the queued delegate.
        /// </summary>
        private void ExecuteExerciseGroupChangedCallback() {
            if (this.exerciseGroupChangedCallback != null) {
                UnityThread.executeInUpdate(delegate {
                    if (this.exerciseGroupChangedCallback != null) {
                        this.exerciseGroupChangedCallback();
                    }
                });

            }
        }

        /// <summary>
        /// Works like the group-changed helper, for name and info changes.
        /// </summary>
        private void ExecuteGroupInfoChangedCallback() {
            if (this.groupInfoChangedCallback != null) {
                UnityThread.executeInUpdate(delegate {
                    if (this.groupInfoChangedCallback != null) {
                        this.groupInfoChangedCallback();
                    }
                });

            }
        }
    }
}
