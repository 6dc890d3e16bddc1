// The engine's part: the scenes and prefabs that the scripts load, with just the objects,
// components and inspector values that the code looks up.
using UnityEngine;
using NAsoft_EasyFlow;

/// <summary>
/// Each scene method builds its scene's objects in place. Each prefab method returns the root of a
/// fresh set of objects.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// start copies this into gamemanager.version.
    /// </summary>
    public const float version = 1.0f;

    public static void Register()
    {
        Engine.AddScene("start", start);
        Engine.AddScene("firstconnect", firstconnect);
        Engine.AddScene("selectmusic", selectmusic);
        Engine.AddScene("gamemode", gamemode);
        Engine.AddScene("moviet", moviet);
        Engine.AddPrefab("ui/directory", directory);
        Engine.AddPrefab("ui/gamemode", gamemodeui);
        // These are lambdas because note takes arguments. gameprocess.createnote picks
        // "note/scratch" when issound is 1 and "note/note" otherwise.
        Engine.AddPrefab("note/note", () => note("note", new Color(1, 1, 1, 1)));
        Engine.AddPrefab("note/scratch", () => note("scratch", new Color(1, 0, 0, 1)));
        Engine.AddPrefab("note/bar", bar);
    }

    /// <summary>The object at path under root, made with the objects on the way where they are missing.</summary>
    static GameObject at(GameObject root, string path)
    {
        Transform t = root.transform;
        foreach (string part in path.Split('/'))
        {
            // Looking up the child first lets later paths reuse objects made earlier. For example,
            // "panel/Left/Browse/path" reuses the panel and Left objects that "panel/Left/Sprite"
            // created.
            Transform child = t.FindChild(part);
            if (child == null)
            {
                child = new GameObject(part).transform;
                // Setting the parent hangs the new object under t, so the next part is looked up
                // beneath it.
                child.parent = t;
            }
            t = child;
        }
        return t.gameObject;
    }

    static UILabel label(GameObject root, string path, string text = "")
    {
        UILabel l = at(root, path).AddComponent<UILabel>();
        l.text = text;
        return l;
    }

    static GameObject hidden(GameObject go)
    {
        // The same object is returned, so a call such as hidden(at(...)).AddComponent can be
        // chained.
        go.SetActive(false);
        return go;
    }

    static GameObject uiroot()
    {
        // Program.Show prints root objects by name, so this one appears as "UI Root".
        GameObject root = new GameObject("UI Root");
        root.AddComponent<UIRoot>().manualWidth = 1920;
        // Scripts reach the UI through uiroot.Instance and the paths under it, such as EasyFlow's
        // "panel/Center/Info" and gameprocess's "gamemode/center/judge".
        root.AddComponent<uiroot>();
        return root;
    }

    static void bga()
    {
        GameObject bga = new GameObject("bga");
        bga.AddComponent<testmovie>();
        // The screen stays hidden until testmovie.Play or settexture turns it on.
        GameObject screen = hidden(at(bga, "screen"));
        screen.AddComponent<MeshRenderer>();
        screen.AddComponent<strechmovie>();
    }

    static void start()
    {
        gamemanager manager = new GameObject("gamemanager").AddComponent<gamemanager>();
        manager.version = version;
        // EasyFlow uses this texture as the cover for a chart that has neither a cover image nor
        // an image file name.
        manager.nofiletexture = new Texture2D(2, 2) { name = "nofile" };
        GameObject root = uiroot();
        start s = new GameObject("start").AddComponent<start>();
        s.label = label(root, "update", "A new version is out. Tap to update.");
        hidden(s.label.gameObject);
    }

    static void firstconnect()
    {
        GameObject root = uiroot();
        UIInput input = at(root, "Sprite/input/Input").AddComponent<UIInput>();
        // The ok button is given a reference to the input field next to it.
        at(root, "Sprite/input/ok").AddComponent<inputnameok>().input = input;
        label(root, "Sprite/popup/Label");
        at(root, "Sprite/popup/Button").AddComponent<inputpopupbutton>();
        // The popup and its label and button start hidden.
        hidden(at(root, "Sprite/popup"));
    }

    static void selectmusic()
    {
        GameObject root = uiroot();
        // directorybutton finds this object by the name "CoverFlow" under the UI root.
        at(root, "CoverFlow").AddComponent<EasyFlow>();
        at(root, "panel/Left/Sprite");
        label(root, "panel/Left/Browse/path");
        at(root, "panel/Left/ScrollView").AddComponent<UIScrollView>();
        label(root, "panel/Center/Label", "No folder with charts in the data folder.");
        // EasyFlow.select fills these five labels, which it finds by name under
        // "panel/Center/Info".
        foreach (string info in new[] { "title", "artist", "genre", "level", "bpm" })
            label(root, "panel/Center/Info/" + info);
        label(root, "panel/buttons/speedobj/speed");
        at(root, "panel/buttons/LeftBottom/gameoption/Fade").AddComponent<fadeoptionbutton>();
        // fadeoptionbutton.setobject switches the children named off, fadein and fadeout, so these
        // names must stay as they are.
        label(root, "panel/buttons/LeftBottom/gameoption/Fade/off", "FADE OFF");
        label(root, "panel/buttons/LeftBottom/gameoption/Fade/fadein", "FADE IN");
        label(root, "panel/buttons/LeftBottom/gameoption/Fade/fadeout", "FADE OUT");
        at(root, "panel/buttons/LeftBottom/gameoption/Wave").AddComponent<UIToggle>();
        at(root, "panel/buttons/LeftBottom/gameoption/Random").AddComponent<UIToggle>();
        label(root, "panel/RightTop/username");
        label(root, "panel/RightTop/Label");
        at(root, "option/ok").AddComponent<optionokbutton>();
        at(root, "loadingpanel").AddComponent<gameloadingend>();
        hidden(at(root, "loadingpanel/Title")).AddComponent<UITexture>();
        // The Grid object is made here as a child of the scroll view.
        new GameObject("selectmusic").AddComponent<selectmusic>().grid = at(root, "panel/Left/ScrollView/Grid").transform;
        bga();
    }

    static void gamemode()
    {
        uiroot();
        new GameObject("testmode").AddComponent<testmode>();
        bga();
        turntable table = new GameObject("turntable").AddComponent<turntable>();
        gameprocess process = new GameObject("gameprocess").AddComponent<gameprocess>();
        process.m_turntable = table;
        // There are eight lanes: the scratch and then keys 1 to 7, matching the order of
        // gameprocess's key table.
        process.m_notebuttons = new notebutton[8];
        for (int i = 0; i < 8; i++)
        {
            GameObject line = at(table.gameObject, "line" + i);
            // x = i*10 - 35 places the lanes 10 apart, from -35 for lane 0 to 35 for lane 7,
            // centred on 0.
            line.transform.position = new Vector3(i * 10 - 35, 0, 0);
            // turntable.judgelines always holds eight entries, one per line made here.
            table.judgelines[i] = line.transform;
            GameObject button = at(line, "button");
            button.AddComponent<MeshRenderer>();
            process.m_notebuttons[i] = button.AddComponent<notebutton>();
        }
    }

    static void moviet()
    {
        GameObject root = uiroot();
        GameObject panel = at(root, "panel");
        UIPanel size = panel.AddComponent<UIPanel>();
        size.width = 1920;
        // 1920 by 1080 matches the UI root's manualWidth of 1920.
        size.height = 1080;
        panel.AddComponent<test>();
        new GameObject("moviet").AddComponent<moviet>();
        bga();
    }

    static GameObject directory()
    {
        GameObject go = new GameObject("directory");
        // Group 1 makes a click on one folder toggle switch off the sibling toggles in the same
        // group.
        go.AddComponent<UIToggle>().group = 1;
        go.AddComponent<directorybutton>();
        label(go, "Label");
        return go;
    }

    static GameObject gamemodeui()
    {
        GameObject go = new GameObject("gamemode");
        label(go, "LeftTop/lefttopimg/speed");
        label(go, "LeftTop/score", "0");
        label(go, "center/judge");
        label(go, "center/combo");
        // gameprocess.OnRank shows the result label and fills it with the ranking text.
        hidden(label(go, "center/result").gameObject);
        at(go, "RightTop/pause").AddComponent<pausebutton>();
        at(go, "center/Pausemenu/resume").AddComponent<pausebutton>();
        // gameprocess.setpause switches the pause menu on and off.
        hidden(at(go, "center/Pausemenu"));
        return go;
    }

    static GameObject note(string name, Color color)
    {
        GameObject go = new GameObject(name);
        go.transform.localScale = new Vector3(8, 1, 1);
        go.AddComponent<MeshFilter>();
        // The tint is set on the shared material, and the renderer's own material copies that tint
        // when it is first made.
        go.AddComponent<MeshRenderer>().sharedMaterial.SetColor("_TintColor", color);
        go.AddComponent<Sprite>();
        go.AddComponent<note>();
        return go;
    }

    static GameObject bar()
    {
        GameObject go = new GameObject("bar");
        go.AddComponent<MeshRenderer>();
        // gameprocess.createbar fills in barindex after instantiating this prefab.
        go.AddComponent<barobject>();
        return go;
    }
}
