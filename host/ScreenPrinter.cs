/*
 * Builds a fresh list of entries on every call by walking each root object depth-first, so Print
 * and Find agree only while the hierarchy stays unchanged between the two calls. Objects with a
 * RectTransform are described as UI controls, and all others as 3D objects, which are listed only
 * if they have a Collider. Print lists the UI entries first, indented by depth, then the elements
 * in GUI.Drawn, then the 3D entries at a single level. Duplicate names are numbered across UI and
 * 3D entries together.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Prints what is on screen: the scene name, the active UI objects with their texts and states, what OnGUI
/// drew, and the 3D objects that can be touched, with their screen positions. Names that occur more than
/// once get "#1", "#2", ... in the order printed; commands find objects by the same names.
/// </summary>
public static class ScreenPrinter
{
    /// <summary>
    /// One listed object; Name may later get a "#n" suffix, and Depth counts only ancestors that
    /// were themselves listed.
    /// </summary>
    sealed class Entry
    {
        public GameObject Object;
        public string Name;
        public string Description;
        public int Depth;
    }

    public static string Print()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("scene " + EngineLoop.ActiveScene);
        List<Entry> entries = Entries();
        // Each depth level adds two spaces, so an entry at depth 1 is indented by four spaces.
        foreach (Entry e in entries.Where(e => e.Object.transform is RectTransform))
            sb.AppendLine(new string(' ', 2 + 2 * e.Depth) + e.Name + e.Description);
        foreach (GUI.Element g in GUI.Drawn)
            sb.AppendLine("  gui " + g.Kind.ToLowerInvariant() + " \"" + Escape(g.Text) + "\"");
        foreach (Entry e in entries.Where(e => !(e.Object.transform is RectTransform)))
            sb.AppendLine("  " + e.Name + e.Description);
        return sb.ToString();
    }

    /// <summary>The active object printed under this name, or null.</summary>
    public static GameObject Find(string name)
    {
        // Matches the numbered name, so "OK#2" finds the second "OK" in walk order and a bare "OK"
        // finds nothing once duplicates exist.
        return Entries().FirstOrDefault(e => e.Name == name)?.Object;
    }

    static List<Entry> Entries()
    {
        List<Entry> entries = new List<Entry>();
        foreach (GameObject root in EngineLoop.RootObjects())
            Walk(root, 0, entries);
        // GroupBy keeps walk order inside each group, so "#1" goes to the first object met; a UI
        // button and a 3D object sharing a name are numbered in one sequence.
        foreach (IGrouping<string, Entry> same in entries.GroupBy(e => e.Name).Where(g => g.Count() > 1))
        {
            int i = 1;
            foreach (Entry e in same) e.Name += "#" + i++;
        }
        return entries;
    }

    static void Walk(GameObject go, int depth, List<Entry> entries)
    {
        // Inactive objects end the walk there, since none of their children can be active in the
        // hierarchy.
        if (!go.activeInHierarchy) return;
        string description = go.transform is RectTransform ? DescribeUi(go) : Describe3D(go);
        if (description != null)
        {
            entries.Add(new Entry { Object = go, Name = go.name, Description = description, Depth = depth });
            // Depth grows only under a listed object, so the children of an unlisted container
            // print at that container's own depth.
            depth++;
        }
        foreach (Transform child in go.transform)
            Walk(child.gameObject, depth, entries);
    }

    static string Escape(string text)
    {
        return text.Replace("\n", "\\n");
    }

    /// <summary>The label a control shows as its caption: its first active child label.</summary>
    static Text CaptionText(GameObject go)
    {
        // The filter drops a Text on the control itself, so a control whose only Text is its own
        // has no caption.
        return go.GetComponentsInChildren<Text>().FirstOrDefault(t => t.gameObject != go);
    }

    static string Caption(GameObject go)
    {
        Text text = CaptionText(go);
        return text != null ? " \"" + Escape(text.text) + "\"" : "";
    }

    static bool IsCaption(GameObject go)
    {
        Transform parent = go.transform.parent;
        // A label is hidden only when it is exactly the caption its button, toggle or card already
        // shows; other labels under the same control are still printed.
        return parent != null && (parent.GetComponent<Button>() != null || parent.GetComponent<Toggle>() != null || parent.GetComponent<DraggableCard>() != null)
            && CaptionText(parent.gameObject)?.gameObject == go;
    }

    static string DescribeUi(GameObject go)
    {
        // The checks run in a fixed order and the first match wins, so an object with both a
        // Button and an Image is always printed as a button.
        string enabled(Selectable s) { return s.IsInteractable() ? "" : ", disabled"; }
        Button button = go.GetComponent<Button>();
        if (button != null) return ": button" + enabled(button) + Caption(go) + Sprite(go);
        Toggle toggle = go.GetComponent<Toggle>();
        if (toggle != null) return ": toggle " + (toggle.isOn ? "on" : "off") + enabled(toggle) + Caption(go);
        InputField input = go.GetComponent<InputField>();
        if (input != null) return ": input \"" + Escape(input.text) + "\"" + enabled(input);
        Slider slider = go.GetComponent<Slider>();
        // Numbers use up to two decimals, so value 0.5 with range 0 to 1 prints "slider 0.5 of
        // 0..1".
        if (slider != null) return string.Format(CultureInfo.InvariantCulture, ": slider {0:0.##} of {1:0.##}..{2:0.##}", slider.value, slider.minValue, slider.maxValue);
        Text text = go.GetComponent<Text>();
        if (text != null) return IsCaption(go) ? null : ": \"" + Escape(text.text) + "\"";
        if (go.GetComponent<DraggableCard>() != null) return ": card" + Caption(go);
        // With no Graphic, the comparison with false is not true, so the object counts as
        // clickable; without an Image it is never marked greyed.
        if (go.GetComponent<EventTrigger>() != null || go.GetComponents<IPointerClickHandler>().Length > 0)
            return (go.GetComponent<Graphic>()?.raycastTarget == false ? ": not clickable" : ": clickable") + (go.GetComponent<Image>()?.color.a < 0.5f ? ", greyed" : "") + Sprite(go);
        if (go.GetComponent<Image>()?.sprite != null) return ":" + Sprite(go);
        return null;
    }

    static string Sprite(GameObject go)
    {
        Image image = go.GetComponent<Image>();
        if (image == null || image.sprite == null) return "";
        Texture2D texture = image.sprite.texture;
        // A sprite with an empty name shows its texture size instead, for example "[image 1x1]".
        return " [" + (image.sprite.name.Length > 0 ? image.sprite.name : "image " + texture.width + "x" + texture.height) + "]";
    }

    static string Describe3D(GameObject go)
    {
        // Objects without a Collider are left out, but their children are still walked.
        if (go.GetComponent<Collider>() == null) return null;
        string kind;
        Atom atom = go.GetComponent<Atom>();
        Sink sink = go.GetComponent<Sink>();
        LinearBond bond = go.GetComponent<LinearBond>();
        ElectronSink electronSlot = go.GetComponent<ElectronSink>();
        // An atom is marked wrong only when its label colour equals incorrectLabelColor; a bond's
        // order is its number of child objects.
        if (atom != null) kind = "atom " + atom.Descriptor?.label + (atom.label.color == atom.incorrectLabelColor ? " (wrong)" : "");
        else if (sink != null) kind = "slot " + sink.Descriptor?.label + (sink.IsFull ? " (full)" : " (empty)");
        else if (bond != null) kind = "bond of order " + go.transform.childCount + (bond.Interactive ? ", tappable" : "");
        else if (electronSlot != null) kind = "electron slot" + (electronSlot.IsFull ? " (full)" : " (empty)");
        else if (go.GetComponent<Electron>() != null) kind = "electron";
        else if (go.GetComponent<ElectronBondCreateBtn>() != null) kind = "create bond button";
        else if (go.GetComponent<LegacyElectron>() != null) kind = "electron " + go.GetComponent<LegacyElectron>().label.text;
        else kind = "object";
        Camera camera = Camera.main;
        string at = "";
        if (camera != null)
        {
            Vector3 p = camera.WorldToScreenPoint(go.transform.position);
            // A positive z means the point is in front of the camera; the coordinates are rounded
            // to whole pixels and measured from the bottom-left corner of the screen.
            at = p.z > 0 ? string.Format(CultureInfo.InvariantCulture, " at {0:0} {1:0}", p.x, p.y) : " behind the camera";
        }
        return ": " + kind + at;
    }
}
