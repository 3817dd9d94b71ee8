/*
 * Keeps one in-memory tree of exercise folders and files under `root` and answers lookups, state
 * queries and navigation against it by id. Awake creates the root and fills it from the locally
 * stored tree file if one is available, or else from the bundled demo tree. The download methods
 * fetch further groups, fold them into the tree through MergeWithRoot or MergeWithGroup, and then
 * start exercise loading on it. Each pending fetch is kept in openRequests under a hashed key,
 * guarded by requestSync and removed by its own callback, so AbortRequests can cancel whatever is
 * still running. `open` is the folder being browsed, and listeners hear of its changes through
 * callbacks queued on the Unity update loop.
 */
using Newtonsoft.Json.Linq;
using SmartLocalization;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using System.Text;

namespace Data
{
	public class JsonDataHandler : Singleton<JsonDataHandler>, DataHandler {
		// MARK: - Basic setup
		private static Logger logger = new Logger("JsonDataHandler", Logger.LogLevel.DEBUG);

		// MARK: Enums

		// MARK: Static Constants
		private const string EXERCISE_GROUP_FILE = "root.json";
		/// <summary>
		/// Set in Awake to Application.persistentDataPath, so it is null before Awake. The saved
		/// tree file and every exercise provider created here use it as their base directory.
		/// </summary>
		string fileDirectory;
		/// <summary>
		/// Id of the one folder under root that holds mounted class material. Language handling and
		/// UpdatePaths treat it apart from all other folders.
		/// </summary>
		public const string CLASSROOM_ID = "classroom";

		// MARK: - Delegate definitions
		// MARK: Callback delegates
		DirectoryChanged directoryChangedCallback;
		/// <summary>
		/// Reached only through OpenGroupChanged, which is subscribed to whichever folder is
		/// currently `open`.
		/// </summary>
		ExerciseGroupChanged openGroupChangedCallback;

		// MARK: - Member variables
		// MARK: Data
		ExerciseFolder root;
		/// <summary>
		/// Starts as root. LoadExerciseGroup and LoadExercise move it, and IsAtRoot compares its Id
		/// with root's.
		/// </summary>
		ExerciseFolder open;
		/// <summary>
		/// Guards every read and write of openRequests, because callers add entries while fetch
		/// callbacks remove them.
		/// </summary>
		private object requestSync = new object ();
		/// <summary>
		/// Keys are hashes of a method name, the time and random values. AbortRequests aborts an
		/// entry only when its Option holds a handle.
		/// </summary>
		private Dictionary<int, Option<IRequestHandle>> openRequests = new Dictionary<int, Option<IRequestHandle>>();
		/// <summary>
		/// Action deferred by UpdatePaths while it leaves the MoleculeSolver scene.
		/// OnLevelFinishedLoading runs it once MainMenu is active and then clears it.
		/// </summary>
		private UpdatePath updatePath;
		/// <summary>
		/// Reused by BuildExerciseDictionary, which clears it on each call, so callers all share
		/// one instance.
		/// </summary>
		private Dictionary<string, bool> exerciseDictionary = new Dictionary<string, bool> ();
		private static bool loadedReactExercise = false;
		// MARK: - Properties

		// flag to handle initial true, and false in callback by yourself
		private bool manualUpdateHandling;
		/// <summary>
		/// While this is false, StateChanged ignores every connection change.
		/// </summary>
		public bool ManualUpdateHandling { 
			get { return manualUpdateHandling; } 
			set { manualUpdateHandling = value; }
		}

		// MARK: - Interface override methods
		// MARK: MonoBehaviour methods
		void Awake ()
		{
			// Prepares UnityThread, whose executeInUpdate later delivers this class's callbacks.
			UnityThread.initUnityThread (false);
			fileDirectory = Application.persistentDataPath;
			// The root has no parent folder. MoveUp stops at it because IsAtRoot compares ids.
			root = new ExerciseFolder(null);
			open = root;
			// Names the root in the current language with the localized "Exercises" text.
			root.AddName (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode, LanguageManager.Instance.GetTextValue ("Exercises"));
			// `open` is still root here, so this subscribes to root's own change event.
			open.exerciseGroupChangedCallback += OpenGroupChanged;
			if (ExerciseFolderProvider.LocalExerciseGroupAvailable (EXERCISE_GROUP_FILE))
			{
				// The random values make the key unlikely to repeat when two calls land in the
				// same clock tick.
				int requestHash = (nameof(Awake) + DateTime.Now.ToString () + UnityEngine.Random.value.ToString () + UnityEngine.Random.value.ToString ()).GetHashCode ();
				var request = ExerciseFolderProvider.FetchLocalRootExerciseGroup (EXERCISE_GROUP_FILE, LanguageManager.Instance.CurrentlyLoadedCulture.languageCode, (ex, ef) =>
				{
					// Only a successful fetch that returns a tree is merged. On error the tree
					// stays as built above, but the request entry is still removed.
					if (ex == null && ef != null)
					{
						MergeWithRoot (ef);
						// Restores parent links after merging, so that Parent-based calls such as
						// MoveUp and ExerciseGroupByExerciseId work.
						PropagateParent ();
					}

					lock (requestSync)
					{
						openRequests.Remove (requestHash);
					}
				});
				lock (requestSync)
				{
					// Registered so that AbortRequests can cancel the fetch while it is pending.
					openRequests.Add (requestHash, request);
				}
			}
			else
			{
				LoadLocalDemoExercises ();
			}
		}
		private void LoadMockupExercise (Dictionary<string, object> exerciseJSON) {

		}

		private void LoadMockup () {

		}

		/// <summary>
		/// Subscriptions made here are undone one for one in OnDisable, and the two lists must stay
		/// in step.
		/// </summary>
		void OnEnable () {
			LanguageManager.Instance.OnChangeLanguage += LanguageHasChanged;
			SceneManager.sceneLoaded += OnLevelFinishedLoading;
			ConnectionStateHandler.Instance.ConnectionStateChange += StateChanged;
		}

		void OnDisable () {
			LanguageManager.Instance.OnChangeLanguage -= LanguageHasChanged;
			SceneManager.sceneLoaded -= OnLevelFinishedLoading;
			ConnectionStateHandler.Instance.ConnectionStateChange -= StateChanged;
		}

		void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode) {
			// Removing and then adding keeps one language subscription instead of adding another
			// on every scene load.
			LanguageManager.Instance.OnChangeLanguage -= LanguageHasChanged;
			LanguageManager.Instance.OnChangeLanguage += LanguageHasChanged;
			if (updatePath != null) {
				// A pending path update waits until MainMenu is the active scene. Loading any
				// other scene leaves it queued.
				if (SceneManager.GetActiveScene ().name == "MainMenu") {
					updatePath ();
					updatePath = null;
				}
			}
		}
		// MARK: - Download
		public void LoadLocalDemoExercises() {
			string langCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
			// The bundled demo tree loads synchronously, so there is no request to keep for aborting.
			ExerciseFolderProvider.FetchLocalDemoExerciseGroup (langCode, (ex, ef) =>
			{
				if (ex == null && ef != null)
				{
					// The tree read from the bundled file comes without parent links, as in Awake.
					MergeWithRoot (ef);
					PropagateParent ();
				}
			});
		}

		public void DownloadMyExercisesFromServer()
		{
			int requestHash = ("DownloadFromServer" + DateTime.Now.ToString () + UnityEngine.Random.value.ToString ()).GetHashCode ();
			string langCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
			// Fetches the signed-in user's own group. After merging, exercise files are loaded
			// through RemoteExerciseProvider in the current language.
			var request = ExerciseFolderProvider.FetchMyExerciseGroup (langCode, (ex, ef) =>
			{
				if (ex == null && ef != null)
				{
					MergeWithRoot (ef);
					root.LoadExercises (new RemoteExerciseProvider (fileDirectory), langCode);
				}

				lock (requestSync)
				{
					openRequests.Remove (requestHash);
				}
			});
			lock (requestSync)
			{
				openRequests.Add (requestHash, request);
			}
		}

		public void DownloadPublicDemoExercises()
		{
			int requestHash = ("DownloadPublic" + DateTime.Now.ToString () + UnityEngine.Random.value.ToString ()).GetHashCode ();
			string langCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
			var request = ExerciseFolderProvider.FetchRemotePublicDemoExerciseGroup (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode, (ex, ef) =>
			{
				if (ex == null && ef != null)
				{
					// Passing true lets files with a higher Version replace stored ones.
					// PublicRemoteExerciseProvider differs from RemoteExerciseProvider only in
					// passing true instead of false to DownloadExercise.
					MergeWithRoot (ef, true);
					root.LoadExercises (new PublicRemoteExerciseProvider (fileDirectory), langCode);
				}

				lock (requestSync)
				{
					openRequests.Remove (requestHash);
				}
			});
			lock (requestSync)
			{
				openRequests.Add (requestHash, request);
			}
		}

		public void UpdateFromServer ()
		{
			// The time of day plus a random value make the key unlikely to clash within one clock
			// tick.
			int requestHashDemo = (nameof(UpdateFromServer) + "Demo" + DateTime.Now.TimeOfDay.ToString () + UnityEngine.Random.value.ToString ()).GetHashCode ();
			string langCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
			// Refreshes the demo tree from the server, replacing stored files with newer versions,
			// and then loads exercises for the whole tree.
			var requestDemo = ExerciseFolderProvider.FetchRemoteDemoExerciseGroup (langCode, (ex, ef) => {
				if (ex == null && ef != null) {
					MergeWithRoot (ef, true);
					root.LoadExercises (new RemoteExerciseProvider (fileDirectory), langCode);
				}
				lock (requestSync) {
					openRequests.Remove (requestHashDemo);
				}
			});
			lock (requestSync) {
				openRequests.Add (requestHashDemo, requestDemo);
			}
		}
		// Mounts Class material to Exercise Tree given an id.
		public void MountFromServer (string exerciseGroupId)
		{
			int requestHash = (nameof(MountFromServer) + DateTime.Now.ToString () + UnityEngine.Random.value.ToString ()).GetHashCode ();
			string langCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
			var request = ExerciseFolderProvider.FetchRemoteExerciseGroup (exerciseGroupId,(ex, ef) => {
				if (ex == null && ef != null) {
					// There are three cases. If a classroom exists with the same AliasId, the
					// fetched group is merged with replacement, loaded, cleaned up and the method
					// returns. If it exists with another AliasId, its contents are deleted and it
					// takes the new id. If there is none, a folder is created under root. For
					// example, AliasId "x" with ef.Id "x" takes the first path.
					ExerciseFolder folder = root.FindFolderInFolder (CLASSROOM_ID);
					if (folder != null) { // classroom already available in tree
						if (folder.AliasId == ef.Id) { // remote files with same master
							MergeWithGroup (folder.Id, ef, true, true);
							root.FindFolderInFolder (CLASSROOM_ID).LoadExercises (new RemoteExerciseProvider (fileDirectory), langCode);
							lock (requestSync) {
								openRequests.Remove (requestHash);
							}
							return;
						} else { // remote files with new master
							// The same folder object is kept, so its Id stays CLASSROOM_ID and the
							// lookups that follow find it.
							folder.Delete ();
							folder.AliasId = ef.Id;
						}
					} else { // no class, create with remote files
						folder = new ExerciseFolder (root);
						folder.Id = CLASSROOM_ID;
						folder.AliasId = ef.Id;
						// A new classroom is named with the localized "Classroom" text in the
						// current language.
						folder.AddName (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode, LanguageManager.Instance.GetTextValue ("Classroom"));
						root.AddChild (folder);
					}

					// The merge runs for both new and replaced classrooms; the reuse path returned
					// earlier, after its own request cleanup.
					MergeWithGroup (folder.Id, ef, false, true);
					root.FindFolderInFolder (CLASSROOM_ID).LoadExercises (new RemoteExerciseProvider (fileDirectory), langCode);
				}
				lock (requestSync) {
					openRequests.Remove (requestHash);
				}
			}, false);
			lock (requestSync) {
				openRequests.Add (requestHash, request);
			}
		}

		// MARK: - React to Status changes
		public void AbortRequests ()
		{
			if (root != null)
			{
				// Asks the tree to abort its own exercise requests before the group fetches
				// tracked here are cancelled.
				root.AbortRequest ();
			}

			List<int> copyRequestHashes = new List<int> ();

			lock (requestSync)
			{
				// C# locks are re-entrant. If an Abort runs a callback on this thread that removes
				// its entry, walking a copy of the keys and rechecking ContainsKey keeps the loop
				// valid.
				foreach (int requestHash in new List<int> (openRequests.Keys))
				{
					if (openRequests.ContainsKey (requestHash))
					{
						openRequests [requestHash].ExecSome ((h) => {
							h.Abort ();
						});

						copyRequestHashes.Add (requestHash);
					}
				}
			}

			// Removal happens in a second pass, for entries whose callbacks did not already remove
			// them.
			lock (requestSync)
			{
				foreach (var requestHash in copyRequestHashes)
				{
					openRequests.Remove (requestHash);
				}
			}
		}

		public void UpdatePaths(List<object> path) {
			// Expects a non-empty path whose first element is the classroom's AliasId, and an
			// existing classroom folder. Paths for other groups are ignored.
			if(path [0].ToString () == root.FindFolderInFolder (CLASSROOM_ID).AliasId) {
				// The leading alias is dropped so the rest of the path is relative to the
				// classroom folder.
				path.RemoveAt (0);
				if (SceneManager.GetActiveScene ().name == "MoleculeSolver") {
					SceneManager.LoadScene ("MainMenu");
					// The action is added with +=, so several calls made before MainMenu loads all
					// run when it does.
					updatePath += delegate () {
						root.FindFolderInFolder (CLASSROOM_ID).UpdatePath(path);
					};
				}
				else {
					root.FindFolderInFolder (CLASSROOM_ID).UpdatePath(path);
				}
			}
		}

		// MARK: - DataHandler protocol
		// MARK: Public data manipulation methods
		public void DeleteAll()
		{

			// for debugging: delete local exercise group descriptor.
			File.Delete(Path.Combine(fileDirectory, EXERCISE_GROUP_FILE));
			// Pending fetches are aborted before the tree is emptied, after the stored tree file
			// is deleted.
			AbortRequests ();
			root.Delete ();

		}

		public void LanguageHasChanged(LanguageManager thisLanguageManager)
		{
			string langCode = thisLanguageManager.CurrentlyLoadedCulture.languageCode;

			// Fetch translations to translated groups.
			bool demoAndMeRequiresLanguageDownload = false;
			bool classroomRequiresLanguageDownload = false;

			// this tree contains the name of their local cached exercises in it.
			if (!root.HasLocale (langCode))
				root.AddName (langCode, thisLanguageManager.GetTextValue ("Exercises"));

			// The root switches first, without fetched locale info.
			root.LanguageChanged (langCode, null, false);

			// check whether the language of the folders can be changed with local changes or not.
			root.ForEachExerciseFolder (ef =>
			{
				if (ef.Id != CLASSROOM_ID)
				{

					if (!ef.HasLocale (langCode))
					{
						demoAndMeRequiresLanguageDownload = true;
					}
				}
				else
				{
					if (!ef.HasLocale (langCode))
						classroomRequiresLanguageDownload = true;
				}
			});

			// if language can not be translated from local data, query the connector and let it decide what has to be done.
			if (demoAndMeRequiresLanguageDownload)
			{
				// Unauthenticated users fetch locale info for the demo group only. Authenticated
				// users fetch it for the demo group and their own groups.
				if (Singleton<ServerConnection>.Instance.IsAuthenticated == false) {
					int requestHashDemo = (nameof(LanguageHasChanged) + "Demo" + DateTime.Now.ToString () + UnityEngine.Random.value.ToString ()).GetHashCode ();
					var requestDemo = ExerciseFolderProvider.FetchRemoteDemoExerciseGroupLocaleInfo (langCode, (ex, locale, localeInfo) => {
						if (ex == null) {
							root.ForEachExerciseFolder (ef => {
								if (ef.Id != CLASSROOM_ID)
								{
									// The fetched locale info is applied to every non-classroom
									// folder, and the tree is saved again.
									ef.LanguageChanged (langCode, localeInfo, true);
								}
							});
							SaveFileTree ();
						}
						lock(requestSync) {
							openRequests.Remove (requestHashDemo);
						}
					});
					lock (requestSync)
					{
						openRequests.Add (requestHashDemo, requestDemo);
					}

				} else {
					int requestHashDemoAndMe = (nameof(LanguageHasChanged) + "DemoAndMe" + DateTime.Now.ToString () + UnityEngine.Random.value.ToString ()).GetHashCode ();
					var requestDemoAndMe = ExerciseFolderProvider.FetchExerciseGroupDemoAndMeLocaleInfo (langCode, (ex, locale, localeInfo) => {
						if (ex == null)
						{
							root.ForEachExerciseFolder (ef =>
							{
								if (ef.Id != CLASSROOM_ID)
								{
									ef.LanguageChanged (langCode, localeInfo, true);
								}
							});
							SaveFileTree ();
						}
						lock (requestSync)
						{
							openRequests.Remove (requestHashDemoAndMe);
						}
					});
					lock (requestSync)
					{
						openRequests.Add (requestHashDemoAndMe, requestDemoAndMe);
					}
				}
			} else
			{
				// Every folder already has the locale, so the switch uses local names only.
				root.ForEachExerciseFolder (ef =>
				{
					if (ef.Id != CLASSROOM_ID)
					{
						ef.LanguageChanged (langCode);
					}
				});
			}

			// The classroom is looked up on its own. A missing name is filled from the localized
			// "Classroom" text before any translation is applied.
			ExerciseFolder classroom = FindFolder (CLASSROOM_ID);
			if (classroom != null)
			{
				if (!classroom.HasLocale (langCode))
					classroom.AddName (langCode, thisLanguageManager.GetTextValue ("Classroom"));

				if (classroomRequiresLanguageDownload)
				{
					int requestHashExercise = (nameof(LanguageHasChanged) + "Exercise" + DateTime.Now.ToString () + UnityEngine.Random.value.ToString ()).GetHashCode ();
					// Classroom translations are fetched by AliasId, which is the remote group id
					// stored by MountFromServer.
					var requestExercise = ExerciseFolderProvider.FetchExerciseGroupInfo (classroom.AliasId, langCode, (ex, localeClassroom, localeInfoClassroom) => {
						if (ex == null)
						{
							classroom.LanguageChanged (langCode, localeInfoClassroom, true);
							SaveFileTree ();
						}
						lock (requestSync)
						{
							openRequests.Remove (requestHashExercise);
						}
					}, false);
					lock (requestSync)
					{
						openRequests.Add (requestHashExercise, requestExercise);
					}

				} else
				{
					classroom.LanguageChanged (langCode);
				}
			}

			// Saves at once. Any fetch callbacks save again after applying their locale info.
			SaveFileTree ();
		}
		// Subscribed method to ConnectionManager.ConnectionStateChange(callback)
		public void StateChanged (ConnectionStateHandler.ConnectionState oldState, ConnectionStateHandler.ConnectionState newState)
		{
			if (ManualUpdateHandling) {
				// When connected, authenticated users get UpdateFromServer and others get
				// DownloadPublicDemoExercises, both called through DH.I. Losing the connection
				// schedules an abort after one second.
				if (newState == ConnectionStateHandler.ConnectionState.connected) {
					// check if Local or Internet
					if (Singleton<ServerConnection>.Instance.IsAuthenticated) {
						DH.I.UpdateFromServer ();
					} else {
						DH.I.DownloadPublicDemoExercises ();
					}
				} else if (newState == ConnectionStateHandler.ConnectionState.offlineUse) {
					// Don't do anything since we already have up to date files
				} else if (newState == ConnectionStateHandler.ConnectionState.notConnected || newState == ConnectionStateHandler.ConnectionState.flightMode) {
					// Wait a specified amount of time to make sure that if the user is in a dead zone for a few seconds that we don't cancel the request
					StartCoroutine (DelayedAbortRequestCall (1));
				}
			}
		}

		// MARK: - Utility methods

		IEnumerator DelayedAbortRequestCall (int abortAfterSeconds) {
			// Any state other than notConnected or flightMode during the wait, such as connected
			// or offlineUse, cancels the abort.
			bool stateChangedWhileWaiting = false;
			ConnectionStateHandler.StateChanged stateChangedCallback = (oldState, newState) => {
				if (newState != ConnectionStateHandler.ConnectionState.notConnected &&
					newState != ConnectionStateHandler.ConnectionState.flightMode) {
					stateChangedWhileWaiting = true;
				}
			};
			ConnectionStateHandler.Instance.ConnectionStateChange += stateChangedCallback;
			yield return new WaitForSeconds (abortAfterSeconds);
			if (!stateChangedWhileWaiting) {
				AbortRequests ();
			}
			// The temporary handler is removed after the wait whether or not the abort ran.
			ConnectionStateHandler.Instance.ConnectionStateChange -= stateChangedCallback;
		}

		public ExerciseGroup CurrentExerciseGroup()
		{
			return open;
		}

		public void RegisterDirectoryChangedCallback(DirectoryChanged callback)
		{
			directoryChangedCallback += callback;
		}

		public void DeregisterDirectoryChangedCallback(DirectoryChanged callback)
		{
			directoryChangedCallback -= callback;
		}

		public void LoadExerciseGroup(string exerciseGroupId)
		{
			// An unknown id leaves `open` unchanged and notifies nobody.
			ExerciseFolder eg = FindFolder (exerciseGroupId);
			if (eg == null)
				return;

			// The change subscription moves from the old open folder to the new one, so only the
			// open folder can fire OpenGroupChanged.
			open.exerciseGroupChangedCallback -= OpenGroupChanged;
			open = eg;
			open.exerciseGroupChangedCallback += OpenGroupChanged;
			UnityThread.executeInUpdate (() =>
			{
				// Directory listeners are notified from the Unity update loop, not from the
				// calling thread.
				directoryChangedCallback ();
			});
		}

		public void LoadExerciseGroup(ExerciseGroup exerciseGroup)
		{
			LoadExerciseGroup (exerciseGroup.Id);
		}

		public void RegisterOpenGroupChangedCallback(ExerciseGroupChanged callback)
		{
			openGroupChangedCallback += callback;
		}

		public void DeregisterOpenGroupChangedCallback(ExerciseGroupChanged callback)
		{
			openGroupChangedCallback -= callback;
		}

		public void RegisterGroupInfoChangedCallback(string groupId, ExerciseGroupInfoChanged callback){
			ExerciseFolder group = FindFolder (groupId);
			if (group != null) {
				// The callback attaches to the folder itself. An unknown id is silently ignored,
				// both here and in deregistration.
				group.groupInfoChangedCallback += callback;
			}
		}

		public void DeregisterGroupInfoChangedCallback(string groupId, ExerciseGroupInfoChanged callback){
			ExerciseFolder group = FindFolder (groupId);
			if (group != null) {
				group.groupInfoChangedCallback -= callback;
			}
		}

		public bool IsAtRoot()
		{
			// Compares ids, not references.
			return root.Id == open.Id;
		}

		public ExerciseGroup Root()
		{
			return root;
		}

		public Dictionary<string, bool> BuildExerciseDictionary () {
			// The shared field is cleared and refilled, so a dictionary returned earlier changes
			// too.
			exerciseDictionary.Clear ();
			ExerciseDictionaryCalculation (Root ());
			return exerciseDictionary;
		}

		/// <summary>
		/// Walks the tree depth first and adds only exercises in state ES_SOLVED_VALID, always with
		/// the value true. An id found in two folders is added once.
		/// </summary>
		private void ExerciseDictionaryCalculation(ExerciseGroup exGroup) {
			// generate dictionary
			// add locally solved exercises
			for (int i = 0; i < exGroup.ExerciseIds.Count; ++i) {
				// load exercise
				Exercise ex = DH.I.ExerciseById (exGroup.ExerciseIds[i]);
				// is locally solved
				if (ex != null && ex.State == ExerciseState.ES_SOLVED_VALID && exerciseDictionary.ContainsKey (exGroup.ExerciseIds [i]) == false)
					exerciseDictionary.Add (exGroup.ExerciseIds [i], true);
			}
			for (int i = 0; i < exGroup.ExerciseGroupIds.Count; ++i) {
				string eg = exGroup.ExerciseGroupIds [i];
				// Recurses through ExerciseGroupById into every subgroup id.
				ExerciseDictionaryCalculation (DH.I.ExerciseGroupById (eg));
			}
		}

		public ExerciseGroup ExerciseGroupById(string exerciseGroupId)
		{
			return FindFolder (exerciseGroupId);
		}

		public ExerciseGroup ExerciseGroupByExerciseId(string exerciseId)
		{
			ExerciseFile f = FindFile (exerciseId);
			if (f != null)
			{
				// The group of a file is its Parent link, which exists only after parents have
				// been set on the tree.
				return f.Parent;
			}

			return null;
		}

		public void MoveUp()
		{
			// Does nothing at the root. Otherwise it opens the parent and fires the directory
			// callback.
			if (!IsAtRoot ())
			{
				LoadExerciseGroup (open.Parent);
			}
		}

		public void RegisterExerciseChangedCallback(string exerciseId, ExerciseChanged callback)
		{
			ExerciseFile f = FindFile(exerciseId);
			if (f != null)
			{
				// Exercise callbacks attach to the file object. An unknown id is ignored.
				f.exerciseChangedCallback += callback;
			}
		}

		public void DeregisterExerciseChangedCallback(string exerciseId, ExerciseChanged callback)
		{
			ExerciseFile f = FindFile(exerciseId);
			if (f != null)
			{
				f.exerciseChangedCallback -= callback;
			}
		}

		public void SaveExercise(string exerciseId) {
			ExerciseFile f = FindFile (exerciseId);
			if (f == null)
			{
				return;
			}

			f.PersistentSave();
		}

		public void SaveExercise(Exercise exercise)
		{
			SaveExercise (exercise.Id);
		}

		public void LoadExercise(string exerciseId)
		{
			ExerciseFile f = FindFile (exerciseId);
			// An unknown id, or a file not yet available locally, is ignored.
			if (f == null || !f.LocallyAvailable ())
			{
				return;
			}

			// The level id goes to PlayerPrefs for the solver scene. If the tag already holds this
			// id, nothing happens: `open` keeps its value and no scene loads.
			if (PlayerPrefs.GetString (GameLogic.LEVEL_TO_LOAD_TAG, "") != exerciseId) {
				PlayerPrefs.SetString (GameLogic.LEVEL_TO_LOAD_TAG, exerciseId);
				PlayerPrefs.Save ();
				// `open` becomes the exercise's folder before the scene switch.
				open = f.Parent;
				SceneManager.LoadScene ("MoleculeSolver");
			}

		}

		public void LoadExercise(Exercise exercise)
		{
			LoadExercise (exercise.Id);
		}

		//mark exercise as solved, without altering exercise data
		public void SetExerciseState(Exercise exercise, ExerciseState newState) {
			ExerciseFile f = FindFile (exercise.Id);
			if (f == null)
			{
				return;
			}

			// The new state is saved locally first and then handed to the server connection.
			f.Exercise.State = newState;
			f.PersistentSave();
			Singleton<ServerConnection>.Instance.CheckAndSendExercise (f.Exercise);
		}

		public Exercise ExerciseById(string exerciseId)
		{
			ExerciseFile f = FindFile(exerciseId);
			return f.Exercise;
		}

		public string ExerciseNameById(string exerciseId)
		{
			ExerciseFile file = FindFile (exerciseId);
			if (file == null)
			{
				// An unknown id yields an empty name, not null.
				return "";
			}

			return file.Name;
		}

		public bool ExerciseLocallyAvailable(string exerciseId)
		{
			ExerciseFile f = FindFile (exerciseId);
			if (f == null)
			{
				return false;
			}

			return f.LocallyAvailable ();
		}

		public bool ExerciseIsAwaitingDownload(string exerciseId)
		{
			ExerciseFile f = FindFile (exerciseId);
			if (f == null)
			{
				return false;
			}

			// Like the state checks that follow, this returns false for an unknown id.
			return f.State == ExerciseFile.FileState.AWAITING_DOWNLOAD;
		}

		public bool ExerciseIsDownloading(string exerciseId)
		{
			ExerciseFile f = FindFile (exerciseId);
			if (f == null)
			{
				return false;
			}

			return f.State == ExerciseFile.FileState.DOWNLOADING;
		}

		public bool ExerciseIsLoading(string exerciseId)
		{
			ExerciseFile f = FindFile (exerciseId);
			if (f == null)
			{
				return false;
			}

			return f.State == ExerciseFile.FileState.LOADING;
		}

		public bool ExerciseIsUpdating(string exerciseId)
		{
			ExerciseFile f = FindFile (exerciseId);
			if (f == null)
			{
				return false;
			}

			return f.State == ExerciseFile.FileState.UPDATING;
		}

		public bool ExerciseIsValid(string exerciseId)
		{
			ExerciseFile f = FindFile (exerciseId);
			if (f == null)
			{
				return false;
			}

			// Any state except ERROR counts as valid, but an unknown id returns false.
			return f.State != ExerciseFile.FileState.ERROR;
		}

		public string ExerciseErrorMessage(string exerciseId)
		{
			ExerciseFile f = FindFile (exerciseId);
			if (f == null)
			{
				return "";
			}

			return f.ErrorMessage;
		}

		public bool ExerciseIsDeleted(string exerciseId)
		{
			ExerciseFile f = FindFile (exerciseId);
			if (f == null)
			{
				return false;
			}

			return f.State == ExerciseFile.FileState.DELETED;
		}

		// MARK: Private utility methods
		private void MergeWithRoot(ExerciseFolder exerciseGroup, bool replaceWithNewerVersion = false)
		{
			// Always saves the tree afterwards, because atRoot is true.
			MergeWithGroup (root.Id, exerciseGroup, replaceWithNewerVersion, true);
		}

		/// <summary>
		/// Finds the target folder by id, falling back to root. Unknown subfolders and files are
		/// added as whole objects. Known ones change only when replaceWithNewerVersion is set:
		/// subfolders are merged recursively, and a file is replaced when the incoming Version is
		/// higher. For example, stored 2 and incoming 3 is replaced, while stored 2 and incoming 2
		/// is kept.
		/// </summary>
		private void MergeWithGroup(string groupId, ExerciseFolder exerciseFolder, bool replaceWithNewerVersion = false, bool atRoot = true)
		{
			if (exerciseFolder == null)
				return;

			ExerciseFolder c = FindFolder (groupId);
			if (c == null)
				c = root;

			// merge child groups
			foreach (var subFolder in exerciseFolder.Children)
			{
				if (!c.ChildrenIds.Contains (subFolder.Id))
				{
					c.AddChild (subFolder);
				}
				else
				{
					if (replaceWithNewerVersion)
					{
						// The recursive call looks up subFolder.Id across the whole tree through
						// FindFolder and passes atRoot false.
						MergeWithGroup (subFolder.Id, subFolder, replaceWithNewerVersion, false);
					}
				}
			}

			// merge child files
			foreach (ExerciseFile f in exerciseFolder.Files)
			{
				if (!c.FileIds.Contains (f.Id))
				{
					c.AddExercise (f);
				}
				else
				{
					if (replaceWithNewerVersion)
					{
						ExerciseFile preFile = c.FindFileInFolder (f.Id);
						if (preFile != null && preFile.Version < f.Version)
						{
							c.DeleteExercise (preFile);
							c.AddExercise (f);
						}
					}
				}
			}

			// Only the top-level call saves, so a recursive merge writes the file once.
			if (atRoot)
			{
				SaveFileTree ();
			}
		}

		private void PropagateParent()
		{
			root.PropagateParent ();
		}

		private void OpenGroupChanged()
		{
			if (openGroupChangedCallback != null)
			{
				// The null check is repeated when the queued action runs, since listeners may
				// deregister in between.
				UnityThread.executeInUpdate (() => {
					if (openGroupChangedCallback != null) {
						openGroupChangedCallback ();
					}
				});
			}
		}

		private ExerciseFolder FindFolder(string groupId)
		{
			ExerciseFolder foundEg = null;
			// Root is checked first because root.FindFolder searches below it.
			if (root.Id == groupId)
			{
				foundEg = root;
			} else
			{
				foundEg = root.FindFolder (groupId);
			}

			return foundEg;
		}

		private ExerciseFile FindFile(string exerciseId)
		{
			return root.FindFile (exerciseId);
		}

		private void SaveFileTree ()
		{
			if (root != null) {
				// Serializes the whole tree with Json.NET and overwrites the stored tree file.
				// Nothing is written while root is null.
				File.WriteAllText (Path.Combine (fileDirectory, EXERCISE_GROUP_FILE), JsonConvert.SerializeObject (root));
			}
		}

		/// <summary>
		/// Signature of the deferred action held in updatePath.
		/// </summary>
		private delegate void UpdatePath();
	}
}
