/*
 * Builds exercise folder trees from server responses or from JSON stored on the device, and
 * reports each result through a callback that takes an exception and a root folder. Remote loads
 * go through the ServerConnection singleton. The "demo" and "me" groups are resolved in two steps:
 * the alias is downloaded to read the real group id, then that id is downloaded. Info fetches
 * flatten a group tree into an id-to-name map instead of building folders. Local loads deserialize
 * with Json.NET, call FetchData on the root with a provider, and finish before returning.
 * FolderRequestHandle gives callers one abortable handle that follows whichever request of a chain
 * is current.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

namespace Data {
    class ExerciseFolderProvider {
        
        /// <summary>
        /// Alias ids sent to the server for the shared demo group and the user's own group. DEMO is
        /// also the path prefix for public demo downloads.
        /// </summary>
        private const string DEMO = "demo";
        private const string ME = "me";

        /// <summary>
        /// Fetches an exercise group from the server.
        /// </summary>
        /// <param name="id">Identifier for the exercise group</param>
        /// <param name="finishedCallback">Invoked when the folder structure is downloaded</param>
        /// <returns>Request handle that can be used to abort this operation</returns>
        public static Option<IRequestHandle> FetchRemoteExerciseGroup(string id, ExerciseFolderReady finishedCallback, bool fromPublicDemo = false) {
            // With fromPublicDemo the server path becomes "demo/" plus the id, so id "42" gives
            // "demo/42". The language comes from the currently loaded SmartLocalization culture,
            // not from a parameter.
            return Singleton<ServerConnection>.Instance.DownloadExerciseGroup(
                (fromPublicDemo ? DEMO + "/" : "") + id,
                SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode,
                delegate (Exception exception, Dictionary<string, object> groupJSON) {
                    // On a download error the callback gets the exception and a null folder, and
                    // no tree is built.
                    if(exception != null) {
                        if(finishedCallback != null) {
                            finishedCallback(exception, null);
                        }
                        return;
                    }

                    // The downloaded JSON becomes the folder tree through a
                    // PseudoExerciseProvider, whereas the local paths call FetchData with a
                    // file-backed provider.
                    ExerciseProvider provider = new PseudoExerciseProvider();
                    ExerciseFolder root = JsonFileTreeBuilder.BuildFileTree(groupJSON, provider);
                    
                    if(finishedCallback != null) {
                        finishedCallback(null, root);
                    }
                },
                fromPublicDemo);
        }

        /// <summary>
        /// Resolves the "demo" alias to a group id and then downloads that group. langCode applies
        /// only to the alias lookup, because the second stage uses the current culture.
        /// </summary>
        public static Option<IRequestHandle> FetchRemoteDemoExerciseGroup(string langCode, ExerciseFolderReady finishedCallback) {
            return FetchSpecialRemoteExerciseGroup(DEMO, langCode, finishedCallback);
        }

        /// <summary>
        /// Same as the demo fetch but with fromPublicDemo set, which the second stage turns into
        /// the "demo/" path prefix.
        /// </summary>
        public static Option<IRequestHandle> FetchRemotePublicDemoExerciseGroup(string langCode, ExerciseFolderReady finishedCallback) {
            return FetchSpecialRemoteExerciseGroup(DEMO, langCode, finishedCallback, true);
        }

        /// <summary>
        /// Resolves the "me" alias to the user's group id and downloads that group in the same two
        /// steps.
        /// </summary>
        public static Option<IRequestHandle> FetchMyExerciseGroup(string langCode, ExerciseFolderReady finishedCallback) {
            return FetchSpecialRemoteExerciseGroup(ME, langCode, finishedCallback);
        }

        /// <summary>
        /// Fetches the root exercise folder from the persistent data path.
        /// </summary>
        /// <param name="finishedCallback">Invoked when the whole folder structure has been loaded and deserialized</param>
        /// <returns>Always none, the folder structure is loaded synchronously</returns>
        public static Option<IRequestHandle> FetchLocalRootExerciseGroup(string fileName, string langCode, ExerciseFolderReady finishedCallback) {

            // Get persistent data path
            string persistentDataPath = Application.persistentDataPath;
            // fileName is relative to Application.persistentDataPath, the same location that
            // LocalExerciseGroupAvailable checks.
            string path = Path.Combine(persistentDataPath, fileName);

            // Load file
            if(!File.Exists(path)) {
                if (finishedCallback != null) {
                    finishedCallback(new Exception("Folder file does not exist"), null);
                }
                return Option<IRequestHandle>.None;
            }
            
            // root starts null, so a file whose JSON deserializes to null falls through to the
            // "Error building file tree" branch below.
            ExerciseFolder root = null;
            // JsonException and IOException get their own messages, and the general catch takes
            // anything else. Each message is the prefix followed directly by the inner exception's
            // message.
            try {
                // Deserialize file
                root = JsonConvert.DeserializeObject<ExerciseFolder>(File.ReadAllText(path));
            } catch (JsonException e) {
                if(finishedCallback != null) {
                    finishedCallback(new Exception("Folder file could not be deserialized" + e.Message), null);
                }
                return Option<IRequestHandle>.None;
            } catch (IOException e) {
                if(finishedCallback != null) {
                    finishedCallback(new Exception("Folder file could not be read" + e.Message), null);
                }
                return Option<IRequestHandle>.None;
            } catch (Exception e) {
                if(finishedCallback != null) {
                    finishedCallback(new Exception("Unkown error occured during folder file loading" + e.Message), null);
                }
                return Option<IRequestHandle>.None;
            }

            if(root != null) {
                // FetchData fills the tree in the requested language through a provider rooted at
                // the persistent data path, before the tree is handed to the caller.
                root.FetchData(new LocalExerciseProvider(persistentDataPath), langCode);
            } else {
                if(finishedCallback != null) {
                    finishedCallback(new Exception("Error building file tree"), null);
                }
                return Option<IRequestHandle>.None;
            }
            
            if(finishedCallback != null) {
                finishedCallback(null, root);
            }
            // Every path returns None because all the work, including the callback, finishes
            // synchronously before the method returns.
            return Option<IRequestHandle>.None;
        }
        


        /// <summary>
        /// Reads the demo folder tree bundled as the TextAsset "DemoExercises/root" in Resources
        /// instead of a file on disk. The error handling and return value match the local root
        /// fetch.
        /// </summary>
        public static Option<IRequestHandle> FetchLocalDemoExerciseGroup(string langCode, ExerciseFolderReady finishedCallback) {

            // Get persistent data path
            string persistentDataPath = Application.persistentDataPath;

            ExerciseFolder root = null;
            // If the resource is missing, the as-cast yields null and reading its text throws,
            // which lands in the general catch with the "Unkown error" message.
            try {
                // Deserialize file
                root = JsonConvert.DeserializeObject<ExerciseFolder>((Resources.Load("DemoExercises/root") as TextAsset).text);
            } catch (JsonException e) {
                if (finishedCallback != null) {
                    finishedCallback(new Exception("Folder file could not be deserialized" + e.Message), null);
                }
                return Option<IRequestHandle>.None;
            } catch (IOException e) {
                if (finishedCallback != null) {
                    finishedCallback(new Exception("Folder file could not be read" + e.Message), null);
                }
                return Option<IRequestHandle>.None;
            } catch (Exception e) {
                if (finishedCallback != null) {
                    finishedCallback(new Exception("Unkown error occured during folder file loading" + e.Message), null);
                }
                return Option<IRequestHandle>.None;
            }

            if (root != null) {
                // The demo tree gets its data through a DemoExerciseProvider, which is still given
                // the persistent data path.
                root.FetchData(new DemoExerciseProvider(persistentDataPath), langCode);
            } else {
                if (finishedCallback != null) {
                    finishedCallback(new Exception("Error building file tree"), null);
                }
                return Option<IRequestHandle>.None;
            }

            if (finishedCallback != null) {
                finishedCallback(null, root);
            }
            return Option<IRequestHandle>.None;

        }

        /// <summary>
        /// Fetches info of demo and me exercise group from the server.
        /// </summary>
        /// <param name="locale">Locale that the exercises should be loaded in.</param>
        public static Option<IRequestHandle> FetchExerciseGroupDemoAndMeLocaleInfo(string locale, ExerciseLocaleInfoReady finishedCallback) {
            // The outer handle spans both downloads. It first wraps the demo info request and is
            // then pointed at the me request, so one Abort from the caller cancels whichever
            // request is running.
            FolderRequestHandle reqHandle = new FolderRequestHandle();
            reqHandle.Handle = FetchSpecialRemoteExerciseGroupInfo(
                DEMO,
                locale,
                delegate (Exception exceptionDemo, string localeDemo, Dictionary<string, string> localeInfoDemo) {

                    // A demo failure ends the chain, and the me group is never requested.
                    if(exceptionDemo != null) {
                        if(finishedCallback != null) {
                            finishedCallback(exceptionDemo, null, null);
                        }
                        return;
                    }

                    // Checking Aborted before the second download means an abort made during the
                    // first one is not lost. The caller then receives a "DOWNLOAD_ABORTED"
                    // exception instead.
                    if(!reqHandle.Aborted) {
                        reqHandle.Handle = FetchSpecialRemoteExerciseGroupInfo(
                            ME, locale,
                            delegate (Exception exceptionMe, string localeMe, Dictionary<string, string> localeInfoMe) {
                                
                                if(exceptionMe != null) {
                                    if(finishedCallback != null) {
                                        finishedCallback(exceptionMe, null, null);
                                    }
                                    return;
                                }
                                
                                // Demo entries come first in the concatenation, so on a duplicate
                                // id First keeps the demo name. Demo {"a":"X"} and me
                                // {"a":"Y","b":"Z"} give {"a":"X","b":"Z"}. A null me map leaves
                                // the demo map as the result.
                                Dictionary<string, string> combinedInfo = localeInfoMe != null
                                    ? localeInfoDemo.Concat(localeInfoMe).GroupBy(d => d.Key).ToDictionary(d => d.Key, d => d.First().Value)
                                    : localeInfoDemo;

                                if(finishedCallback != null) {
                                    finishedCallback(null, locale, combinedInfo);
                                }
                            },
                            false);
                    } else {
                        if(finishedCallback != null) {
                            finishedCallback(new Exception("DOWNLOAD_ABORTED"), null, null);
                        }
                    }
                },
                false);

            return Option<IRequestHandle>.Some(reqHandle);
        }

        /// <summary>
        /// Fetches the id-to-name map of the public demo group only. The alias is looked up first,
        /// and the resolved id is then downloaded under the "demo/" prefix.
        /// </summary>
        public static Option<IRequestHandle> FetchRemoteDemoExerciseGroupLocaleInfo(string locale, ExerciseLocaleInfoReady finishedCallback) {
            
            return FetchSpecialRemoteExerciseGroupInfo(
                DEMO,
                locale,
                delegate (Exception exceptionDemo, string localeDemo, Dictionary<string, string> localeInfoDemo) {
                    
                    // A failed download reaches the caller with its error.
                    if(exceptionDemo == null) {
                        // On success the locale and map are passed on unchanged.
                        if(finishedCallback != null) {
                            finishedCallback(exceptionDemo, localeDemo, localeInfoDemo);
                        }
                    } else if(finishedCallback != null) {
                        finishedCallback(exceptionDemo, null, null);
                    }
                },
                true);
        }

        /// <summary>
        /// Fetches info on an exercise group from the server.
        /// </summary>
        /// <param name="id">Identifier for the exercise group</param>
        /// <param name="locale">Locale that the exercises should be loaded in.</param>
        /// <param name="finishedCallback">Invoked when the info is received</param>
        /// <returns>Request handle that can be used to abort this operation</returns>
        public static Option<IRequestHandle> FetchExerciseGroupInfo(string id, string locale, ExerciseLocaleInfoReady finishedCallback, bool fromPublicDemo = false) {
            // The "demo/" prefix is added here and not in the alias lookup, so only the second
            // stage of a public demo fetch uses it.
            return Singleton<ServerConnection>.Instance.DownloadExerciseGroup(
                (fromPublicDemo ? DEMO + "/" : "") + id,
                locale,
                delegate (Exception exception, Dictionary<string, object> groupJSON) {
                    // A failed or empty download yields an empty locale string and an empty map
                    // rather than nulls. The exception is passed as received, so it can be null
                    // when only the JSON was missing.
                    if(exception != null || groupJSON == null) {
                        if (finishedCallback != null) {
                            finishedCallback(exception, "", new Dictionary<string, string>());
                        }
                        return;
                    }

                    Dictionary<string, string> groupInfo = new Dictionary<string, string>();
                    AddGroupInfo(groupInfo, groupJSON);

                    if (finishedCallback != null) {
                        // exception is null at this point, so the callback signals success.
                        finishedCallback(exception, locale, groupInfo);
                    }
                },
                fromPublicDemo);
        }

        /// <summary>
        /// Walks the group JSON depth-first and records each node that has both a non-empty id and
        /// a non-empty name. For example,
        /// {"id":"1","name":"A","children":[{"id":"2","name":"B","children":[]}]} gives
        /// {"1":"A","2":"B"}.
        /// </summary>
        private static void AddGroupInfo(Dictionary<string, string> groupInfo, Dictionary<string, object> groupJSON) {

            string id = groupJSON.ContainsKey("id") ? groupJSON["id"].ToString() : "";
            string name = groupJSON.ContainsKey("name") ? groupJSON["name"].ToString() : "";

            // A node missing either field is not recorded, but its children are still visited.
            if(!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(name)) {
                // Dictionary.Add throws ArgumentException if the same id appears twice in the
                // tree.
                groupInfo.Add(id, name);
            }
            
            // Add children
            foreach(object child in groupJSON["children"] as List<object>) {
                // Every node must carry a "children" list, empty for leaves, and each child must
                // be a Dictionary<string, object>. Otherwise the lookup or the recursive call
                // throws.
                AddGroupInfo(groupInfo, child as Dictionary<string, object>);
            }
        }

        /// <summary>
        /// Resolves a special alias such as "demo" or "me" to a group id. It then hands that id to
        /// FetchExerciseGroupInfo with the same locale, callback and fromPublicDemo flag, so the
        /// second stage makes the final callback.
        /// </summary>
        private static Option<IRequestHandle> FetchSpecialRemoteExerciseGroupInfo(string id, string locale, ExerciseLocaleInfoReady finishedCallback, bool fromPublicDemo = false) {
            
            FolderRequestHandle reqHandle = new FolderRequestHandle();
            reqHandle.Handle = Singleton<ServerConnection>.Instance.DownloadExerciseGroup(
                id,
                locale,
                delegate (Exception exception, Dictionary<string, object> groupJSON) {
                    
                    if (exception != null || groupJSON == null) {
                        if (finishedCallback != null) {
                            finishedCallback(exception, null, null);
                        }
                        return;
                    }

                    // Only the "id" field of the alias response is used. A response without it is
                    // reported as "ERROR_FETCH_SPECIAL_REMOTE_GROUP_INFO" with the locale but no
                    // map.
                    if(groupJSON.ContainsKey("id")) {
                        if(!reqHandle.Aborted) {
                            // Assigning the second request to the same handle lets the caller's
                            // Abort reach it.
                            reqHandle.Handle = FetchExerciseGroupInfo(groupJSON["id"].ToString(), locale, finishedCallback, fromPublicDemo);
                        } else {
                            if(finishedCallback != null) {
                                finishedCallback(new Exception("DOWNLOAD_ABORTED"), null, null);
                            }
                        }
                    } else {
                        if(finishedCallback != null) {
                            finishedCallback(new Exception("ERROR_FETCH_SPECIAL_REMOTE_GROUP_INFO"), locale, null);
                        }
                    }
                },
                fromPublicDemo);

            return Option<IRequestHandle>.Some(reqHandle);
        }

        /// <summary>
        /// Folder counterpart of the info lookup. The alias download supplies the id and
        /// FetchRemoteExerciseGroup builds the tree, so the outcome of the second stage reaches
        /// finishedCallback directly.
        /// </summary>
        private static Option<IRequestHandle> FetchSpecialRemoteExerciseGroup(string id, string langCode, ExerciseFolderReady finishedCallback, bool fromPublicDemo = false) {
            
            FolderRequestHandle reqHandle = new FolderRequestHandle();
            reqHandle.Handle = Singleton<ServerConnection>.Instance.DownloadExerciseGroup(
                id,
                langCode,
                delegate (Exception exception, Dictionary<string, object> groupJSON) {

                    if (exception != null || groupJSON == null) {
                        if (finishedCallback != null) {
                            finishedCallback(exception, null);
                        }
                        return;
                    }

                    // A response without "id" is reported as "ERROR_FETCH_SPECIAL_REMOTE_GROUP"
                    // with a null folder.
                    if (groupJSON.ContainsKey("id")) {
                        if (!reqHandle.Aborted) {
                            reqHandle.Handle = FetchRemoteExerciseGroup(groupJSON["id"].ToString(), finishedCallback, fromPublicDemo);
                        } else {
                            if (finishedCallback != null) {
                                finishedCallback(new Exception("DOWNLOAD_ABORTED"), null);
                            }
                        }
                    } else {
                        if (finishedCallback != null) {
                            finishedCallback(new Exception("ERROR_FETCH_SPECIAL_REMOTE_GROUP"), null);
                        }
                    }
                },
                fromPublicDemo);

            return Option<IRequestHandle>.Some(reqHandle);
        }

        /// <summary>
        /// Reports only whether the file exists under the persistent data path. Its contents are
        /// not checked, so FetchLocalRootExerciseGroup can still fail on it.
        /// </summary>
        public static bool LocalExerciseGroupAvailable(string fileName) {

            // Get persistent data path
            string persistentDataPath = Application.persistentDataPath;
            string path = Path.Combine(persistentDataPath, fileName);
            
            return File.Exists(path);
        }

        /// <summary>
        /// This overload takes a folder callback. After resolving the alias it downloads the full
        /// folder tree by id, always without the public demo prefix, and reports a missing id as
        /// "ERROR_FETCH_SPECIAL_REMOTE_GROUP_INFO".
        /// </summary>
        private static Option<IRequestHandle> FetchSpecialRemoteExerciseGroupInfo(string id, string langCode, ExerciseFolderReady finishedCallback) {

            FolderRequestHandle reqHandle = new FolderRequestHandle();
            reqHandle.Handle = Singleton<ServerConnection>.Instance.DownloadExerciseGroup(
                id,
                langCode,
                delegate (Exception exception, Dictionary<string, object> groupJSON) {

                    if (exception != null || groupJSON == null) {
                        if (finishedCallback != null) {
                            finishedCallback(exception, null);
                        }
                        return;
                    }

                    if (groupJSON.ContainsKey("id")) {
                        if (!reqHandle.Aborted) {
                            reqHandle.Handle = FetchRemoteExerciseGroup(groupJSON["id"].ToString(), finishedCallback);
                        } else {
                            if (finishedCallback != null) {
                                finishedCallback(new Exception("DOWNLOAD_ABORTED"), null);
                            }
                        }
                    } else {
                        if (finishedCallback != null) {
                            finishedCallback(new Exception("ERROR_FETCH_SPECIAL_REMOTE_GROUP_INFO"), null);
                        }
                    }
                },
                false);

            return Option<IRequestHandle>.Some(reqHandle);
        }

        /// <summary>
        /// Lets a chain of requests be aborted through one object. The inner handle is swapped as
        /// each stage starts, and every change to it or to Aborted happens under requestSync.
        /// </summary>
        private class FolderRequestHandle : IRequestHandle {

            /// <summary>
            /// Set when Abort is called and never cleared. Callbacks read it before starting the
            /// next stage.
            /// </summary>
            public bool Aborted { get; private set; }

            private Option<IRequestHandle> handle;
            private object requestSync = new object();
            public FolderRequestHandle() {
                Aborted = false;
                handle = Option<IRequestHandle>.None;
            }

            public Option<IRequestHandle> Handle {
                // Replacing the inner handle first aborts the previous one, so only one request is
                // tracked at a time.
                set {
                    lock(requestSync) {
                        handle.ExecSome(delegate (IRequestHandle h) {
                            h.Abort();
                        });
                        handle = value;

                        // A handle assigned after Abort is aborted at once, so a stage started
                        // during or after cancellation does not keep running.
                        if(Aborted) {
                            handle.ExecSome(delegate (IRequestHandle h) {
                                h.Abort();
                            });
                        }
                    }
                }
            }

            /// <summary>
            /// Marks the handle aborted and cancels the current inner request. Any request assigned
            /// later through Handle is cancelled by the setter.
            /// </summary>
            public void Abort() {
                lock (requestSync) {
                    Aborted = true;
                    handle.ExecSome(delegate (IRequestHandle h) {
                        h.Abort();
                    });
                }
            }
        }
    }
}
