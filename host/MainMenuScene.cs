using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds scene "MainMenu" as its scene file holds it: objects, the game's components, their inspector
/// fields, prefabs and button bindings.
/// </summary>
public static class MainMenuScene
{
    public static void Build()
    {
        new GameObject("EventSystem").AddComponent<EventSystem>();
        Canvas canvas = Ui.Canvas("MainMenuCanvas");
        BuildExperience(canvas.transform);
    }

    /// <summary>The experience display: level title, percentage, level number, slider and the level-up banner.</summary>
    static ExpHandler BuildExperience(Transform parent)
    {
        ExpHandler exp = Ui.Add<ExpHandler>("Experience", parent);
        exp.headerofprogressText = Ui.Label("LevelTitle", exp.transform);
        exp.levelprozent = Ui.Label("LevelPercent", exp.transform);
        exp.currentlevelText = Ui.Label("LevelNumber", exp.transform);
        exp.mylevelslider = Ui.Slider("LevelSlider", exp.transform);
        exp.gm = Ui.Label("LevelUp", exp.transform, "Level up!").gameObject;
        exp.gm.SetActive(false);
        return exp;
    }
}
