/*
 * Drives the bundled reaction exercise through TestGame: placing its chlorine atom, stepping the
 * timeline forward and back, resetting, moving bond electrons and reopening. Progress is read
 * through StateIndex, the stateIndex of reaction1's data. Each test starts from OpenReaction,
 * which opens folder 2, exercise 1 offline. Unless told otherwise, it also drags the atom card
 * onto the slot at 755 400, without which Next does not advance. The waits between commands give
 * animations time to finish before the next command or assertion.
 */
using Data;
using UnityEngine;
using Xunit;

/// <summary>Reaction mechanisms: the step timeline, the bond change and the progress kept (J13-J15).</summary>
public class ReactionTests
{
    /// <summary>Opens the bundled reaction offline and places its chlorine atom.</summary>
    static TestGame OpenReaction(bool placeChlorine = true)
    {
        TestGame game = new TestGame();
        game.OpenOffline(2, 1);
        // The one-second waits let the atom panel open and the dragged card settle before the
        // caller continues.
        if (placeChlorine) game.Do("click AtomPanelButton", "wait 1", "dragcard AtomCard(Clone) 755 400", "wait 1");
        return game;
    }

    static int StateIndex { get { return DH.I.ExerciseById("reaction1").Data.stateIndex; } }

    [Fact]
    public void TheTimelinePlaysStepsForwardAndExactlyBack()
    {
        using (TestGame game = OpenReaction())
        {
            // Six sequence items are expected on this exercise's timeline.
            Assert.Equal(6, Object.FindObjectsOfType<SequenceItem>().Length);
            Assert.NotNull(game.Line("TranslationSymbol"));
            string[] symbols = { "RotationSymbol", "AdjustSymbol", "BondChangeSymbol" };
            string[] poses = new string[4];
            // Before each of the first three steps, the text of Atom_4 and Sink_5 is saved in
            // poses[state]. Each step must then show its own symbol, so poses[0] to poses[2] hold
            // the scene before steps one to three.
            for (int state = 0; state < 3; state++)
            {
                poses[state] = game.Line("Atom_4") + game.Line("Sink_5");
                game.Do("click NextStepButton", "wait 2");
                Assert.NotNull(game.Line(symbols[state]));
            }
            Assert.Equal(3, StateIndex);
            Assert.Equal("Atom_4: atom H at 574 400", game.Line("Atom_4"));

            // Walking back from 2 to 0, each Previous click must restore exactly the saved line
            // text, so any drift in position shows as a string mismatch.
            for (int state = 2; state >= 0; state--)
            {
                game.Do("click PreviousStepButton", "wait 2");
                Assert.Equal(poses[state], game.Line("Atom_4") + game.Line("Sink_5"));
            }
            Assert.Equal(0, StateIndex);

            // The click with the extra argument 1.2 is expected to run from index 0 straight to 3
            // within eight seconds, and the same form on Previous to go back to 0.
            game.Do("click NextStepButton 1.2", "wait 8");
            Assert.Equal(3, StateIndex);
            game.Do("click PreviousStepButton 1.2", "wait 8");
            Assert.Equal(0, StateIndex);
            Assert.Equal(GameLogic.InteractionMode.AtomPlacement, TestGame.Find<GameLogic>().IMode);
            // Clicking SequenceItem(Clone)#3 is expected to set stateIndex to 2.
            game.Do("click SequenceItem(Clone)#3", "wait 4");
            Assert.Equal(2, StateIndex);
            game.AssertNoScriptErrors();
        }
    }

    [Fact]
    public void AStepThatIsNotUnlockedCannotBePassed()
    {
        using (TestGame game = OpenReaction(false))
        {
            // Without the chlorine atom, Next must leave the index at 0.
            game.Do("click NextStepButton", "wait 2");
            Assert.Equal(0, StateIndex);
            // Once the atom is placed, the long Next reaches 3. A further short Next must stay at
            // 3, because the bond change at that step is not yet solved.
            game.Do("click AtomPanelButton", "wait 1", "dragcard AtomCard(Clone) 755 400", "wait 1", "click NextStepButton 1.2", "wait 8", "click NextStepButton", "wait 2");
            Assert.Equal(3, StateIndex);
        }
    }

    [Fact]
    public void AfterAResetTheAtomIsPlacedAgainAndTheStepsPlay()
    {
        using (TestGame game = OpenReaction())
        {
            // Reset is pressed 1.5 seconds into a step, and the four-second wait lets it finish.
            // The slot at 755 400 must then be empty again, ready for the atom to be placed anew.
            game.Do("click NextStepButton", "wait 1.5", "click SettingsButton", "click ResetButton", "wait 4");
            Assert.Equal("Sink_5: slot Cl (empty) at 755 400", game.Line("Sink_5"));
            game.Do("click AtomPanelButton", "wait 1", "dragcard AtomCard(Clone) 755 400", "wait 1");
            Assert.Equal("Sink_5: slot Cl (full) at 755 400", game.Line("Sink_5"));
            game.Do("click NextStepButton 1.2", "wait 8");
            Assert.Equal(3, StateIndex);

            // A reset while a step still moves waits for it, then rewinds.
            game.Do("click PreviousStepButton", "wait 0.2", "click SettingsButton", "click ResetButton", "wait 4");
            Assert.Equal(0, StateIndex);
            Assert.Equal("Sink_5: slot Cl (empty) at 755 400", game.Line("Sink_5"));
        }
    }

    [Fact]
    public void MovingTheBondsElectronsSolvesTheBondChange()
    {
        using (TestGame game = OpenReaction())
        {
            // At index 3 the mode switches to bond placement, and Bond_12 at 630 400 is the bond
            // to work on. water saves Atom_1's position so its later return can be checked.
            game.Do("click NextStepButton 1.2", "wait 8");
            Assert.Equal(GameLogic.InteractionMode.BondPlacement, TestGame.Find<GameLogic>().IMode);
            Assert.Equal("Bond_12: bond of order 1, tappable at 630 400", game.Line("Bond_12"));
            Vector2 water = game.PositionOf("Atom_1");

            // Closing the bond with its electrons unchanged leaves the step open.
            game.Do("tap 630 400", "wait 3");
            Assert.Equal("A1E2: electron slot (full) at 578 400", game.Line("A1E2"));
            // Opening the bond moves Atom_1 left of where it stood. Tapping again closes the bond
            // with its electrons as they were, so the index stays 3 and the atom returns to the
            // saved position.
            Assert.True(game.PositionOf("Atom_1").x < water.x);
            game.Do("tap 630 400", "wait 4");
            Assert.Equal(3, StateIndex);
            Assert.Equal(water, game.PositionOf("Atom_1"));

            // An electron let go beside the slots stays there, in no slot, and can be taken back.
            game.Do("wait 1", "tap 630 400", "wait 3", "drag 578 400 578 300", "wait 1");
            // Letting go at 578 300 empties A1E2 and does not fill the neighbouring slot A1E3
            // either.
            Assert.Equal("A1E2: electron slot (empty) at 578 400", game.Line("A1E2"));
            Assert.Equal("A1E3: electron slot (empty) at 578 365", game.Line("A1E3"));
            game.Do("drag 578 300 578 400", "wait 1");
            Assert.Equal("A1E2: electron slot (full) at 578 400", game.Line("A1E2"));

            // Moving the electron from 578 400 to 682 435 and closing the bond passes the step.
            // The index becomes 4, the bond order drops to 0, Struct_3 appears and the
            // transformation at index 3 is marked solved.
            game.Do("drag 578 400 682 435", "wait 1", "tap 630 400", "wait 4");
            Assert.Equal(4, StateIndex);
            Assert.Equal("Bond_12: bond of order 0 at 630 400", game.Line("Bond_12"));
            Assert.NotNull(GameObject.Find("Struct_3"));
            Assert.True(DH.I.ExerciseById("reaction1").Data.stepTransformations[3].Step.Solved);
            game.AssertNoScriptErrors();
        }
    }

    [Fact]
    public void ReopeningReturnsToTheStepReachedAndTheLastStepSolvesTheExercise()
    {
        using (TestGame game = OpenReaction())
        {
            // The same solving moves as above bring the exercise to index 4 before it is left
            // through Back and reopened.
            game.Do("click NextStepButton 1.2", "wait 8", "tap 630 400", "wait 3", "drag 578 400 682 435", "wait 1", "tap 630 400", "wait 4");
            game.Do("click BackButton", "wait 1", "click ExerciseCard(Clone)", "wait 8");
            Assert.Equal(4, StateIndex);
            Assert.Equal("Bond_12: bond of order 0 at 630 400", game.Line("Bond_12"));
            // After reopening, the chlorine slot is at 686 400 instead of its start at 755 400, so
            // the scene is restored as it stood after the bond change.
            Assert.Equal("Sink_5: slot Cl (full) at 686 400", game.Line("Sink_5"));

            // One more Next from index 4 completes the last step, which marks reaction1 solved
            // validly and stores 100 under totalexp_expDataSlot.
            game.Do("click NextStepButton", "wait 3");
            Assert.Equal(ExerciseState.ES_SOLVED_VALID, DH.I.ExerciseById("reaction1").State);
            Assert.Equal(100, PlayerPrefs.GetInt("totalexp_expDataSlot"));
        }
    }
}
