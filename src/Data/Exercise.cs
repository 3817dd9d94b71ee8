/*
 * Defines the exercise model: the Exercise interface with localized texts, content, progress and
 * sync data, plus enums for its fields, progress state and type. ExerciseReady hands a fetch
 * result back as an exception and an exercise. ModifiedFields records which ExerciseField values
 * have changed, and clearModifiedFields resets that record.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Data
{
    public delegate void ExerciseReady(System.Exception exception, Exercise exercise);
    
    /// <summary>
    /// All has no matching property; each other member names one Exercise property, in declaration
    /// order.
    /// </summary>
    public enum ExerciseField {
        All,
        
        Id,
        Name,
        Description,
        Information,
        Funfacts,
        Difficulty,
        Data,
        Styles,
        EStyle,
        Version,
        Position,
        State,
        Type,
        HighlightInvalid,
        Server,
        Solvable,
        TimeInExercise
    }
    
    /// <summary>
    /// Values start at 1, so a default ExerciseState (0) matches no named member.
    /// </summary>
    public enum ExerciseState {
        ES_NEW = 1,
        ES_OPENED = 2,
        ES_SOLVED_VALID = 3,
        ES_SOLVED_INVALID = 4
    }
    
    /// <summary>
    /// Also starts at 1, so a default ExerciseType (0) is unnamed.
    /// </summary>
    public enum ExerciseType {
        ET_ATOMBAU = 1
    }
    
    public interface Exercise
    {
        string Id { get; set; }
        /// <summary>
        /// Name, Description, Information and Funfacts have no setters; their text is supplied per
        /// locale through the add methods.
        /// </summary>
        string Name { get; }
        string Description { get; }
        string Information { get; }
        List<string> Funfacts { get; }
        uint Difficulty { get; set; }
        Atombau Data { get; set; }
        StyleList Styles { get; set; }
        ExerciseStyle EStyle { get; set; }
        uint Version { get; set; }
        int Position { get; set; }
        ExerciseState State { get; set; }
        ExerciseType Type { get; set; }
        bool HighlightInvalid { get; set; }
        string Server { get; set; }
        bool Solvable { get; set; }
        
        float TimeInExercise { get; set; }
        
        // localization
        void addName(string locale, string name);
        void addDescription(string locale, string description);
        void addInformation(string locale, string information);
        void addFunfact(string locale, List<string> funfacts);
        [JsonIgnore]
        List<string> AvailableLanguageCodes { get; }
        void SwitchLanguage(string locale);
        
        // help synchronize on reading and writing with the server
        [JsonIgnore]
        HashSet<ExerciseField> ModifiedFields { get; }
        void clearModifiedFields();
    }
}
