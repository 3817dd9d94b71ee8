/*
 * Shows the exercise menu. On start it settles the display language, then fills one reusable card
 * browser with a card for each subgroup and each exercise of the data handler's current group.
 * Directory and open-group changes from the data handler both trigger the same clear-and-refill,
 * and afterwards the main menu receives the screen and the completion counters. Completion is
 * counted recursively through nested groups, so folder cards and header counters cover every
 * exercise below them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SmartLocalization;

public class ExerciseBrowser : MonoBehaviour
{
	public ExerciseCard exerciseCardPrefab;
	public ExerciseGroupCard exerciseGroupCardPrefab;
	public CardBrowser cardBrowserPrefab;
	public ExpHandler exphd;
	public int countMenu;

	/// <summary>
	/// Created once in Start; every ShowExerciseGroup call clears and refills this same instance
	/// rather than making a new one.
	/// </summary>
	private CardBrowser rootCardBrowser;
	private MainMenu mainMenu;

	void Awake() { }

	// Use this for initialization
	void Start()
	{	
		LanguageManager.SetDontDestroyOnLoad();
		LanguageManager languageManager = LanguageManager.Instance;
		// The data handler is made before the switch below, so that it hears the change and renames
		// the folders and exercises it loads.
		Data.DataHandler dataHandler = Data.DH.I;
		// A stored culture wins and is applied only if it differs from the loaded one. Without
		// one, the supported system language is chosen and saved, so later starts take the first
		// branch unless that lookup returned null.
		SmartCultureInfo culture = Preferences.Instance.LangPreferences.SmartCultureInfo;
		
		if(culture != null) {
			if(culture.languageCode != languageManager.CurrentlyLoadedCulture.languageCode) {
				languageManager.ChangeLanguage(culture);
			}
		} else {
			culture = languageManager.GetSupportedSystemLanguage();
			if(culture != null && culture.languageCode != languageManager.CurrentlyLoadedCulture.languageCode) {
				languageManager.ChangeLanguage(culture);
			}
			
			Preferences.Instance.LangPreferences.SmartCultureInfo = culture;
			Preferences.Instance.Save();
		}
			
		
		
		mainMenu = UnityUtils.FindComponentInParents<MainMenu>(gameObject);

		// reset the level to load
		PlayerPrefs.SetString(GameLogic.LEVEL_TO_LOAD_TAG, "");
		PlayerPrefs.Save();

		// Both events lead to a full rebuild of the browser; OnDestroy removes them again so the
		// handler stops calling into this object.
		dataHandler.RegisterDirectoryChangedCallback(GroupChanged);
		dataHandler.RegisterOpenGroupChangedCallback(GroupChanged);

		rootCardBrowser = Instantiate<CardBrowser>(cardBrowserPrefab);
		rootCardBrowser.GetComponent<ScrollRect>().viewport = GetComponent<RectTransform>();

		ShowCurrentExerciseGroup();

		// A saved menu path deeper than its root entry is cut back to the root.
		if(Preferences.Instance.ActiveMenuPath.Count > 1) {
			LoadActiveLevels();
		}

	}

	void OnDestroy() {
		if(Data.DH.I != null) {
			Data.DH.I.DeregisterDirectoryChangedCallback(GroupChanged);
			Data.DH.I.DeregisterOpenGroupChangedCallback(GroupChanged);
		}
	}

	public void ShowCurrentExerciseGroup()
	{
		ShowExerciseGroup(Data.DH.I.CurrentExerciseGroup());
	}

	public void ShowExerciseGroup(Data.ExerciseGroup exerciseGroup)
	{
		rootCardBrowser.Clear();

		// SetParent keeps world scale by default, so the local scale is reset to one and both
		// offsets to zero, stretching the rect to its anchors.
		rootCardBrowser.transform.SetParent(transform);
		rootCardBrowser.transform.localScale = Vector3.one;

		var rt = rootCardBrowser.transform as RectTransform;
		rt.offsetMin = Vector2.zero;
		rt.offsetMax = Vector2.zero;
		AddCards(rootCardBrowser, exerciseGroup);

		// The level component keeps the group name, which it uses for the header text in FadeIn
		// and on language changes.
		var level = rootCardBrowser.GetComponent<ExerciseBrowserLevel>();
		level.ExerciseGroupName = exerciseGroup.Name;
		mainMenu.UpdateScreen(level);
		
		rootCardBrowser.ResetScroll();
	}

	void GroupChanged()
	{
		ShowCurrentExerciseGroup();
	}

	void AddCards(CardBrowser cardBrowser, Data.ExerciseGroup exerciseGroup)
	{
		foreach (var exerciseGroupId in exerciseGroup.ExerciseGroupIds)
		{
			AddExerciseGroupCard(exerciseGroupId, cardBrowser);
		}

		foreach (var exerciseId in exerciseGroup.ExerciseIds)
		{
			AddExerciseCard(exerciseId, cardBrowser);
		}

		LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);

		cardBrowser.UpdateLayout();

		
		// Counterdata for Menu
		int exerciseCount = CountExercises(exerciseGroup);
		int completedCount = CountcompletedExercises(exerciseGroup);
		
		// Counts cover the whole nested tree. For example, two exercises with one solved, plus a
		// subgroup of three solved ones, give 4 completed of 5.
		mainMenu.MenucounterandCompleted(completedCount, exerciseCount);
		mainMenu.fill(exerciseCount, completedCount);
	}


	void AddExerciseGroupCard(string exerciseGroupId, CardBrowser cardBrowser)
	{
		ExerciseGroupCard card = Instantiate<ExerciseGroupCard>(exerciseGroupCardPrefab);
		card.ExerciseGroupId = exerciseGroupId;
		card.ExerciseBrowser = this;
		cardBrowser.AddCard(card.transform as RectTransform);


		// Counterdata for exerciseGroupCard
		var group = Data.DH.I.ExerciseGroupById(exerciseGroupId);

		int exerciseCount = CountExercises(group);
		// An empty group reads 0 of 0 and shows as finished. An id that resolves to no exercise
		// adds to the total but never to the completed count, so its group never shows as
		// finished.
		int completedCount = CountcompletedExercises(group);

		//check if the group is completed and add a sprite 
		card.SetGroupFinished(completedCount == exerciseCount);
		//check: how many Levels are completed
		card.ShowCompledExercises(completedCount, exerciseCount);
	}

	
	/// <summary>
	/// Returns false at the first unsolved direct exercise, otherwise recurses into every subgroup.
	/// Ids that resolve to no exercise are skipped rather than failing the check.
	/// </summary>
	public bool CheckGroupState(Data.ExerciseGroup exGroup)
	{

		for (int i = 0; i < exGroup.ExerciseIds.Count; i++)
		{
			
			var ex = Data.DH.I.ExerciseById(exGroup.ExerciseIds[i]);
			if (ex != null && ex.State != Data.ExerciseState.ES_SOLVED_VALID)
			{
				return false;
			}
		}
		var groupState = true;

		for (int i = 0; i < exGroup.ExerciseGroupIds.Count; i++)
		{
			var exGroupId = exGroup.ExerciseGroupIds[i];

			if (!CheckGroupState(Data.DH.I.ExerciseGroupById(exGroupId)))
			{
				groupState = false;
			}
		}

		return groupState;
	}

	//Exercise counter
	public int CountExercises(Data.ExerciseGroup exGroup)
	{
		int count = 0;

		
		for (int i = 0; i < exGroup.ExerciseIds.Count; i++)
		{
			count++;
		}

		for (int i = 0; i < exGroup.ExerciseGroupIds.Count; i++)
		{
			var exGroupId = exGroup.ExerciseGroupIds[i];

			count += CountExercises(Data.DH.I.ExerciseGroupById(exGroupId));
		}

		return count;


	}
	//how many exercises are completed in group?
	public int CountcompletedExercises(Data.ExerciseGroup exGroup)
	{
		int completedCount = 0;

		for (int i = 0; i < exGroup.ExerciseIds.Count; i++)
		{
			
			var ex = Data.DH.I.ExerciseById(exGroup.ExerciseIds[i]);
			if (ex != null && ex.State == Data.ExerciseState.ES_SOLVED_VALID)
			{
				completedCount++;
			}
		}
		for (int i = 0; i < exGroup.ExerciseGroupIds.Count; i++)
		{
			var exGroupId = exGroup.ExerciseGroupIds[i];

			completedCount += CountcompletedExercises(Data.DH.I.ExerciseGroupById(exGroupId));
		}
		return completedCount;
	}


	
	void AddExerciseCard(string exerciseId, CardBrowser cardBrowser)
	{
		var card = Instantiate<ExerciseCard>(exerciseCardPrefab);
		//Check for sprite 
		var exercise = Data.DH.I.ExerciseById(exerciseId);
		// An unresolved exercise counts as unsolved, so its completion sprite stays hidden.
		bool solved = exercise != null && exercise.State == Data.ExerciseState.ES_SOLVED_VALID;
		card.Iconison(solved);

		card.ExerciseId = exerciseId;
		cardBrowser.AddCard(card.transform as RectTransform);


	}

	// Update is called once per frame
	void Update()
	{

	}

	void GroupChangedCallback()
	{
		mainMenu.PurgeAll();
		ShowCurrentExerciseGroup();
	}

	void OnEnable()
	{
		
	}

	void OnDisable()
	{
		
	}


	/// <summary>
	/// Keeps only the first path entry and saves; a path of three entries loses entries 1 and 2.
	/// </summary>
	void LoadActiveLevels() {
		var levels = new List<string>();

		for(int i = 1; i < Preferences.Instance.ActiveMenuPath.Count; ++i) {
			levels.Add(Preferences.Instance.ActiveMenuPath[i]);
		}

		Preferences.Instance.ActiveMenuPath.RemoveRange(1, Preferences.Instance.ActiveMenuPath.Count - 1);
		Preferences.Instance.Save();
	}
}
