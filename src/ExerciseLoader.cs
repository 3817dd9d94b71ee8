/*
 * A static helper passes an exercise id, language code and false flag to
 * ServerConnection.DownloadExercise.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using Newtonsoft.Json.Linq;
public class ExerciseLoader {

    public delegate void ExerciseDownloadFinished(System.Exception exception, Dictionary<string, object> exerciseJSON);

    public static void DownloadExercise(string id, string langCode, ExerciseDownloadFinished finishedCallback)
    {
        // An error reaches the caller as (exception, null).
        ServerConnection.Instance.DownloadExercise(id, langCode, delegate (System.Exception exception, Dictionary<string, object> exerciseJSON)
        {
            if (exception != null)
            {
                if (finishedCallback != null)
                {
                    finishedCallback(exception, null);
                }
                return;
            }            

            // On success the server's dictionary is passed to the caller as is.
            finishedCallback(null, exerciseJSON);

        }, false);
    }

}
