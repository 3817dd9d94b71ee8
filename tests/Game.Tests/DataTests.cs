/*
 * Three xUnit tests cover the exercise data layer at two levels. The first runs a fixed
 * server-format JSON text through ServerConnection.Parse and ExerciseParser.JsonToExercise without
 * a running game. It checks names per language, id renumbering, coordinate conversion and the
 * forward and reverse forms of each step kind. The other two build a TestGame, whose first start
 * fills DH.I with the bundled exercises and writes files to its data path. One of these edits an
 * exercise, restarts the game and checks what DH.I holds afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Data;
using UnityEngine;
using Xunit;

/// <summary>The exercise data layer: parsing the server's format, the bundled exercises, saving and reading back.</summary>
public class DataTests
{
    /// <summary>
    /// Server-format exercise with several edge cases. Both bodies have id 1 and both hold a bond
    /// with id 7, one position has the string "1,5" with a comma decimal, and the second atom is a
    /// slot. The steps cover all four kinds plus an unknown stype and a translation whose
    /// transformation has no structid. Its locale map offers en and de, and only en has funfacts.
    /// </summary>
    const string ServerReaction = @"{
      ""id"": ""r"", ""version"": 3, ""locale"": {""en"": ""English"", ""de"": ""Deutsch""},
      ""en"": {""name"": ""Acid"", ""funfacts"": [""Sour""]}, ""de"": {""name"": ""Säure""},
      ""data"": {""isReaction"": true,
        ""bodies"": [
          {""id"": 1, ""atoms"": [{""id"": 1, ""style_label"": ""H"", ""chem"": ""H"", ""pos"": [""1,5"", 2, 3]}, {""id"": 2, ""style_label"": ""Cl"", ""chem"": ""Cl"", ""pos"": [0, 0, 0], ""atype"": ""slot""}],
           ""bonds"": [{""id"": 7, ""style_label"": ""S"", ""connects"": [1, 2], ""btype"": ""single""}]},
          {""id"": 1, ""atoms"": [], ""bonds"": [{""id"": 7, ""style_label"": ""S"", ""connects"": [1, 2], ""btype"": ""double""}]}],
        ""steps"": [
          {""stype"": ""translation"", ""id"": 1, ""transformations"": [{""structid"": 1, ""vector"": [1, 2, 3]}]},
          {""stype"": ""rotation"", ""id"": 2, ""speed"": 2, ""transformations"": [{""structid"": 1, ""quaternion"": [0, 0, 0, 1]}]},
          {""stype"": ""adjustbond"", ""id"": 3, ""transformations"": [{""pivot"": 2, ""toRotate"": 1, ""stretchedFactor"": 2, ""quaternion"": [0, 0, 0, 1]}]},
          {""stype"": ""changebond"", ""id"": 4, ""solvable"": true, ""transformations"": [{""id"": 7, ""changes"": [{""atomid"": 1, ""before"": 1, ""after"": 0}, {""atomid"": 2, ""before"": 1, ""after"": 2}]}],
           ""NewStructures"": [{""structid"": 5, ""atoms"": [1]}]},
          {""stype"": ""unknown""},
          {""stype"": ""translation"", ""transformations"": [{""vector"": [1, 0, 0]}]}]}
    }";

    [Fact]
    public void ServerReactionIsParsedWithEveryStepKind()
    {
        // The top level of this text is a JSON object, so Parse's result is cast to a dictionary
        // before it is handed to the parser.
        Dictionary<string, object> json = (Dictionary<string, object>)ServerConnection.Parse(ServerReaction);
        Exercise exercise = ExerciseParser.JsonToExercise(json, "en");

        Assert.Equal("Acid", exercise.Name);
        Assert.Equal(new List<string> { "Sour" }, exercise.Funfacts);
        exercise.SwitchLanguage("de");
        Assert.Equal("Säure", exercise.Name);
        // The text sets no bond style and no highlighting, so these checks pin what the parser
        // sets on its own; Solvable stays false although step 4 says solvable true.
        Assert.Equal(ExerciseStyle.BondStyle.BS_IMPLICIT, exercise.EStyle.bstyle);
        Assert.True(exercise.HighlightInvalid);
        Assert.False(exercise.Solvable);

        // A repeated body or bond id moves up by 65536; a comma decimal and the flipped z axis are read.
        Assert.Equal(new uint[] { 1, 65537 }, exercise.Data.bodies.Select(b => b.id));
        // Worked: the second body's id 1 becomes 1 + 65536 = 65537 and its bond 7 becomes 7 +
        // 65536 = 65543, while the first body keeps id 1.
        Assert.Equal(65543u, exercise.Data.bodies[1].bonds[0].id);
        // From pos ["1,5", 2, 3], x is read as 1.5 from the comma string and z turns from 3 into
        // -3.
        Assert.Equal(new Vector3(1.5f, 2, -3), exercise.Data.bodies[0].atoms[0].pos);
        Assert.Equal(BodyAtom.BodyAtomType.AT_SLOT, exercise.Data.bodies[0].atoms[1].atype);
        // A freshly parsed reaction sits before its first step, at state index -1.
        Assert.Equal(-1, exercise.Data.stateIndex);

        // The unknown step and the translation without a struct id are dropped.
        List<ReactionStepContainer> steps = exercise.Data.stepTransformations;
        // Of the six step entries four remain, in their JSON order.
        Assert.Equal(new[] { ReactionStepContainer.StepType.Translation, ReactionStepContainer.StepType.Rotation, ReactionStepContainer.StepType.Adjust, ReactionStepContainer.StepType.BondConfigChange },
            steps.Select(s => s.Type));
        // Match takes one callback per step kind, in the order translation, rotation, adjust, bond
        // change; the others are left empty so each block asserts only on its own kind.
        steps[0].Match(t =>
        {
            // Translations are keyed by structid: the vector [1, 2, 3] gets its z flipped to (1,
            // 2, -3), and the reverse is its negation.
            Assert.Equal(new Vector3(1, 2, -3), t.ForwardTrafos[1]);
            Assert.Equal(new Vector3(-1, -2, 3), t.ReverseTrafos[1]);
        }, r => { }, a => { }, b => { });
        steps[2].Match(t => { }, r => { }, a =>
        {
            // A stretchedFactor of 2 scales by 2 going forward and by its inverse, 1 / 2 = 0.5,
            // going back.
            Assert.Equal(2f, a.ForwardAdjustments[0].Scale);
            Assert.Equal(0.5f, a.ReverseAdjustments[0].Scale);
        }, b => { });
        steps[3].Match(t => { }, r => { }, a => { }, b =>
        {
            // Solved starts false even though the JSON marks this step solvable.
            Assert.False(b.Solved);
            // Forward takes each change's after value (atom 1: 0, atom 2: 2) and reverse its
            // before value (atom 2: 1), both keyed by bond id 7.
            Assert.Equal(0, b.ForwardChanges[7].Atom1Change);
            Assert.Equal(2, b.ForwardChanges[7].Atom2Change);
            Assert.Equal(1, b.ReverseChanges[7].Atom2Change);
            // NewStructures gives the forward grouping, struct 5 holding atom 1; the reverse
            // grouping puts atoms 1 and 2 under struct 1, the atom ids of the first body.
            Assert.Equal(new List<uint> { 1 }, b.ForwardStructures[5]);
            Assert.Equal(new List<uint> { 1, 2 }, b.ReverseStructures[1]);
        });
    }

    [Fact]
    public void FirstStartLoadsTheBundledExercises()
    {
        // No setup runs before the checks: building the TestGame alone performs the first start
        // that loads and saves the bundled set.
        using (TestGame game = new TestGame())
        {
            // The two bundled groups come in this order, which is the order the menu tests see as
            // FolderCard #1 and #2.
            Assert.Equal(new List<string> { "g-molecules", "g-reactions" }, DH.I.Root().ExerciseGroupIds);
            Assert.True(DH.I.ExerciseLocallyAvailable("exerciseco2"));
            Assert.Equal("Carbon dioxide", DH.I.ExerciseById("exerciseco2").Name);
            // Bundled exercises begin unsolved, in state ES_NEW.
            Assert.Equal(ExerciseState.ES_NEW, DH.I.ExerciseById("reaction1").State);
            Assert.True(File.Exists(Path.Combine(game.DataPath, "root.json")));
            Assert.True(File.Exists(Path.Combine(game.DataPath, "reaction1.json")));
            game.AssertNoScriptErrors();
        }
    }

    [Fact]
    public void ExerciseWithStepsIsSavedAndReadBack()
    {
        using (TestGame game = new TestGame())
        {
            Exercise exercise = DH.I.ExerciseById("reaction1");
            exercise.Data.stateIndex = 4;
            // The solved flag is set through the bond-change callback, so the Solved check at
            // index 3 after the restart also shows that this step is a bond change.
            exercise.Data.stepTransformations[3].Match(t => { }, r => { }, a => { }, b => b.Solved = true);
            // The data edits come before SetExerciseState, the only DH call made before the
            // restart; the read-back then shows whether they were kept.
            DH.I.SetExerciseState(exercise, ExerciseState.ES_SOLVED_VALID);

            game.Restart();
            // The exercise is fetched again after Restart rather than reused, so the checks see
            // what the restarted game loaded.
            Exercise read = DH.I.ExerciseById("reaction1");
            Assert.Equal(4, read.Data.stateIndex);
            Assert.Equal(ExerciseState.ES_SOLVED_VALID, read.State);
            Assert.Equal(new uint[] { 1, 2, 3, 4, 5 }, read.Data.stepTransformations.Select(s => s.Step.Id));
            Assert.True(read.Data.stepTransformations[3].Step.Solved);
            // Reset clears the solved flag of a step that was read back as solved.
            read.Data.stepTransformations[3].Reset();
            Assert.False(read.Data.stepTransformations[3].Step.Solved);
            // Struct 2 of the rotation step turns by 180 degrees; the last argument makes xUnit
            // compare to 2 decimal places.
            read.Data.stepTransformations[1].Match(t => { }, r => Assert.Equal(180, Quaternion.Angle(Quaternion.identity, r.ForwardTrafos[2]), 2), a => { }, b => { });
            // Positions survive the round trip; the second atom of the second body lies at x 3.3.
            Assert.Equal(new Vector3(3.3f, 0, 0), read.Data.bodies[1].atoms[1].pos);
            game.AssertNoScriptErrors();
        }
    }
}
