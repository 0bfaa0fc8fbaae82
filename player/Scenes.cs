/*
 * Registers four scene builders with the engine and builds each scene's objects by hand. Add
 * creates a named GameObject under an optional parent; AddButton adds an Image, an optional Text
 * child and a Button. The init scene holds only an Initializer. The main scene and tankRaid share
 * MainScene, which differs only in the menu animator, a mask above the button icon, and the tank
 * effects in place of the compass. helloStranger builds the older chat with a heart monitor.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's scenes, built in code from the real classes in the order that lets every
/// FindObjectOfType find its target while it is still active.
/// </summary>
public static class Scenes
{
    public const string First = "init";

    public static void Register()
    {
        // Registered first, so Program loads it when no scene name is given on the command line.
        Engine.RegisterScene(First, () => new GameObject("Initializer").AddComponent<Initializer>());
        Engine.RegisterScene(GameConfigManager.mainSceneName, () => MainScene(false));
        Engine.RegisterScene("tankRaid", () => MainScene(true));
        Engine.RegisterScene("helloStranger", Obsolete);
    }

    static GameObject Add(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        // SetParent with worldPositionStays false keeps the new object's local position, rotation
        // and scale as created instead of adjusting them to the parent.
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    static Button AddButton(string name, Transform parent, string label)
    {
        GameObject go = Add(name, parent);
        go.AddComponent<Image>();
        // A null label adds no text child, so the engine's text screen lists the button by its
        // object name instead.
        if (label != null) Add("text", go.transform).AddComponent<Text>().text = label;
        return go.AddComponent<Button>();
    }

    static void MainScene(bool tank)
    {
        // UI parts hang under this canvas; objects created with a null parent stay scene roots.
        Transform canvas = Add("Canvas", null).AddComponent<Canvas>().transform;

        CustomScrollRect chat = Add("chat", canvas).AddComponent<CustomScrollRect>();
        chat.content = (RectTransform)Add("content", chat.transform).transform;
        chat.loadingMask = Add("loadingMask", chat.transform);
        Add("controller", null).AddComponent<DalvovanChatController>();
        Add("game", null).AddComponent<DalvovanTempController>();

        GameObject menu = Add("menu", canvas);
        menu.AddComponent<MenuController>();
        // The flag chooses only the animator component here; the menu tree below is the same for
        // both variants apart from the icon's mask.
        if (tank) menu.AddComponent<TankRaidMenuAnimator>(); else menu.AddComponent<AliceMenuAnimator>();
        Transform back = Add("back", menu.transform).transform;
        Transform mainButton = AddButton("dalvovanButton", back, null).transform;
        // In tankRaid the icon sits inside an extra mask object under the button; otherwise it is
        // a direct child of the button.
        Add("icon", tank ? Add("mask", mainButton).transform : mainButton).AddComponent<Image>();
        Add("buttons", menu.transform).AddComponent<GridLayoutGroup>();

        CheckpointListController checkpoints = Add("checkpoints", canvas).AddComponent<CheckpointListController>();
        checkpoints.checkpointPool = (RectTransform)Add("checkpointPool", checkpoints.transform).transform;
        checkpoints.closeButton = AddButton("close", checkpoints.transform, null);
        LanguageListController languages = Add("languages", canvas).AddComponent<LanguageListController>();
        Add("content", languages.transform);
        languages.closeButton = AddButton("close", languages.transform, null);
        Add("watch", canvas).AddComponent<WatchScreenController>();

        Add("audio", null).AddComponent<AudioController>();
        // The splash title text is the configured notification title.
        Add("title", Add("splash", canvas).AddComponent<SplashRoutine>().transform).AddComponent<Text>().text = GameConfigManager.notificationTitle;
        if (tank)
        {
            Add("tank", null).AddComponent<TankEffect>();
            Add("tankMovement", null).AddComponent<TankMovementEffect>();
            GameObject shooting = Add("tankShoot", null);
            shooting.AddComponent<TankShootEffect>();
            // The flash must be the shooting object's first child, because TankShootEffect toggles
            // its child at index 0.
            Add("flash", shooting.transform);
        }
        else
        {
            GameObject compass = Add("compass", canvas);
            compass.AddComponent<CompassEffect>();
            Add("value", Add("valuesMask", compass.transform).transform);
        }
        Add("input", null).AddComponent<InputManager>();
        Add("Main Camera", null).AddComponent<Camera>();
    }

    /// <summary>
    /// Builds helloStranger: a ChatController in place of CustomScrollRect, no menu, and a
    /// GameController linked to the heart monitor.
    /// </summary>
    static void Obsolete()
    {
        Transform canvas = Add("Canvas", null).AddComponent<Canvas>().transform;
        ChatController chat = Add("chat", canvas).AddComponent<ChatController>();
        chat.content = (RectTransform)Add("content", chat.transform).transform;
        HeartMonitorEffect heart = Add("heartMonitor", canvas).AddComponent<HeartMonitorEffect>();
        // The heart monitor is created first so its reference can be set on the GameController
        // directly.
        Add("game", null).AddComponent<GameController>().heartMonitorEffect = heart;
        Add("title", Add("splash", canvas).AddComponent<SplashRoutine>().transform).AddComponent<Text>().text = GameConfigManager.notificationTitle;
    }
}
