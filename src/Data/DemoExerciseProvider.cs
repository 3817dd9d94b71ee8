/*
 * Supplies exercises stored as Unity text resources under the DemoExercises folder, deserializing
 * each one with Newtonsoft.Json straight into ExerciseImpl. FetchExercise works synchronously:
 * before returning, it calls finishedCallback with either an error or the exercise, and it always
 * returns None because no request is left pending. The properties report no remote fetch and no
 * download, but they do require a local save into the directory given to the constructor.
 */
using System;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Data
{
    class DemoExerciseProvider : ExerciseProvider
    {
        static string localDemoFolder = "DemoExercises";
        string directory;
        public DemoExerciseProvider(string directory)
        {
            this.directory = directory;
        }

        public bool FetchingFromRemoteSource()
        {
            return false;
        }

        public Option<IRequestHandle> FetchExercise(string id, string langCode, ExerciseReady finishedCallback)
        {
            Exercise exercise = null;
            try
            {
				// Resources.Load expects a path inside a Resources folder, without the file's
				// extension; a missing file gives null, and the error lands in the generic catch.
				UnityEngine.TextAsset file = UnityEngine.Resources.Load<UnityEngine.TextAsset>(localDemoFolder+"/"+id);
				String fileText = file.text;
				exercise = JsonConvert.DeserializeObject<ExerciseImpl>(fileText);
            }
            catch (JsonException e)
            {
                // Each failure is wrapped in a new Exception whose message is a fixed prefix
                // followed by the caught exception's message.
                finishedCallback(new Exception("Exercise file could not be deserialized" + e.Message), null);
                return Option<IRequestHandle>.None;
            }
            catch (IOException e)
            {
                finishedCallback(new Exception("Exercise file could not be read" + e.Message), null);
                return Option<IRequestHandle>.None;
            }
            catch (Exception e)
            {
                finishedCallback(new Exception("Unkown error occured during folder file loading" + e.Message), null);
                return Option<IRequestHandle>.None;
            }
            // JSON that deserializes to null, such as the literal text null, is reported as a
            // build error and not as a success.
            if (exercise == null)
            {

                finishedCallback(new Exception("Error building exercise"), null);
                return Option<IRequestHandle>.None;
            }
            finishedCallback(null, exercise);
            return Option<IRequestHandle>.None;
        }

        public string LocalSaveDirectory
        {
            get { return directory; }
        }

        public bool LocalSaveRequired
        {
            get { return true; }
        }

        public bool DownloadRequired
        {
            get { return false; }
        }
    }
}
