namespace Data
{
    /// <summary>
    /// Each call takes the locale: LanguageChanged first, LocallyAvailable checked, FetchData when
    /// missing, PersistentSave once data is available.
    /// </summary>
    internal interface FileSystemResource
    {
        // Called first when the resource prepares to go into action
        void LanguageChanged(string locale);
        
        // reports true if resource data is available i.e. on the local file system
        // saves a request to fetch the data
        bool LocallyAvailable();
        
        // Fetchdata is called when resource must be updated to its latest content, as found on the exercise
        // provider item used to call Fetchdata
        // All requests can be aborted
        void FetchData(ExerciseProvider ep, string langCode);
        
        // Must be called if the remote resource may contain new data. May force localavailable to be reset
        // so that refreshdata may need to be called again to reload the resource
        void Refresh();

        // all requests may be aborted
        void AbortRequest();

        void Delete();
        
        // when your stuff it available and can be stored
        void PersistentSave();
    
    }
}
