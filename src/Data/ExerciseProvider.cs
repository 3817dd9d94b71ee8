using System;
using System.Collections.Generic;

namespace Data
{
    /// <summary>
    /// Failures arrive as the first argument, beside the locale or folder result.
    /// </summary>
    internal delegate void ExerciseLocaleInfoReady(System.Exception exception, string locale, Dictionary<string, string> localeInfo);
    internal delegate void ExerciseFolderReady(System.Exception exception, ExerciseFolder exerciseFolder);
    
    internal interface ExerciseProvider
    {
        // When the exercise is ready it must call back!
        Option<IRequestHandle> FetchExercise(string id, string langCode, ExerciseReady finishedCallback);
        
        // Does not concern the interface directly but should reference a flag telling about the provider
        // concept
        bool FetchingFromRemoteSource();
        
        /// <summary>
        /// LocalSaveDirectory only matters together with LocalSaveRequired.
        /// </summary>
        bool LocalSaveRequired { get; }
        string LocalSaveDirectory { get; }
        
        // Flag saying if the downloadhandler must be set, it is not required to
        // download everything to a memory buffer f.i. on asset bundles
        bool DownloadRequired { get; }
    }
}
