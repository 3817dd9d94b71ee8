/*
 * Exercise groups are downloaded through ServerConnection. A plain id is fetched with one request.
 * The names "demo" and "me" need two requests: the first response must hold an "id", and that id
 * is fetched by DownloadExerciseGroup, whose result goes to the original callback. An error at
 * either step reaches the callback as (exception, null).
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using Newtonsoft.Json.Linq;
public class GroupLoader {

    /// <summary>
    /// Message of the exception passed on when a special group's response lacks an "id"; callers
    /// can compare Exception.Message against it.
    /// </summary>
    public static string DOWNLOAD_ERROR = "download_error";
    public delegate void GroupDownloadFinished(Exception exception, Dictionary<string, object> exerciseGroupJSON);

    public static void DownloadExerciseGroup(string id, string langCode, GroupDownloadFinished finishedCallback)
    {
        ServerConnection.Instance.DownloadExerciseGroup(id, langCode,  delegate (Exception exception, Dictionary<string, object> groupJSON)
        {
            if(exception != null)
            {
                if(finishedCallback != null)
                {
                    finishedCallback(exception, null);
                }
                return;
            }

            finishedCallback(null, groupJSON);

        }, false);
    }

    public static void DownloadDemoExerciseGroup(string langCode, GroupDownloadFinished finishedCallback)
    {
        DownloadSpecialExerciseGroup("demo", langCode, finishedCallback);
    }

    public static void DownloadMyExerciseGroup(string langCode, GroupDownloadFinished finishedCallback)
    {
        DownloadSpecialExerciseGroup("me", langCode, finishedCallback);
    }

    private static void DownloadSpecialExerciseGroup(string group, string langCode, GroupDownloadFinished finishedCallback)
    {
        ServerConnection.Instance.DownloadExerciseGroup(group, langCode, delegate (Exception exception, Dictionary<string, object> groupJSON)
        {
            if (exception != null)
            {
                if (finishedCallback != null)
                {
                    finishedCallback(exception, null);
                }
                return;
            }
            // The stored id value is turned into a string with ToString and used as the group id
            // for a second download that shares the same callback.
            if (groupJSON.ContainsKey("id"))
            {
                DownloadExerciseGroup(groupJSON["id"].ToString(), langCode, finishedCallback);
            }
            else
            {
                finishedCallback(new System.Exception(DOWNLOAD_ERROR), null);
                return;
            }

        }, false);
    }
}
