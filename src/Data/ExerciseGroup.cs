using System.Collections.Generic;

namespace Data
{
    /// <summary>
    /// Groups nest: each lists child group ids and exercise ids.
    /// </summary>
    public interface ExerciseGroup
    {
        List<string> ExerciseGroupIds { get; }
        List<string> ExerciseIds { get; }
        string Name { get; }
        string Id { get; }
        
        // defines order for display and lookup
        int Position { get; }
    }
}
