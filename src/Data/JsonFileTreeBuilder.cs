/*
 * Turns a parsed JSON group dictionary into a tree of ExerciseFolder nodes, with ExerciseFile
 * entries attached. BuildFileTree makes the parentless root, and BuildFileTreeBranch recurses
 * depth-first through each "children" list, passing each new folder down as the parent. Each
 * folder gets its properties set first, then its subfolders are added, then its own exercises are
 * loaded. Every group dictionary must hold "children" and "exercises" lists.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using SmartLocalization;

namespace Data
{
    class JsonFileTreeBuilder
    {
        public static ExerciseFolder BuildFileTree(Dictionary<string, object> groupJSON, ExerciseProvider ep)
        {
            ExerciseFolder categoryRoot = new ExerciseFolder(null);
            SetProperties(categoryRoot, groupJSON);

            // A missing "children" key throws KeyNotFoundException, and a value that is not a
            // List<Object> becomes null, so the foreach throws.
            foreach (Object data in (groupJSON["children"] as List<Object>))
            {
                categoryRoot.AddChild(BuildFileTreeBranch(categoryRoot, data as Dictionary<string, object>, ep));
            }

            LoadExercises(categoryRoot, groupJSON, ep);
            return categoryRoot;
        }

        private static ExerciseFolder BuildFileTreeBranch(ExerciseFolder parent, Dictionary<string, object> groupJSON, ExerciseProvider ep)
        {
            ExerciseFolder exercisesGroupBranch = new ExerciseFolder(parent);
            SetProperties(exercisesGroupBranch, groupJSON);

            foreach (Object data in (groupJSON["children"] as List<Object>))
            {
                exercisesGroupBranch.AddChild(BuildFileTreeBranch(exercisesGroupBranch, data as Dictionary<string, object>, ep));
            }

            LoadExercises(exercisesGroupBranch, groupJSON, ep);
            return exercisesGroupBranch;
        }

        private static void LoadExercises(ExerciseFolder ef, Dictionary<string, object> exerciseCollectionJSON, ExerciseProvider ep)
        {
            // Read once per folder and passed to each exercise's FetchData.
            string languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
            foreach (Object exercise in (exerciseCollectionJSON["exercises"] as List<Object>))
            {
                Dictionary<string, object> exerciseData = exercise as Dictionary<string, object>;

                // Entries without "id" are skipped silently; entries with one must also have
                // "name", "position" and "version".
                if (exerciseData.ContainsKey("id"))
                {
                    // Position and version are parsed from their string form, so "3" gives 3,
                    // while a negative version makes ToUInt32 throw OverflowException.
                    ExerciseFile exerciseFile = new ExerciseFile(ef,
                        exerciseData["id"].ToString(),
                        exerciseData["name"].ToString(),
                        System.Convert.ToInt32(exerciseData["position"].ToString()),
                        System.Convert.ToUInt32(exerciseData["version"].ToString()));

                    ef.AddExercise(exerciseFile);
                    // The file is added to the folder before its data is fetched.
                    exerciseFile.FetchData(ep, languageCode);
                }
            }
        }

        private static void SetProperties(ExerciseFolder ef, Dictionary<string, object> groupJSON)
        {
            // The folder name is stored under the key LoadedLanguage, while LoadExercises uses the
            // loaded culture's languageCode.
            String languageCode = LanguageManager.Instance.LoadedLanguage;

            // Each key is optional, and a missing one leaves that folder property as it was.
            if (groupJSON.ContainsKey("id")) {
                ef.Id = groupJSON["id"].ToString();
            }

            if (groupJSON.ContainsKey("name"))
            {
                ef.AddName(languageCode, groupJSON["name"].ToString());
            }

            if (groupJSON.ContainsKey("position"))
            {
                ef.Position = Convert.ToInt32(groupJSON["position"].ToString(), CultureInfo.InvariantCulture);
            }
        }
    }
}
