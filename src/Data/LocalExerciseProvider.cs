/*
 * Loads exercises from "<id>.json" files in a directory on disk, deserializing each one with
 * Newtonsoft.Json into ExerciseImpl. FetchExercise reports through finishedCallback before it
 * returns and always returns None, passing the callback either an exception or an exercise. The
 * properties say nothing is fetched remotely, downloaded or saved locally, so LocalSaveDirectory
 * is empty.
 */
using System;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;


namespace Data
{
    class LocalExerciseProvider : ExerciseProvider
    {
        string directory;
        public LocalExerciseProvider(string directory)
        {
            this.directory = directory;
        }
        public Option<IRequestHandle> FetchExercise(string id, string langCode, ExerciseReady finishedCallback)
        {
            // The id is used as a file name, so id "a1" in directory "ex" reads "ex/a1.json", with
            // the platform's path separator.
            string path = Path.Combine(directory, id + ".json");
            // A missing file is reported before any read; a file that disappears after this check
            // surfaces through the IOException branch.
            if (!File.Exists(path))
            {
                finishedCallback(new Exception("Exercise file does not exist"), null);
                return Option<IRequestHandle>.None;
            }
            else
            {
                Exercise exercise = null;
                try
                {
                    exercise = JsonConvert.DeserializeObject<ExerciseImpl>(File.ReadAllText(path));
                }
                catch (JsonException e)
                {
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
                // JSON that yields null, such as the literal text null, is reported as a build
                // error.
                if (exercise == null)
                {

                    finishedCallback(new Exception("Error building exercise"), null);
                    return Option<IRequestHandle>.None;
                }
                finishedCallback(null, exercise);
                return Option<IRequestHandle>.None;
            }
        }

        public bool FetchingFromRemoteSource ()
        {
            return false;
        }

        public string LocalSaveDirectory
        {
            get { return ""; }
        }

        public bool LocalSaveRequired
        {
            get { return false; }
        }
        public bool DownloadRequired
        {
            get { return false; }
        }
    }
}
