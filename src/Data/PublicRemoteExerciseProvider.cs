using UnityEngine;

namespace Data
{
	/// <summary>
	/// Fetches exercises with the last DownloadExercise argument set to true; otherwise the same as
	/// RemoteExerciseProvider.
	/// </summary>
	internal class PublicRemoteExerciseProvider : ExerciseProvider
	{
		string directory;

		public PublicRemoteExerciseProvider(string directory)
		{
			this.directory = directory;
		}

		public Option<IRequestHandle> FetchExercise (string id, string langCode, ExerciseReady finishedCallback) {
			return Singleton<ServerConnection>.Instance.DownloadExercise (id, langCode, (ex, exerciseJSON) =>
			{
				// On failure the callback gets the error and no exercise; the null check here is
				// not repeated on the success path, so a null callback throws there.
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
			}, true);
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
		/// False although this provider downloads; FetchingFromRemoteSource and LocalSaveRequired
		/// are what mark it as remote.
		/// </summary>
		public bool DownloadRequired { get { return false; } }
	}
}
