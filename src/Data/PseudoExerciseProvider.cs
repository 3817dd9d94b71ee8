/*
 * Acts as a provider that never supplies an exercise: FetchExercise at once calls finishedCallback
 * with neither an error nor an exercise and returns None, while DownloadRequired reports true and
 * no local save is needed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Data
{
    class PseudoExerciseProvider : ExerciseProvider
    {
        public Option<IRequestHandle> FetchExercise(string id, string langCode, ExerciseReady finishedCallback)
        {
            finishedCallback(null, null);
            return Option<IRequestHandle>.None;
        }

        public bool FetchingFromRemoteSource()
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
            get { return true; }
        }
    }
}
