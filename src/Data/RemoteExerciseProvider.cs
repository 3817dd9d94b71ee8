using UnityEngine;

namespace Data
{
	/// <summary>
	/// Fetches exercises from the server with the last DownloadExercise argument set to false, and
	/// asks for each to be saved under the given directory.
	/// </summary>
	internal class RemoteExerciseProvider : ExerciseProvider
	{
		string directory;

		public RemoteExerciseProvider(string directory)
		{
			this.directory = directory;
		}

		public Option<IRequestHandle> FetchExercise (string id, string langCode, ExerciseReady finishedCallback) {
			return Singleton<ServerConnection>.Instance.DownloadExercise (id, langCode, (ex, exerciseJSON) =>
			{
				// A failed download reports only the error; the JSON is never parsed.
				if (ex != null)
				{
					if (finishedCallback != null)
						finishedCallback (ex, null);
					return;
				}

				// create Exercise object from JSON object.
				Exercise e = ExerciseParser.JsonToExercise (exerciseJSON, langCode);
				// callback to exercise service.
				finishedCallback (null, e);
			}, false);
		}

		// whether this is the end of the exercise provider chain or not.
		public bool FetchingFromRemoteSource () {
			return true;
		}

		// provide local directory for chaining learning of exercises.
		public string LocalSaveDirectory { get { return directory; } }

		// whether the downloaded exercises have to be saved locally after download.
		public bool LocalSaveRequired { get { return true; } }

		/// <summary>
		/// Stays false here too, so callers must not use it to tell local from remote providers.
		/// </summary>
		public bool DownloadRequired { get { return false; } }
	}
}
