/*
 * Drives the game through Game.Open, Game.Command and Game.Frame as the console host does, then
 * reads state straight from the scripts' fields and the stub engine's scene. Play seeds Random,
 * opens the menu, presses start and steps one frame so that the new scene's Start methods have
 * run, and Until steps frames up to a cap. Time.time is never reset between tests, so timings are
 * measured from a saved time. Parallel runs are off because the engine, the time, the input and
 * the button table are static and shared by every test.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game as the example starts it, driven by the example's commands.
public class GameTests
{
    static T Find<T>() => Object.FindObjectOfType<T>();

    /// <summary>
    /// This is a fresh array of active enemies in scene order, so a test can hold it while enemies
    /// die or spawn.
    /// </summary>
    static EnemieScript[] Enemies => Engine.Active<EnemieScript>().ToArray();

    static string Text(GameObject g) => g.GetComponent<TextMeshProUGUI>().text;

    static PlayerScript Play(int seed = 1)
    {
        Random.InitState(seed);
        Game.Open();
        Game.Command("press start");
        Game.Frame();
        return Find<PlayerScript>();
    }

    /// <summary>
    /// It runs at most 3000 frames, which is 60 s at deltaTime 0.02; the condition is checked once
    /// more afterwards, so a timeout fails the test.
    /// </summary>
    static void Until(Func<bool> done)
    {
        for (int i = 0; i < 3000 && !done(); i++)
            Game.Frame();
        Assert.True(done());
    }

    /// <summary>
    /// Invariant formatting writes decimals with dots, matching Command's invariant parse; for
    /// example, (11, 4) becomes "click 11 4".
    /// </summary>
    static void Mouse(string command, Vector3 at) => Game.Command(FormattableString.Invariant($"{command} {at.x} {at.y}"));

    // >>>> Buys a tower with plenty of slime and places it
    static EnemieTowerScript Place(PlayerScript player, string button, Vector3 at)
    {
        // Ten of each slime covers any price. The mouse is moved first because a bought tower is
        // expected at the mouse, and Last gives the newest tower because Instantiate appends to
        // the scene.
        player.BasicSlimeCurrency = player.PurpleSlimeCurrency = player.OrangeSlimeCurrency = 10;
        Mouse("move", at);
        Game.Command("press " + button);
        Mouse("click", at);
        return Engine.Active<EnemieTowerScript>().Last();
    }

    static void EndWaveOne()
    {
        // This runs 310 frames; three enemies are expected by then, they are killed, and frames
        // run until skip shows, which marks the start of the wave pause.
        Game.Command("wait 6.2");
        Assert.Equal(3, Enemies.Length);
        foreach (var enemie in Enemies)
            enemie.hp = 0;
        Until(() => GameObject.Find("skip"));
    }

    [Fact]
    public void MenuShowsCreditsAndStartsTheGame()
    {
        Game.Open();
        Game.Command("press credits");
        Assert.True(GameObject.Find("Credits"));
        Assert.False(GameObject.Find("credits"));
        Game.Command("press start");
        Game.Frame();
        Assert.Single(Enemies);
    }

    [Fact]
    public void TowerScreenButtonPlaysInThenOut()
    {
        Play();
        var animator = Find<TowerScreenScript>().GetComponent<Animator>();
        Game.Command("press towers");
        Assert.Equal("TowerScreenIn", animator.state);
        Game.Command("press towers");
        Assert.Equal("TowerScreenOut", animator.state);
    }

    [Fact]
    public void TowerShootsTheEnemieWithTheLeastDistanceLeft()
    {
        // Seed 9 fixes which paths the enemies take; the tower goes on the placeable area of the
        // first enemy's path, which is (11, 4) mirrored by Corner.
        var player = Play(9);
        Game.Command("wait 3.1");
        var enemies = Enemies;
        var tower = Place(player, "basic", Game.Corner(enemies[0].pathid, 11, 4));
        float placed = Time.time;
        Until(() => Find<BulletScript>());
        // The first shot must come within maxTime of placing, with 0.05 s, or two and a half
        // frames, of slack.
        Assert.InRange(Time.time - placed, tower.maxTime, tower.maxTime + 0.05f);
        Assert.All(enemies, e => Assert.InRange(Vector3.Distance(e.transform.position, tower.transform.position), 0, tower.range));
        var target = enemies.OrderBy(e => e.distance).First();
        var bullet = Find<BulletScript>();
        Assert.Same(target.gameObject, bullet.target);
        float hp = target.hp;
        Until(() => !bullet);
        Assert.Equal(hp - tower.damage, target.hp);
        // With the enemies moved far out of range, no new bullet should appear in 1.2 s, which is
        // longer than the Basic tower's maxTime of 1.
        foreach (var enemie in enemies)
            enemie.transform.position = new Vector3(100, 100, 0);
        Game.Command("wait 1.2");
        Assert.Null(Find<BulletScript>());
    }

    [Fact]
    public void EnemieAtTheEndShootsTheMainTower()
    {
        Play();
        Until(() => Enemies.Any(e => e.GetComponent<Animator>().state == "attack"));
        var enemie = Enemies.First(e => e.GetComponent<Animator>().state == "attack");
        Until(() => Find<BulletScript>());
        var bullet = Find<BulletScript>();
        // The bullet is expected to start at the attacking enemy with its damage and colour, to
        // aim at MainTower, and to be gone one frame after it comes within one step of it.
        Assert.Equal(enemie.transform.position, bullet.transform.position);
        Assert.Equal(enemie.damage, bullet.damage);
        Assert.Equal(enemie.bulletColor, bullet.GetComponent<SpriteRenderer>().color);
        var mainTower = GameObject.Find("MainTower");
        Assert.Same(mainTower, bullet.target);
        Until(() => Vector3.Distance(bullet.transform.position, mainTower.transform.position) <= bullet.speed * Time.deltaTime);
        Game.Frame();
        Assert.True(bullet == null);
    }

    [Fact]
    public void ClickingATowerShowsItsPanelAndEmptyGroundHidesIt()
    {
        var player = Play();
        var tower = Place(player, "basic", Game.Corner(0, 11, 4));
        // (11, 4) is path 0's placeable area, where Place put the tower, so this click selects it;
        // the radius circle is then scaled to the range's diameter, 8 for Basic.
        Game.Command("click 11 4");
        Assert.True(player.TowerUI.activeSelf);
        Assert.Equal("Damage: 1", Text(player.TowerUIDamageText));
        Assert.Equal("1", Text(player.TowerUICostText));
        Assert.Same(player.basicCurrencyImage, player.TowerUICurrency.sprite);
        Assert.Equal(tower.range * 2, player.currentRadiusCirlce.transform.localScale.x);
        Assert.Equal(1.25f, tower.transform.localScale.x);
        // (0, -8) lies away from every checkpoint and placeable area, so this click lands on empty
        // ground.
        Game.Command("click 0 -8");
        Assert.False(player.TowerUI.activeSelf);
        Assert.Equal(1, tower.transform.localScale.x);
        Assert.True(player.currentRadiusCirlce == null);
    }

    [Fact]
    public void WavesGrowAndPauseBetween()
    {
        Play();
        var spawner = Find<EnemieSpawner>();
        Assert.Equal("Wave 1", spawner.waveText.text);
        Game.Command("wait 2.9");
        Assert.Single(Enemies);
        Game.Command("wait 0.2");
        Assert.All(Enemies, e => Assert.Equal((3.25f, true), (e.hp, e.pathid is >= 0 and < 4)));
        EndWaveOne();
        float paused = Time.time;
        // Right after wave one the pause text is expected to read 14 s, and wave 2 to start 15 s,
        // give or take 0.1 s, after the pause began.
        Assert.Equal("Next Wave in: 14 s", spawner.wavePauseText.text);
        Until(() => spawner.waveText.text == "Wave 2");
        Assert.InRange(Time.time - paused, 14.9f, 15.1f);
        Assert.False(spawner.wavePauseText.gameObject.activeSelf);
        Assert.Equal(2.5f, spawner.maxTime);
        Game.Command("wait 10.3");
        Assert.Equal(4, Enemies.Length);
        Assert.All(Enemies, e => Assert.Equal(3.5f, e.hp));
    }

    [Fact]
    public void SkipEndsTheWavePauseOnTheNextFrame()
    {
        Play();
        EndWaveOne();
        Game.Command("press skip");
        Game.Frame();
        Assert.Equal(2, Find<EnemieSpawner>().Wave);
        Assert.False(GameObject.Find("skip"));
    }

    [Fact]
    public void EnemieWalksItsCheckpointsAndAttacksAtTheLast()
    {
        Play();
        var enemie = Enemies[0];
        Game.Frame();
        // One frame in, the enemy stands within 0.1 of its path's start; each pass waits for the
        // next checkpoint and checks that flipX faces it and that the distance left shrinks.
        Assert.InRange(Vector3.Distance(GameObject.Find("EnemyStart" + enemie.pathid).transform.position, enemie.transform.position), 0, 0.1f);
        for (int i = 1; i < enemie.Checkpoints.Length; i++)
        {
            float left = enemie.distance;
            Assert.Equal(enemie.Checkpoints[i].position.x < enemie.transform.position.x, enemie.GetComponent<SpriteRenderer>().flipX);
            Until(() => enemie.checkpointCount > i);
            Assert.Equal(i + 1, enemie.checkpointCount);
            Assert.True(enemie.distance < left);
            Game.Frame();
        }
        Assert.Equal("attack", enemie.GetComponent<Animator>().state);
        var stop = enemie.transform.position;
        Game.Command("wait 1");
        Assert.Equal(stop, enemie.transform.position);
    }

    [Fact]
    public void DeadEnemiePaysOneSlimeOfItsType()
    {
        var player = Play();
        var enemie = Enemies[0];
        Assert.Equal("Basic", enemie.type);
        enemie.hp = 0;
        // The death animation is expected by 0.9 s and the object gone by 1.1 s, with the slime
        // paid only later, by 2.1 s.
        Game.Command("wait 0.9");
        Assert.Equal("death", enemie.GetComponent<Animator>().state);
        Assert.Equal(0, player.BasicSlimeCurrency);
        Game.Command("wait 0.2");
        Assert.True(enemie == null);
        Game.Command("wait 1");
        Assert.Equal(1, player.BasicSlimeCurrency);
        Assert.Equal(0, player.PurpleSlimeCurrency + player.OrangeSlimeCurrency);
    }

    [Fact]
    public void ClickingAnEnemieTakesFiveHpAndShowsIt()
    {
        Play();
        Game.Frame();
        var enemie = Enemies[0];
        float hp = enemie.hp;
        // A click on the enemy's position is expected to take 5 hp and to show "5" in a child text
        // that lasts between 0.4 s and 0.6 s.
        Mouse("click", enemie.transform.position);
        Assert.Equal(hp - 5, enemie.hp);
        var text = enemie.GetComponentInChildren<TextMeshProUGUI>();
        Assert.Equal("5", text.text);
        Game.Command("wait 0.4");
        Assert.True(text);
        Game.Command("wait 0.2");
        Assert.True(text == null);
    }

    [Fact]
    public void UpgradePaysTheCostAndAddsTheBaseDamage()
    {
        var player = Play();
        var tower = Place(player, "purple", Game.Corner(0, 11, 4));
        Game.Command("click 11 4");
        // With 1.5 purple slime one upgrade is affordable: it costs 1, leaving 0.5, adds Purple's
        // base damage of 2 to reach 4, and raises the cost to 2, which the second press cannot
        // pay.
        player.PurpleSlimeCurrency = 1.5f;
        Game.Command("press upgrade");
        Assert.Equal((0.5f, 4f, 2f), (player.PurpleSlimeCurrency, tower.damage, tower.cost));
        Assert.Equal("Damage: 4", Text(player.TowerUIDamageText));
        Assert.Equal("2", Text(player.TowerUICostText));
        Game.Command("press upgrade");
        Assert.Equal((0.5f, 4f, 2f), (player.PurpleSlimeCurrency, tower.damage, tower.cost));
    }

    [Fact]
    public void BuyingATowerPutsItAtTheMouse()
    {
        var player = Play();
        Game.Command("move 1 -8");
        // Without orange slime the press buys nothing; with 3 the tower appears at the mouse, the
        // buy buttons are hidden, and the tower follows the mouse until it is placed.
        Game.Command("press orange");
        Assert.Null(Find<EnemieTowerScript>());
        player.OrangeSlimeCurrency = 3;
        Game.Command("press orange");
        var tower = Find<EnemieTowerScript>();
        Assert.Equal(new Vector3(1, -8, 0), tower.transform.position);
        Assert.All(Find<UIScript>().Butttons, b => Assert.False(b.activeSelf));
        Game.Command("move 2 -7");
        Game.Frame();
        Assert.Equal(new Vector3(2, -7, 0), tower.transform.position);
        Assert.False(tower.activated);
    }

    [Fact]
    public void PlacingNeedsAFreePlaceableAreaAndNoUI()
    {
        var player = Play();
        var ui = Find<UIScript>();
        player.BasicSlimeCurrency = 10;
        Game.Command("press basic");
        Game.Command("click 0 -8");
        var tower = Find<EnemieTowerScript>();
        var circle = tower.currentCircleRadius.GetComponent<SpriteRenderer>();
        Assert.Equal(new Color(1, 0, 0, 0.5f), circle.color);
        Game.Command("enter");
        // With the pointer over the UI this click places nothing, though the circle turns white
        // over the free area; the next click places the tower for 2 basic slime, and the price
        // rises to 4.
        Game.Command("click 11 4");
        Game.Command("leave");
        Assert.False(tower.activated);
        Assert.Equal(new Color(1, 1, 1, 0.5f), circle.color);
        Game.Command("click 11 4");
        Assert.True(tower.activated);
        Assert.Equal((8f, 4f), (player.BasicSlimeCurrency, ui.basicSlimeCost));
        Assert.True(GameObject.Find("basic"));
        Game.Command("press basic");
        Game.Command("click 11 4");
        var second = Engine.Active<EnemieTowerScript>().Last();
        Assert.False(second.activated);
        // A second tower over the same area stays unplaced, and a right click removes it without
        // charging.
        Game.Command("rclick 11 4");
        Assert.True(second == null);
        Assert.True(GameObject.Find("basic"));
        Assert.Equal(8, player.BasicSlimeCurrency);
    }

    [Fact]
    public void HudFollowsTheValuesAndThePointerOverTheUI()
    {
        var player = Play();
        var ui = Find<UIScript>();
        player.PurpleSlimeCurrency = 7;
        ui.orangeSlimeCost = 12;
        Game.Frame();
        Assert.Equal(("7", "12"), (player.PurpleSlimeCurrenyText.text, ui.orangeSlimeCostText.text));
        Place(player, "basic", Game.Corner(0, 11, 4));
        Game.Command("click 11 4");
        Game.Command("enter");
        Assert.True(ui.pointerOverUI);
        // While the pointer is over the UI, a click on empty ground leaves the tower panel open.
        Game.Command("click 0 -8");
        Assert.True(player.TowerUI.activeSelf);
        Game.Command("leave");
        Assert.False(ui.pointerOverUI);
    }
}
