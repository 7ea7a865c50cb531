// The game's start. It does the engine's part and no more: it builds the menu and "SampleScene" in code,
// as Unity's scene files would, runs the frame loop, and turns typed commands into mouse clicks and
// button presses (README.md lists them). The tests start the game the same way.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Game
{
    // >>>> UI buttons by the name that "press" takes; the button's object must be shown
    public static Dictionary<string, Action> buttons = new Dictionary<string, Action>();

    public static void Main()
    {
        Open();
        Console.WriteLine(Screen());
        string line;
        // The loop ends at the end of input or once Application.Quit has been called; the flag is
        // checked before each read, so no line is read after a quit.
        while (!Application.quitCalled && (line = Console.ReadLine()) != null)
        {
            Command(line);
            Console.WriteLine(Screen());
        }
    }

    public static void Open()
    {
        // The builders are registered by name first, because LoadScene clears the engine and then
        // calls the builder stored under that name; a script that loads "SampleScene" reaches
        // BuildSampleScene this way.
        SceneManager.scenes["Menu"] = BuildMenu;
        SceneManager.scenes["SampleScene"] = BuildSampleScene;
        // This is cleared so that a game opened again in the same process, as each test does, is
        // not stopped by a Quit left over from an earlier run.
        Application.quitCalled = false;
        SceneManager.LoadScene("Menu");
    }

    public static void Command(string line)
    {
        // Runs of spaces are dropped, so an empty or blank line gives an empty array;
        // FirstOrDefault then gives null and the switch falls to default.
        string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The invariant culture makes "0.5" parse the same on any machine; a missing word throws
        // IndexOutOfRangeException and a non-number throws FormatException, and both end in the
        // catch below.
        float Number(int i) => float.Parse(word[i], CultureInfo.InvariantCulture);
        // This is looked up once, before the switch; it is null outside the game scene, and the
        // when guards below then send enter and leave to the default reply.
        var ui = Object.FindObjectOfType<UIScript>();
        try
        {
            switch (word.FirstOrDefault())
            {
                case "wait":
                    // Seconds become whole frames at the current step: "wait 6.2" with deltaTime
                    // 0.02 gives 310 frames, and a wait under half a frame runs none.
                    for (float frames = MathF.Round(Number(1) / Time.deltaTime); frames > 0; frames--)
                        Frame();
                    break;
                case "move":
                case "click":
                case "rclick":
                    Input.mousePosition = new Vector3(Number(1), Number(2), 0);
                    if (word[0] == "move")
                        break;
                    // Button 0 is used for click and 1 for rclick; it is held for exactly one
                    // Frame and then released to -1, so GetMouseButtonDown is true in that one
                    // frame only.
                    Input.button = word[0] == "click" ? 0 : 1;
                    Frame();
                    Input.button = -1;
                    break;
                case "enter" when ui:
                    ui.PointerEnter();
                    break;
                case "leave" when ui:
                    ui.PointerExit();
                    break;
                // A press needs both a registered action and an active object of that name, so
                // buttons whose objects are hidden or were removed by a scene change are refused.
                // A press with no name throws inside the guard and is reported as unknown.
                case "press" when GameObject.Find(word[1]) && buttons.ContainsKey(word[1]):
                    buttons[word[1]]();
                    break;
                default:
                    Console.WriteLine("not in this scene, or unknown: " + line);
                    break;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
        {
            Console.WriteLine("unknown: " + line);
        }
    }

    public static void Frame()
    {
        // Step advances Time.time before the check below, so the check compares this frame's time
        // with the previous frame's time; the integer part changes once per second, and each
        // attacking enemy fires once per second.
        Engine.Step();

        // >>>> The attack clip's animation event, once a second for each enemy whose Animator got "attack"
        if ((int)Time.time != (int)(Time.time - Time.deltaTime))
            foreach (var enemie in Engine.Active<EnemieScript>())
                if (enemie.GetComponent<Animator>().state == "attack")
                    enemie.SpawnBullet();
    }

    public static string Screen()
    {
        var player = Object.FindObjectOfType<PlayerScript>();
        // A button is listed only while an object of its name is active, because the table keeps
        // every name ever registered, including the menu's after the game scene replaces it.
        var lines = new List<string> { $"time {Time.time:0.00} s, mouse {At(Input.mousePosition)}", "buttons: " + string.Join(" ", buttons.Keys.Where(b => GameObject.Find(b))) };
        // Objects are listed in scene order, that is, in order of creation or instantiation;
        // inactive objects, and prefabs, which are kept out of the scene list, are skipped.
        foreach (var g in Engine.scene.Where(g => g.activeInHierarchy))
        {
            var text = g.GetComponent<TextMeshProUGUI>();
            var image = g.GetComponent<Image>();
            var enemie = g.GetComponent<EnemieScript>();
            var tower = g.GetComponent<EnemieTowerScript>();
            var bullet = g.GetComponent<BulletScript>();
            if (text)
                lines.Add(g.name + ": " + text.text);
            if (image)
                lines.Add(g.name + ": " + image.sprite.name);
            if (enemie)
                lines.Add($"{enemie.type} slime, hp {enemie.hp:0.##}, at {At(g.transform.position)} {g.GetComponent<Animator>().state}");
            if (tower)
                lines.Add($"{tower.type} tower, damage {tower.damage}, cost {tower.cost}, {(tower.activated ? "activated" : "not placed")}, at {At(g.transform.position)}{(player.selectedTower == g ? ", selected" : "")}");
            if (bullet)
                lines.Add($"bullet to {bullet.target.name}, damage {bullet.damage}, at {At(g.transform.position)}");
            if (g.GetComponent<TowerScreenScript>())
                lines.Add("tower screen: " + g.GetComponent<Animator>().state);
            // The circle's colour is told by its green channel: a green of 1 prints white, and any
            // other value prints red.
            if (g.name == "Radius Circle")
                lines.Add($"radius circle, {(g.GetComponent<SpriteRenderer>().color.g == 1 ? "white" : "red")}, at {At(g.transform.position)}");
        }
        return string.Join("\n", lines) + "\n";
    }

    static string At(Vector3 p) => FormattableString.Invariant($"({p.x:0.0}, {p.y:0.0})");

    // >>>> The four paths are mirrored into the four corners
    public static Vector3 Corner(int path, float x, float y) => new Vector3(path % 2 == 0 ? x : -x, path < 2 ? y : -y, 0);

    static GameObject New(string name, GameObject parent = null, Vector3 position = default)
    {
        var g = new GameObject(name);
        if (parent)
            g.transform.parent = parent.transform;
        // The position is set after parenting, so it is an offset from the parent; the parent
        // setter keeps the new object's world origin, which this line then overwrites.
        g.transform.localPosition = position;
        return g;
    }

    static GameObject Button(string name, Action click, GameObject parent = null)
    {
        buttons[name] = click;
        return New(name, parent);
    }

    static TextMeshProUGUI Text(string name, GameObject parent = null) => New(name, parent).AddComponent<TextMeshProUGUI>();

    static GameObject Collider(GameObject g, string tag, int layer, float radius)
    {
        // Layer numbers follow the LayerMask stub's list, where 6 is Placeable and 8 is Enemies,
        // so masks built from those names select these colliders.
        g.tag = tag;
        g.layer = layer;
        g.AddComponent<CircleCollider2D>().radius = radius;
        return g;
    }

    static void BuildMenu()
    {
        var start = New("Menu").AddComponent<StartScript>();
        Button("start", start.OnStartButtonClick);
        start.CreditsButton = Button("credits", start.OnCreditsButtonClick);
        Button("exit", start.OnExitButtonClick);
        var credits = Text("Credits");
        credits.text = "Slime Tower Defence, made by its developers";
        start.CreditsTextBG = credits.gameObject;
        start.CreditsTextBG.SetActive(false);
    }

    static void BuildSampleScene()
    {
        New("Main Camera").AddComponent<Camera>();
        New("MainTower");

        for (int p = 0; p < 4; p++)
        {
            // Corner mirrors (14, 6) for each path's start: path 0 gets (14, 6), path 1 (-14, 6),
            // path 2 (14, -6) and path 3 (-14, -6).
            New("EnemyStart" + p, null, Corner(p, 14, 6));
            var checkpoints = New("Checkpoints" + p);
            // There are three checkpoints per path, made in this order as children of that path's
            // Checkpoints object; for path 1 they lie at (-8, 6), (-10, 2) and (-3, 1).
            foreach (var (x, y) in new[] { (8, 6), (10, 2), (3, 1) })
                Collider(New("Checkpoint", checkpoints, Corner(p, x, y)), "Checkpoint", 0, 0.1f);
            Collider(New("Placeable", null, Corner(p, 11, 4)), "Placeable", 6, 1.5f);
        }

        var player = New("Player").AddComponent<PlayerScript>();
        player.TowerUI = New("TowerUI");
        player.TowerUIDamageText = Text("Tower Damage", player.TowerUI).gameObject;
        player.TowerUICostText = Text("Upgrade Cost", player.TowerUI).gameObject;
        player.TowerUICurrency = New("Upgrade Currency", player.TowerUI).AddComponent<Image>();
        Button("upgrade", player.UpgradeTower, player.TowerUI);
        player.TowerUI.SetActive(false);
        player.basicCurrencyImage = new Sprite { name = "basic slime" };
        player.purpleCurrencyImage = new Sprite { name = "purple slime" };
        player.orangeCurrencyImage = new Sprite { name = "orange slime" };
        player.BasicSlimeCurrenyText = Text("Basic Slimes");
        player.PurpleSlimeCurrenyText = Text("Purple Slimes");
        player.OrangeSlimeCurrenyText = Text("Orange Slimes");
        player.DamageTextPrefab = New("Damage Text");
        player.DamageTextPrefab.AddComponent<DamageTextScript>();
        Text("Damage Number", player.DamageTextPrefab);
        // Prefab is called only after the Damage Number child has been added, because it removes
        // from the scene only the tree present at that moment; Instantiate later copies the parent
        // and the child together.
        Engine.Prefab(player.DamageTextPrefab);
        player.towerRadiusCirclePrefab = Engine.Prefab(New("Radius Circle"));
        player.towerRadiusCirclePrefab.AddComponent<SpriteRenderer>();

        var bullet = Engine.Prefab(New("Bullet"));
        bullet.AddComponent<SpriteRenderer>();
        bullet.AddComponent<BulletScript>();

        // >>>> Per type, Basic, Purple, Orange: the tower prefab and the enemy prefab
        string[] types = { "Basic", "Purple", "Orange" };
        Color[] colors = { new Color(0.4f, 0.9f, 0.4f), new Color(0.6f, 0.2f, 0.9f), new Color(1, 0.5f, 0) };
        var towers = new GameObject[3];
        var enemies = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            towers[i] = Engine.Prefab(Collider(New(types[i] + " Tower"), "Tower", 0, 0.5f));
            towers[i].AddComponent<SpriteRenderer>();
            // For index i the values are: Basic damage 1, maxTime 1, range 4; Purple 2, 1.5, 4.5;
            // Orange 3, 2, 5.
            var tower = towers[i].AddComponent<EnemieTowerScript>();
            (tower.type, tower.damage, tower.maxTime, tower.range) = (types[i], i + 1, 1 + i * 0.5f, 4 + i * 0.5f);
            (tower.bulletColor, tower.bulletPrefab, tower.towerRadiusCirclePrefab) = (colors[i], bullet, player.towerRadiusCirclePrefab);
            // The spawn point is parented to a tower that has already been removed from the scene,
            // so it needs its own Prefab call to stay out of the scene too.
            tower.bulletSpawnTransform = Engine.Prefab(New("Bullet Spawn", towers[i], new Vector3(0, 0.5f, 0))).transform;
            tower.bulletSpawnTransform.gameObject.AddComponent<Animator>();

            enemies[i] = Engine.Prefab(Collider(New(types[i] + " Slime"), "Enemie", 8, 0.5f));
            // Enemies carry a Rigidbody2D because the stub sends OnTriggerEnter2D only for
            // overlaps where one side has one; checkpoints and placeable areas have none.
            enemies[i].AddComponent<Rigidbody2D>();
            enemies[i].AddComponent<SpriteRenderer>();
            enemies[i].AddComponent<Animator>();
            // Move speeds are 100, 75 and 125 and damages 1, 2 and 3; each enemy shares its colour
            // with the tower of its type.
            var enemie = enemies[i].AddComponent<EnemieScript>();
            (enemie.type, enemie.moveSpeed, enemie.damage) = (types[i], new[] { 100, 75, 125 }[i], i + 1);
            (enemie.bulletColor, enemie.bulletPrefab) = (colors[i], bullet);
        }

        var ui = New("UI").AddComponent<UIScript>();
        ui.playerScript = player;
        (ui.BasicEnemieTower, ui.purpleEnemieTower, ui.orangeEnemieTower) = (towers[0], towers[1], towers[2]);
        ui.Butttons = new[] { Button("basic", ui.SpawnBasicEnemyTower), Button("purple", ui.SpawnPurpleEnemyTower), Button("orange", ui.SpawnOrangeEnemyTower) };
        ui.basicSlimeCostText = Text("Basic Price");
        ui.purpleSlimeCostText = Text("Purple Price");
        ui.orangeSlimeCostText = Text("Orange Price");

        var towerScreen = New("Tower Screen");
        towerScreen.AddComponent<Animator>();
        Button("towers", towerScreen.AddComponent<TowerScreenScript>().ButtonPressed);

        var spawner = New("Spawner", null, new Vector3(0, 20, 0)).AddComponent<EnemieSpawner>();
        spawner.Enemies = enemies;
        spawner.waveText = Text("Wave");
        spawner.wavePauseText = Text("Wave Pause");
        // The skip button is a child of the wave pause text, so hiding that text on the next line
        // also makes skip unpressable and leaves it off the screen.
        Button("skip", spawner.SkipWaitTime, spawner.wavePauseText.gameObject);
        spawner.wavePauseText.gameObject.SetActive(false);
    }
}
