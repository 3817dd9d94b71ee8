using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One run of the game: registers the scenes, runs the frame loop and turns typed commands into touches,
/// clicks and key presses. The tests drive the game through the same class.
/// </summary>
public sealed class GameSession
{
    readonly TextWriter output;

    /// <summary>Real milliseconds slept after each frame: game time runs as fast as real time, so that server
    /// replies arrive as they would while playing.</summary>
    public int RealMillisecondsPerFrame = (int)(EngineLoop.FrameTime * 1000);

    public GameSession(TextWriter output)
    {
        this.output = output;
    }

    public bool Ended { get { return EngineLoop.QuitRequested; } }

    /// <summary>Registers the scenes and loads the first one: "MainMenu", or the code scanner example "ScannerExample".</summary>
    public void Start(string firstScene = "MainMenu")
    {
        EngineLoop.Reset();
        EngineLoop.Output = output.WriteLine;
        EngineLoop.RegisterScene("MainMenu", MainMenuScene.Build);
        EngineLoop.RegisterScene("MoleculeSolver", MoleculeSolverScene.Build);
        EngineLoop.RegisterScene("ScannerExample", () => new GameObject("ScannerExample").AddComponent<EasyCodeScannerExample>());
        EngineLoop.LoadScene(firstScene);
        Frame();
        Frame();
    }

    public void Stop()
    {
        EngineLoop.Reset();
    }

    /// <summary>Runs one typed command; what it shows is written to the output.</summary>
    public void Execute(string line)
    {
        string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        string command = words[0].ToLowerInvariant();
        try
        {
            switch (command)
            {
                case "wait": Wait(Number(words, 1)); break;
                case "click": ClickCommand(words); break;
                case "type": Type(Arg(words, 1), line.Trim().Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(2) ?? ""); break;
                case "toggle": Click(Arg(words, 1), 0); break;
                case "tap": Tap(new Vector2(Number(words, 1), Number(words, 2))); break;
                case "drag": Drag(new Vector2(Number(words, 1), Number(words, 2)), new Vector2(Number(words, 3), Number(words, 4))); break;
                case "pinch": Pinch(new Vector2(Number(words, 1), Number(words, 2)), Number(words, 3), Number(words, 4)); break;
                case "dragcard": DragCard(Arg(words, 1), new Vector2(Number(words, 2), Number(words, 3))); break;
                case "key": Key(Arg(words, 1)); break;
                case "scroll": Input.SimulateAxis("Mouse ScrollWheel", Number(words, 1)); Frame(); break;
                case "scan": Scan(Arg(words, 1)); break;
                case "screen": output.Write(ScreenPrinter.Print()); break;
                case "quit": Application.Quit(); break;
                default: output.WriteLine("unknown command: " + command); break;
            }
        }
        catch (ArgumentException e)
        {
            output.WriteLine(e.Message);
        }
    }

    static string Arg(string[] words, int i)
    {
        if (i >= words.Length) throw new ArgumentException("missing argument");
        return words[i];
    }

    static float Number(string[] words, int i)
    {
        if (!float.TryParse(Arg(words, i), NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
            throw new ArgumentException("not a number: " + words[i]);
        return value;
    }

    public void Frame()
    {
        EngineLoop.Frame();
        if (RealMillisecondsPerFrame > 0) Thread.Sleep(RealMillisecondsPerFrame);
    }

    public void Wait(float seconds)
    {
        int frames = Math.Max(1, (int)Math.Round(seconds / EngineLoop.FrameTime));
        for (int i = 0; i < frames && !Ended; i++) Frame();
    }

    GameObject Find(string name)
    {
        GameObject go = ScreenPrinter.Find(name);
        if (go == null) throw new ArgumentException("nothing named " + name + " is on screen");
        return go;
    }

    static PointerEventData Pointer(Vector2 position)
    {
        return new PointerEventData(EventSystem.current) { position = position, pressPosition = position, clickCount = 1 };
    }

    /// <summary>"click NAME [S]": a UI object by name, or a button that OnGUI drew, by its label (which may have spaces).</summary>
    void ClickCommand(string[] words)
    {
        float hold = 0;
        int end = words.Length;
        if (end > 2 && float.TryParse(words[end - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out hold)) end--;
        string name = string.Join(" ", words, 1, end - 1);
        if (ScreenPrinter.Find(name) == null && GUI.Drawn.Any(g => g.Kind == "Button" && g.Text == name))
        {
            GUI.Click(name);
            Frame();
            return;
        }
        Click(name, hold);
    }

    /// <summary>Shows a code to the running code scanners.</summary>
    public void Scan(string code)
    {
        bool seen = QRCodeDecodeController.ShowCode(code) | EasyCodeScanner.ShowCode(code);
        if (!seen) output.WriteLine("no scanner is running");
        Frame();
    }

    /// <summary>Pointer down, up and click on the object (and its first handler above it), holding for the given seconds.</summary>
    public void Click(string name, float holdSeconds)
    {
        GameObject target = Find(name);
        PointerEventData data = Pointer(Vector2.zero);
        ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
        if (holdSeconds > 0) Wait(holdSeconds);
        ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerUpHandler);
        ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerClickHandler);
        Frame();
    }

    public void Type(string name, string text)
    {
        InputField field = Find(name).GetComponent<InputField>();
        if (field == null) throw new ArgumentException(name + " is not an input field");
        field.text = text;
        Frame();
    }

    public void Key(string key)
    {
        if (!Enum.TryParse(key, true, out KeyCode code)) throw new ArgumentException("unknown key: " + key);
        Input.SimulateKeyDown(code);
        Frame();
    }

    static Touch TouchAt(Vector2 position, Vector2 delta, TouchPhase phase)
    {
        return new Touch { fingerId = 0, position = position, deltaPosition = delta, phase = phase, tapCount = 1, deltaTime = EngineLoop.FrameTime };
    }

    /// <summary>A finger down for one frame and lifted in the next.</summary>
    public void Tap(Vector2 position)
    {
        Input.SimulateTouches(TouchAt(position, Vector2.zero, TouchPhase.Began));
        Frame();
        Input.SimulateTouches(TouchAt(position, Vector2.zero, TouchPhase.Ended));
        Frame();
        Frame();
    }

    /// <summary>A finger put down, moved in even steps over a third of a second, and lifted.</summary>
    public void Drag(Vector2 from, Vector2 to)
    {
        Input.SimulateTouches(TouchAt(from, Vector2.zero, TouchPhase.Began));
        Frame();
        MoveFinger(from, to, 10);
        Input.SimulateTouches(TouchAt(to, Vector2.zero, TouchPhase.Ended));
        Frame();
        Frame();
    }

    /// <summary>Two fingers put down side by side, d1 apart about the point, moved in even steps until they are d2 apart, and lifted.</summary>
    public void Pinch(Vector2 center, float d1, float d2)
    {
        Input.SimulateTouches(TwoFingers(center, d1, d1, TouchPhase.Began));
        Frame();
        for (int i = 1; i <= 10; i++)
        {
            Input.SimulateTouches(TwoFingers(center, Mathf.Lerp(d1, d2, (i - 1) / 10f), Mathf.Lerp(d1, d2, i / 10f), TouchPhase.Moved));
            Frame();
        }
        Input.SimulateTouches(TwoFingers(center, d2, d2, TouchPhase.Ended));
        Frame();
        Frame();
    }

    static Touch[] TwoFingers(Vector2 center, float lastDistance, float distance, TouchPhase phase)
    {
        Vector2 half = new Vector2(distance / 2, 0), delta = new Vector2((distance - lastDistance) / 2, 0);
        Touch right = TouchAt(center + half, delta, phase);
        right.fingerId = 1;
        return new[] { TouchAt(center - half, -delta, phase), right };
    }

    /// <summary>Moves the finger on from one point to another in even steps, one frame each.</summary>
    void MoveFinger(Vector2 from, Vector2 to, int steps)
    {
        Vector2 last = from;
        for (int i = 1; i <= steps; i++)
        {
            Vector2 p = Vector2.Lerp(from, to, (float)i / steps);
            Input.SimulateTouches(TouchAt(p, p - last, TouchPhase.Moved));
            Frame();
            last = p;
        }
    }

    /// <summary>
    /// Drags a card sideways out of its panel, then on to the screen point, and lets go: the card gets the
    /// drag events, its panel the pointer's exit, and the finger's touches go on to the 3D scene.
    /// </summary>
    public void DragCard(string name, Vector2 to)
    {
        GameObject card = Find(name);
        DraggableCard draggable = card.GetComponent<DraggableCard>();
        if (draggable == null) throw new ArgumentException(name + " is not a card");
        Vector2 from = new Vector2(Screen.width * 0.15f, Screen.height / 2f);
        PointerEventData data = Pointer(from);
        Input.SimulateTouches(TouchAt(from, Vector2.zero, TouchPhase.Began));
        ExecuteEvents.Execute(card, data, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(card, data, ExecuteEvents.initializePotentialDrag);
        Frame();
        Vector2 last = from;
        for (int i = 1; i <= 2; i++)
        {
            Vector2 p = from + new Vector2(40 * i, 0);
            data.delta = p - last;
            data.position = p;
            if (i == 1) ExecuteEvents.Execute(card, data, ExecuteEvents.beginDragHandler);
            ExecuteEvents.Execute(card, data, ExecuteEvents.dragHandler);
            if (i == 2 && draggable.parentBox != null) ExecuteEvents.Execute(draggable.parentBox.gameObject, data, ExecuteEvents.pointerExitHandler);
            Input.SimulateTouches(TouchAt(p, p - last, TouchPhase.Moved));
            Frame();
            last = p;
        }
        MoveFinger(last, to, 20);
        data.position = to;
        Input.SimulateTouches(TouchAt(to, Vector2.zero, TouchPhase.Ended));
        ExecuteEvents.Execute(card, data, ExecuteEvents.endDragHandler);
        Frame();
        Frame();
    }
}
