/*
 * One test reads the level display before and after ExpHandler adds experience, then restarts to
 * see that the level is kept.
 */
using Xunit;

/// <summary>J24: experience and level shown in the menu's progress display.</summary>
public class ExperienceTests
{
    [Fact]
    public void SolvedExerciseAddsExperienceThatIsSavedAndShown()
    {
        using (TestGame game = new TestGame())
        {
            game.Do("click OfflineButton");
            Assert.Contains("LevelTitle: \"\"", game.Screen());
            Assert.Contains("LevelNumber: \"Lvl: 1\"", game.Screen());

            // Adding 1 takes the player from level 1 with no title to level 2 at 0%, as the next
            // checks show.
            TestGame.Find<ExpHandler>().ExpCalculator(1);
            game.Do("wait 6");
            string screen = game.Screen();
            Assert.Contains("LevelTitle: \"Laboratory Rat\"", screen);
            Assert.Contains("LevelNumber: \"Lvl: 2\"", screen);
            Assert.Contains("LevelPercent: \"0%\"", screen);

            game.Restart();
            game.Do("click OfflineButton");
            Assert.Contains("LevelNumber: \"Lvl: 2\"", game.Screen());
            game.AssertNoScriptErrors();
        }
    }
}
