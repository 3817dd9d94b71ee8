/*
 * Every builder goes through Node, so each object gets a RectTransform and is listed by
 * ScreenPrinter as UI. Node sets the size before parenting, and later builders add components and
 * child labels on top of it. Click and trigger bindings are added through AddPersistentListener
 * rather than as runtime listeners.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Small helpers for the scene builders: they create UI objects the way the scene file would hold them.
/// Button and trigger bindings are persistent calls, so that prefab clones call their own copies.
/// </summary>
public static class Ui
{
    public static GameObject Node(string name, Transform parent, float width = 100, float height = 30)
    {
        // Passing RectTransform to the constructor makes the transform itself a RectTransform, so
        // the cast on the next line cannot fail.
        GameObject go = new GameObject(name, typeof(RectTransform));
        ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
        // With worldPositionStays false the local size and position set above are kept, rather
        // than adjusted to the parent.
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    public static T Add<T>(string name, Transform parent) where T : Component
    {
        return Node(name, parent).AddComponent<T>();
    }

    public static Text Label(string name, Transform parent, string text = "")
    {
        Text label = Add<Text>(name, parent);
        label.text = text;
        return label;
    }

    public static Image Image(string name, Transform parent, string sprite = null)
    {
        Image image = Add<Image>(name, parent);
        if (sprite != null) image.sprite = Sprite(sprite);
        return image;
    }

    /// <summary>A blank placeholder for the game's missing art: a sprite that only has a name.</summary>
    public static Sprite Sprite(string name)
    {
        // A 1x1 texture with pivot at the corner and 100 pixels per unit; only the name set next
        // tells one sprite from another.
        Sprite sprite = UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero, 100);
        sprite.name = name;
        return sprite;
    }

    public static Button Button(string name, Transform parent, string caption, UnityAction onClick)
    {
        Button button = Node(name, parent).AddComponent<Button>();
        button.gameObject.AddComponent<Image>();
        // The child label "<name>Text" becomes the caption that ScreenPrinter prints on the
        // button's line.
        if (caption != null) Label(name + "Text", button.transform, caption);
        if (onClick != null) button.onClick.AddPersistentListener(onClick);
        return button;
    }

    public static Button Button<TArg>(string name, Transform parent, string caption, UnityAction<TArg> onClick, TArg argument)
    {
        // Passing null adds no listener there, so the button gets only the listener that carries
        // the argument.
        Button button = Button(name, parent, caption, null);
        button.onClick.AddPersistentListener(onClick, argument);
        return button;
    }

    public static InputField Input(string name, Transform parent)
    {
        return Add<InputField>(name, parent);
    }

    public static Toggle Toggle(string name, Transform parent, string caption)
    {
        Toggle toggle = Add<Toggle>(name, parent);
        Label(name + "Text", toggle.transform, caption);
        return toggle;
    }

    public static Slider Slider(string name, Transform parent)
    {
        return Add<Slider>(name, parent);
    }

    public static ScrollRect Scroll(string name, Transform parent, out RectTransform content)
    {
        ScrollRect scroll = Add<ScrollRect>(name, parent);
        content = (RectTransform)Node(name + "Content", scroll.transform).transform;
        scroll.content = content;
        // The scroll view's own rect serves as its viewport, so no separate mask object is
        // created.
        scroll.viewport = (RectTransform)scroll.transform;
        return scroll;
    }

    /// <summary>An EventTrigger entry bound in the scene to a method without arguments.</summary>
    public static void Trigger(GameObject target, EventTriggerType type, UnityAction call)
    {
        // An existing EventTrigger is reused, so repeated calls add entries to one component.
        EventTrigger trigger = target.GetComponent<EventTrigger>() ?? target.AddComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry { eventID = type };
        entry.callback.AddPersistentListener(call);
        trigger.triggers.Add(entry);
    }

    public static Canvas Canvas(string name)
    {
        // The canvas has no parent and takes the screen size at the moment it is built.
        GameObject go = Node(name, null, Screen.width, Screen.height);
        go.AddComponent<CanvasGroup>();
        return go.AddComponent<Canvas>();
    }

    public static T Prefab<T>(Func<T> build)
    {
        return EngineLoop.BuildPrefab(build);
    }
}
