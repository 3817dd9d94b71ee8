/*
 * Drives the molecule solver through TestGame in offline mode: opening an exercise, placing and
 * removing atoms, reset, next exercise, panels, camera, reopening, rendering setup and description
 * content. OpenOffline takes folder and exercise card numbers, so (1, 1) is carbon dioxide. Some
 * tests click through the menu instead, to see the description on first open. Sink_2 resting at
 * 507 400 is the reference for camera checks, where a changed position means the view turned or
 * zoomed. Most assertions compare whole Line strings, so any change in a name, state word or
 * coordinate fails them.
 */
using System.IO;
using System.Linq;
using Data;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The molecule solver: building an exercise, placing atoms, panels, camera and look (J7-J12, J15, J26-J28).</summary>
public class SolverTests
{
    [Fact]
    public void OpeningBuildsTheExerciseAndShowsItsDescriptionOnce()
    {
        using (TestGame game = new TestGame())
        {
            // On first open the description is shown and the state becomes ES_OPENED.
            game.Do("click OfflineButton", "wait 1", "click FolderCard(Clone)#1", "wait 1", "click ExerciseCard(Clone)#1", "wait 1");
            Assert.Equal("HeaderText: \"Carbon dioxide\"", game.Line("HeaderText"));
            Assert.Contains("\"Carbon binds two oxygen atoms with double bonds.\"", game.Line("DescriptionText(Clone)"));
            Assert.Equal(ExerciseState.ES_OPENED, DH.I.ExerciseById("exerciseco2").State);

            // Once the description is closed, carbon sits at the centre, 640 400. The empty oxygen
            // slot is 133 to its left, at 507, and the double bond lies midway: (640 + 507) / 2 =
            // 573.5, shown as 574. The panel counts 2 and 1 for the two atom cards.
            game.Do("click CloseDescriptionButton", "wait 3", "click AtomPanelButton");
            Assert.Equal("Atom_1: atom C at 640 400", game.Line("Atom_1"));
            Assert.Equal("Sink_2: slot O (empty) at 507 400", game.Line("Sink_2"));
            Assert.Equal("Bond_10: bond of order 2 at 574 400", game.Line("Bond_10"));
            Assert.Equal("AtomsLeft#1: \"2\"", game.Line("AtomsLeft#1"));
            Assert.Equal("AtomsLeft#2: \"1\"", game.Line("AtomsLeft#2"));

            // Reopening from the menu must not show the description a second time.
            game.Do("click BackButton", "wait 1", "click ExerciseCard(Clone)#1", "wait 1");
            Assert.Null(game.Line("DescriptionText(Clone)"));
            game.AssertNoScriptErrors();
        }
    }

    [Fact]
    public void AnExerciseWithoutDataGoesBackToTheMenu()
    {
        using (TestGame game = new TestGame())
        {
            game.Do("click OfflineButton", "wait 1", "click FolderCard(Clone)#1", "wait 1");
            // With the water exercise's Data cleared before its card is clicked, opening it must
            // end on the main menu.
            DH.I.ExerciseById("exercisewater").Data = null;
            game.Do("click ExerciseCard(Clone)#2", "wait 1");
            Assert.StartsWith("scene MainMenu", game.Screen());
        }
    }

    [Fact]
    public void PlacingTheRightAtomsSolvesTheExercise()
    {
        using (TestGame game = new TestGame())
        {
            game.OpenOffline(1, 1);
            // Dropping the second card's atom, nitrogen, on the oxygen slot fills the slot but
            // marks the atom wrong, and that card's count falls from 1 to 0.
            game.Do("click AtomPanelButton", "wait 1", "dragcard AtomCard(Clone)#2 507 400");
            Assert.Contains("atom N (wrong) at 507 400", game.Screen());
            Assert.Equal("Sink_2: slot O (full) at 507 400", game.Line("Sink_2"));
            game.Do("click AtomPanelButton", "wait 1");
            Assert.Equal("AtomsLeft#2: \"0\"", game.Line("AtomsLeft#2"));

            // Dragged beside every slot, the atom is removed and its count comes back.
            game.Do("click AtomPanelButton", "wait 1", "drag 507 400 640 700", "wait 1", "click AtomPanelButton", "wait 1");
            // Dragging the atom to 640 700, away from every slot, removes it: the slot is empty
            // again and the count is back at 1.
            Assert.Equal("Sink_2: slot O (empty) at 507 400", game.Line("Sink_2"));
            Assert.Equal("AtomsLeft#2: \"1\"", game.Line("AtomsLeft#2"));

            // Oxygen on the slots at 507 and 773 solves the exercise; 773 mirrors 507 about the
            // carbon at 640, since 640 + 133 = 773.
            game.Do("dragcard AtomCard(Clone)#1 507 400", "click AtomPanelButton", "wait 1", "dragcard AtomCard(Clone)#1 773 400");
            Assert.Equal(ExerciseState.ES_SOLVED_VALID, DH.I.ExerciseById("exerciseco2").State);
            // The saved file is checked for State 3 with or without a space after the colon, by
            // inserting the space before comparing.
            Assert.Contains("\"State\": 3", File.ReadAllText(Path.Combine(game.DataPath, "exerciseco2.json")).Replace("\"State\":3", "\"State\": 3"));
            // Solving gives 100 experience. Over the next six seconds of waits, the finish
            // particles become active and the level shows 2.
            Assert.Equal(100, PlayerPrefs.GetInt("totalexp_expDataSlot"));
            Assert.NotNull(game.Line("NextExerciseButton"));
            game.Do("wait 3");
            Assert.True(GameObject.Find("FinishParticles").activeSelf);
            game.Do("wait 3");
            Assert.Equal("LevelNumber: \"Lvl: 2\"", game.Line("LevelNumber"));
            game.AssertNoScriptErrors();
        }
    }

    [Fact]
    public void ResetEmptiesTheSlots()
    {
        using (TestGame game = new TestGame())
        {
            game.OpenOffline(1, 1);
            // Reset after one placed oxygen must empty the slot, remove DAtom_0 and give the
            // oxygen count back as 2.
            game.Do("click AtomPanelButton", "wait 1", "dragcard AtomCard(Clone)#1 507 400", "click SettingsButton", "click ResetButton", "wait 1");
            Assert.Equal("Sink_2: slot O (empty) at 507 400", game.Line("Sink_2"));
            Assert.Null(game.Line("DAtom_0"));
            game.Do("click AtomPanelButton", "wait 1");
            Assert.Equal("AtomsLeft#1: \"2\"", game.Line("AtomsLeft#1"));
        }
    }

    [Fact]
    public void NextExerciseOpensTheFollowingOneAndWraps()
    {
        using (TestGame game = new TestGame())
        {
            game.OpenOffline(1, 2);
            // The slot positions are read from the scene and put into the drag commands, so the
            // test does not depend on this exercise's layout.
            Vector2 left = game.PositionOf("Sink_2"), right = game.PositionOf("Sink_3");
            game.Do("click AtomPanelButton", "wait 1", $"dragcard AtomCard(Clone)#1 {left.x} {left.y}", "click AtomPanelButton", "wait 1", $"dragcard AtomCard(Clone)#1 {right.x} {right.y}");
            // Next from the folder's last exercise wraps to carbon dioxide.
            game.Do("click NextExerciseButton", "wait 1");
            Assert.Equal("HeaderText: \"Carbon dioxide\"", game.Line("HeaderText"));
        }
    }

    [Fact]
    public void PanelsExcludeEachOtherAndBackClosesTheDescriptionFirst()
    {
        using (TestGame game = new TestGame())
        {
            game.OpenOffline(1, 1);
            // Opening settings must close the atom panel. The settings list the other exercise,
            // Water, as a small card.
            game.Do("click AtomPanelButton", "click SettingsButton", "wait 1");
            Assert.Null(game.Line("AtomPanel"));
            Assert.Equal("SmallExerciseCard(Clone): button \"Water\"", game.Line("SmallExerciseCard(Clone)"));

            game.Do("click FunFactsButton", "wait 1");
            // The fun facts appear with escaped newlines in the screen text, so the expected
            // string holds backslash-n sequences.
            Assert.Contains("Plants take in CO2.\\n\\nDry ice is frozen CO2.", game.Screen());
            game.Do("click BackButton", "wait 1");
            // Back must close the open text panel instead of leaving the exercise.
            Assert.Null(game.Line("CloseDescriptionButton"));

            // The information closed with Back leaves the molecule turnable.
            game.Do("click InfoButton", "wait 1", "click BackButton", "wait 3", "drag 640 200 700 200", "wait 1");
            // The drag from 640 200 to 700 200 turns the molecule, and the double tap that follows
            // sends the camera home again.
            Assert.NotEqual(new Vector2(507, 400), game.PositionOf("Sink_2"));
            game.Do("tap 640 200", "tap 640 200", "wait 1");

            // Swipes from the screen's edges open the settings and the atom panel.
            game.Do("drag 1250 400 900 400", "wait 1");
            Assert.NotNull(game.Line("ResetButton"));
            // After a second right-edge swipe and two left-edge swipes, the atom panel must be
            // open.
            game.Do("drag 1250 400 900 400", "wait 1", "drag 20 400 400 400", "wait 1", "drag 20 400 400 400", "wait 1");
            Assert.NotNull(game.Line("AtomPanel"));

            // A pinned atom panel stays open when an atom is dragged out of it.
            game.Do("click PinButton", "dragcard AtomCard(Clone)#1 507 400");
            Assert.Equal("PinButton: button [pinned]", game.Line("PinButton"));
            Assert.NotNull(game.Line("AtomPanel"));

            // After unpinning, two Escape presses are needed to get from here to the main menu.
            game.Do("click PinButton", "key escape", "wait 1", "key escape", "wait 1");
            Assert.StartsWith("scene MainMenu", game.Screen());
            game.AssertNoScriptErrors();
        }
    }

    [Fact]
    public void TheSettingsPanelOpensAnotherExercise()
    {
        using (TestGame game = new TestGame())
        {
            game.OpenOffline(1, 1);
            // The small card in settings opens Water directly.
            game.Do("click SettingsButton", "wait 1", "click SmallExerciseCard(Clone)", "wait 1");
            Assert.Equal("HeaderText: \"Water\"", game.Line("HeaderText"));
        }
    }

    [Fact]
    public void TheCameraTurnsZoomsAndGoesHome()
    {
        using (TestGame game = new TestGame())
        {
            game.Do("click OfflineButton", "wait 1", "click FolderCard(Clone)#1", "wait 1", "click ExerciseCard(Clone)#1", "wait 1", "click CloseDescriptionButton", "wait 1");
            // Just after the description closes, the camera is still moving, so the slot is off
            // its rest position; three seconds later it is at 507 400.
            Assert.NotEqual(new Vector2(507, 400), game.PositionOf("Sink_2"));
            game.Do("wait 3");
            Assert.Equal(new Vector2(507, 400), game.PositionOf("Sink_2"));

            game.Do("drag 640 200 700 200", "wait 1");
            Vector2 turned = game.PositionOf("Sink_2");
            Assert.NotEqual(new Vector2(507, 400), turned);
            // A double tap at 640 200 sends the camera home, putting the slot back at 507 400.
            game.Do("tap 640 200", "tap 640 200", "wait 1");
            Assert.Equal(new Vector2(507, 400), game.PositionOf("Sink_2"));
            // Swipes from the edge after a turn leave the molecule still.
            game.Do("drag 1250 400 900 400", "wait 1", "drag 1250 400 900 400", "wait 1");
            Assert.Equal(new Vector2(507, 400), game.PositionOf("Sink_2"));

            // The first pinch moves the slot to an x below 507 and the second moves it back right,
            // so the two pinches zoom in opposite directions.
            game.Do("pinch 640 400 200 400", "wait 1");
            float pinchedOut = game.PositionOf("Sink_2").x;
            Assert.True(pinchedOut < 507);
            game.Do("pinch 640 400 400 200", "wait 1");
            Assert.True(game.PositionOf("Sink_2").x > pinchedOut);

            // After going home again, one scroll step must also move the slot left of 507.
            game.Do("tap 640 200", "tap 640 200", "wait 1", "scroll 1");
            Assert.True(game.PositionOf("Sink_2").x < 507);
        }
    }

    [Fact]
    public void ReopeningShowsThePlacedAtoms()
    {
        using (TestGame game = new TestGame())
        {
            game.OpenOffline(1, 1);
            // An oxygen placed before leaving must show again on reopening, as Atom_0 in the full
            // slot.
            game.Do("click AtomPanelButton", "wait 1", "dragcard AtomCard(Clone)#1 507 400", "click BackButton", "wait 1", "click ExerciseCard(Clone)#1", "wait 2");
            Assert.Equal("Sink_2: slot O (full) at 507 400", game.Line("Sink_2"));
            Assert.Equal("Atom_0: atom O at 507 400", game.Line("Atom_0"));
        }
    }

    [Fact]
    public void TheLookFollowsTheLightingFile()
    {
        using (TestGame game = new TestGame())
        {
            game.OpenOffline(1, 1);
            Atom atom = TestGame.Find<Atom>();
            Assert.Equal("Custom/basic", atom.GetComponent<Renderer>().material.shader.name);
            // Glossiness is compared to three decimal places, so float rounding in the material
            // does not fail the check.
            Assert.Equal(0.6f, atom.GetComponent<Renderer>().material.GetFloat("_Glossiness"), 3);
            Assert.Equal("b35.200/diffuse alpha sorted", TestGame.Find<Connector>().connectorParts[0].GetComponent<Renderer>().material.shader.name);
            // The label shows the element name Carbon, whereas Line text shows the symbol C.
            Assert.Equal("Carbon", atom.label.text);
            Camera camera = Camera.main;
            Assert.Equal(new Color(40 / 255f, 44 / 255f, 52 / 255f), camera.backgroundColor);
            Assert.Equal(DepthTextureMode.DepthNormals, camera.depthTextureMode);
            Assert.Equal(new Color(1, 0.6f, 0, 1), GameObject.Find("AtomPanelButton").GetComponent<Image>().color);
            // The light types are compared in the order FindObjectsOfType returns them: one
            // directional light, then one point light.
            Assert.Equal(new[] { LightType.Directional, LightType.Point }, Object.FindObjectsOfType<Light>().Select(l => l.type));
        }
    }

    [Fact]
    public void TheExercisesCubesAndElectronsAppear()
    {
        using (TestGame game = new TestGame())
        {
            game.OpenOffline(1, 2);
            // Water's exercise must show electron objects and a CloudMesh, with Electron3D_1 at
            // 617 469.
            Assert.Equal("Electron3D_1: electron e- at 617 469", game.Line("Electron3D_1"));
            Assert.NotNull(game.Line("Electron3D_2"));
            Assert.NotNull(game.Line("CloudMesh"));
        }
    }

    [Fact]
    public void AStructuredDescriptionShowsItsItems()
    {
        using (TestGame game = new TestGame())
        {
            // The exercise in the second folder has a structured description made of a header,
            // text, an 8 by 8 image and a link.
            game.Do("click OfflineButton", "wait 1", "click FolderCard(Clone)#2", "wait 1", "click ExerciseCard(Clone)", "wait 1");
            Assert.Equal("DescriptionHeader(Clone): \"Acids give away protons\"", game.Line("DescriptionHeader(Clone)"));
            Assert.StartsWith("DescriptionText(Clone): \"Place the chlorine atom", game.Line("DescriptionText(Clone)"));
            Assert.Equal("DescriptionImage(Clone): [image 8x8]", game.Line("DescriptionImage(Clone)"));
            game.Do("click DescriptionLink(Clone)");
            // The link click is checked through the OpenURL line it leaves in Output.
            Assert.Contains("OpenURL: https://en.wikipedia.org/wiki/Acid", game.Output.ToString());
        }
    }
}
