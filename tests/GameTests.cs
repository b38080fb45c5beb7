/*
 * Plays the game scenes through the same engine calls as the console example. Load registers and
 * loads a scene, resets the quit flag, runs one frame so behaviours start, and keeps the player.
 * Play releases all keys, then holds a set for some frames. Helpers move enemies relative to the
 * player, and assertions read positions, states, value assets and UI text. The tests share
 * Engine's static state, so parallel runs are turned off.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test plays through the scenes that the example builds, driven by held keys as the
/// example drives them; the results are read off the scene's objects and value assets.</summary>
public class GameTests
{
    PlayerController player;

    void Load(string scene)
    {
        Scenes.Register();
        Engine.QuitCalled = false;
        SceneManager.LoadScene(scene);
        Engine.Frame();
        player = GameObject.FindWithTag("Player")?.GetComponent<PlayerController>();
    }

    static void Play(int frames, params string[] keys)
    {
        Engine.Release();
        for (int i = 0; i < frames; i++) Engine.Frame(keys);
    }

    /// <summary>
    /// Unlike Program's Find, First throws when no object has the component, so the test fails at
    /// once.
    /// </summary>
    static T Find<T>() => Engine.Objects.Select(o => o.GetComponent<T>()).First(c => c != null);

    /// <summary>The first enemy of that name, an active one if there is one.</summary>
    static EnemyController Enemy(string name) => Engine.Objects.Select(o => o.GetComponent<EnemyController>())
        .Where(e => e != null && e.enemyName == name).OrderBy(e => !e.gameObject.activeSelf).First();

    static Dialog Giver(string name) => GameObject.Find(name).GetComponent<Dialog>();

    QuestStatsHUDManager Hud => Find<QuestStatsHUDManager>();

    /// <summary>
    /// Moves the component's object to the player's position plus an offset; Put(enemy, 0, -.95f)
    /// sets it .95 below, inside the 1.0 at which two .5 circles meet.
    /// </summary>
    void Put(Component c, float dx, float dy) => c.transform.position = player.transform.position + new Vector3(dx, dy, 0);

    void Teleport(float x, float y) => player.GetComponent<Rigidbody2D>().position = new Vector2(x, y);

    /// <summary>Swings the sword at an enemy just ahead of the player, until the swing is over.</summary>
    void Slash(EnemyController enemy)
    {
        var animator = player.GetComponent<Animator>();
        // The enemy goes 1.1 along the facing. The sword then sits .8 along it, .3 from the enemy,
        // so their .5 circles overlap, while the player's circles, reaching at most 1.0, do not.
        // Thirty idle frames (.6 s) let the swing and the hit finish.
        Put(enemy, animator.GetFloat("moveX") * 1.1f, animator.GetFloat("moveY") * 1.1f);
        Play(1, "attack");
        Play(30);
    }

    [Fact]
    public void SignalsReachEnabledListenersWithoutSkipping()
    {
        Load("MainMenuScene");
        var signal = ScriptableObject.CreateInstance<SignalSender>();
        int calls = 0;
        SignalListener Listener(UnityAction action)
        {
            var listener = new GameObject("Listener").AddComponent<SignalListener>();
            (listener.signal, listener.signalEvent) = (signal, new UnityEvent());
            listener.signalEvent.AddListener(action);
            return listener;
        }
        SignalListener leaving = null;
        // This listener disables its own object while handling the first Raise; the next listener
        // must still be called, and this one must be left out of the second Raise.
        leaving = Listener(() => { calls += 10; leaving.gameObject.SetActive(false); });
        Listener(() => calls += 1);
        // Disabled before any frame, this listener is never started, since the engine starts only
        // active behaviours.
        Listener(() => calls += 100).gameObject.SetActive(false);
        Engine.Frame();

        signal.Raise();
        signal.Raise();

        // The first Raise gives 10 + 1 and the second gives only 1, so 12.
        Assert.Equal(12, calls);
    }

    [Fact]
    public void MenusLoadScenesAndQuit()
    {
        Load("MainMenuScene");
        Find<MenuScreensController>().NewGame();
        Assert.Equal("SampleScene", Engine.Scene);
        Find<MenuScreensController>().BackToMainMenu();
        Find<MenuScreensController>().Credits();
        Assert.Equal("CreditsScene", Engine.Scene);
        Find<MenuScreensController>().BackToMainMenu();
        Assert.Equal("MainMenuScene", Engine.Scene);
        Find<MenuScreensController>().QuitToDesktop();
        Assert.True(Engine.QuitCalled);

        Load("SampleScene");
        // Load has reset QuitCalled, so the escape press alone must set it.
        Play(1, "escape");
        Assert.True(Engine.QuitCalled);
    }

    [Fact]
    public void WalkingMovesAtWalkingSpeedAndSetsFacing()
    {
        Load("SampleScene");
        // Right after loading, the player's state doesn't let it walk, so the position stays put;
        // setting idle below lets it walk.
        Play(10, "right");
        Assert.Equal(new Vector3(8, -1, 0), player.transform.position);

        player.currentState = PlayerState.idle;
        Play(10, "right");
        // 10 frames of .02 s at walkingSpeed 5 cover 1 unit: x goes from 8 to 9.
        Assert.Equal(9, player.transform.position.x, 3);
        Play(10, "up", "left");
        // Up and left together also cover exactly 1 unit, so the diagonal is normalized, and the
        // facing floats become (-1, 1).
        Assert.Equal(1, Vector3.Distance(new Vector3(9, -1, 0), player.transform.position), 3);
        Assert.Equal(-1, player.GetComponent<Animator>().GetFloat("moveX"));
        Assert.Equal(1, player.GetComponent<Animator>().GetFloat("moveY"));

        float x = player.transform.position.x;
        // Twenty frames of .01 s must still cover 1 unit, so movement follows deltaTime, not frame
        // count; finally restores 0.02 for later tests.
        Time.deltaTime = .01f;
        try { Play(20, "right"); }
        finally { Time.deltaTime = Time.fixedDeltaTime; }
        Assert.Equal(x + 1, player.transform.position.x, 3);
    }

    [Fact]
    public void SwordHitsKnocksBackFlashesStaggersAndDamages()
    {
        Load("SampleScene");
        player.currentState = PlayerState.idle;
        var log = Enemy("Log");
        // 1.1 above the player is beyond its own circles, which reach at most 1.0, so only the
        // swung sword reaches the log.
        Put(log, 0, 1.1f);

        Play(1, "attack");
        Assert.Equal(PlayerState.attack, player.currentState);
        Play(1);
        // Sword damage 1 takes the log from 2 health to 1.
        Assert.Equal(1, log.health);
        Assert.Equal(EnemyState.stagger, log.currentState);
        Assert.Equal("flash", log.GetComponent<SpriteRenderer>().material.name);
        Assert.True(log.GetComponent<Rigidbody2D>().velocity.y > 0);

        // 25 more frames (.5 s) end the swing and the .2 s knockback, and the log's material goes
        // back to its own.
        Play(25);
        Assert.Equal(PlayerState.walk, player.currentState);
        Assert.Equal(Vector2.zero, log.GetComponent<Rigidbody2D>().velocity);
        Assert.Equal("Log", log.GetComponent<SpriteRenderer>().material.name);
    }

    [Fact]
    public void EnemiesSleepPatrolChaseAndAttack()
    {
        Load("SampleScene");
        var log = Enemy("Log");
        var slime = Enemy("Slime");
        // The Log is 6 units from the player, beyond chase radius 3, so it stays asleep in place
        // while the Slime patrols toward x 6.
        Play(98);
        Assert.Equal(new Vector3(8, -7, 0), log.transform.position);
        Assert.False(log.GetComponent<Animator>().GetBool("wakeUp"));
        Assert.True(slime.transform.position.x > 5.9f);
        Play(10);
        Assert.Equal(5.56f, slime.transform.position.x, 2);

        // Now 2.5 below the player, within chase radius 3: five frames at speed 2 move it .2, from
        // -3.5 to -3.3.
        Put(log, 0, -2.5f);
        Play(5);
        Assert.Equal(-3.3f, log.transform.position.y, 3);
        Assert.Equal(EnemyState.walk, log.currentState);

        // .92 to the side lies just beyond attackRadius .9, yet one frame later the log is
        // attacking.
        Put(log, .92f, 0);
        Play(1);
        Assert.Equal(EnemyState.attack, log.currentState);
    }

    [Fact]
    public void TouchingEnemyHurtsPlayerAndTheHealthBarFollows()
    {
        Load("SampleScene");
        // .95 below is within 1.0, where the log's .5 trigger meets the player's .5 circle.
        // enemyDamage 1 takes health from 10 to 9, and the bar follows through healthSignal.
        Put(Enemy("Log"), 0, -.95f);
        Play(1);

        Assert.Equal(9, player.currentHealth.runtimeValue);
        Assert.Equal(9, Find<SliderBarManager>().slider.value);
        Assert.Equal(PlayerState.stagger, player.currentState);
        Assert.Equal("flash", player.GetComponent<SpriteRenderer>().material.name);
        Assert.True(player.GetComponent<Rigidbody2D>().velocity.y > 0);

        // 12 frames are .24 s, past the .2 s knockback time.
        Play(12);
        Assert.Equal(PlayerState.idle, player.currentState);
        Assert.Equal(Vector2.zero, player.GetComponent<Rigidbody2D>().velocity);
    }

    [Fact]
    public void KillingLeavesAnEffectAndGivesXpAndLevels()
    {
        Load("SampleScene");
        player.currentState = PlayerState.idle;
        var log = Enemy("Log");
        log.health = 1;
        // A log with 1 health dies to one slash and gives 10 XP; the single DeathEffect is shown
        // and is gone again within 20 frames (.4 s).
        Slash(log);
        Assert.False(log.gameObject.activeSelf);
        Assert.Equal(10, player.currentXP.runtimeValue);
        Assert.Contains(Engine.Objects, o => o.activeSelf && o.name == "DeathEffect");
        Play(20);
        Assert.DoesNotContain(Engine.Objects, o => o.activeSelf && o.name == "DeathEffect");

        player.currentXP.runtimeValue = 95;
        player.currentHealth.runtimeValue = 5;
        var other = Enemy("Log");
        other.health = 1;
        Slash(other);
        // 95 + 10 = 105 XP gives one level with 5 left. At this level, max health rises from 10 to
        // 11 and health refills to 11, while damage stays 1.
        Assert.Equal((2, 5, 11, 11), (player.currentLVL.runtimeValue, player.currentXP.runtimeValue, player.maxHealth.runtimeValue, player.currentHealth.runtimeValue));
        Assert.Equal(("LVL 2", "DMG: 1", "11"), (Hud.lvlText.text, Hud.dmgText.text, Hud.maxHealthText.text));
    }

    [Fact]
    public void TalkingShowsPagesInOrderAndHandsOutTheQuest()
    {
        Load("SampleScene");
        Assert.True(player.popUp.activeSelf);
        var box = Giver("Stařec").dialogText;
        foreach (var page in Giver("Stařec").messages)
        {
            Play(1, "e");
            Assert.Equal(page, box.text);
            Assert.True(box.gameObject.activeSelf);
        }
        Play(1, "e");

        Assert.False(box.gameObject.activeSelf);
        Assert.False(player.popUp.activeSelf);
        Assert.Equal(PlayerState.idle, player.currentState);
        Assert.Equal(" - Promluv si s kovářem.", Hud.questText.text);
        Play(32, "right");
        Assert.True(player.popUp.activeSelf);
    }

    [Fact]
    public void QuestsAreCompletedByTalkingKillingAndKillingTheKing()
    {
        Load("SampleScene");
        // Three pages and a closing press at Stařec give quest 0. Then 32 frames to the right (3.2
        // units) bring the player within 2.0 of Kovář, and one press there completes the quest for
        // 50 XP.
        for (int i = 0; i < 4; i++) Play(1, "e");
        Play(32, "right");
        Play(1, "e");
        Assert.Null(player.quest);
        Assert.Equal(50, player.currentXP.runtimeValue);
        // Four more presses read Kovář's pages and take quest 1, which asks for two Logs.
        for (int i = 0; i < 4; i++) Play(1, "e");
        Assert.Equal("Log", player.quest.requiredEntity);

        Enemy("Log").health = 1;
        Slash(Enemy("Log"));
        Assert.Equal(" - Znič dvě polena (Log).\n - Aktuální postup: 1", Hud.questText.text);
        Enemy("Log").health = 1;
        Slash(Enemy("Log"));
        Assert.Null(player.quest);
        // The second Log completes quest 1, which clears the quest text; the player reaches level
        // 2 with 50 XP left.
        Assert.Equal((2, 50, ""), (player.currentLVL.runtimeValue, player.currentXP.runtimeValue, Hud.questText.text));

        // (4, -.5) is 1.5 from Čarodějka at (4, 1), within the 2.0 reach, and her two pages plus a
        // closing press raise kingBoss.
        Teleport(4, -.5f);
        for (int i = 0; i < 3; i++) Play(1, "e");
        var king = Enemy("King");
        Assert.True(king.gameObject.activeSelf);
        // One frame lets the newly active King start before it is slashed.
        Play(1);
        king.health = 1;
        Slash(king);
        var menu = Find<MenuScreensController>();
        Assert.True(menu.gameOverScreen.activeSelf);
        Assert.Equal("Hra byla úspěšně dokončena!", menu.gameOverText.text);
    }

    [Fact]
    public void DeathFreezesThePlayerAndRespawnBringsItBack()
    {
        Load("SampleScene");
        player.currentState = PlayerState.idle;
        player.currentHealth.runtimeValue = 1;
        Put(Enemy("Log"), 0, -.95f);
        Play(1);
        var menu = Find<MenuScreensController>();
        Assert.True(menu.gameOverScreen.activeSelf);
        Assert.Equal("Zemřel jsi!", menu.gameOverText.text);
        var at = player.transform.position;
        // With health at 0, thirty frames of held attack and right neither move the player nor end
        // its stagger.
        Play(30, "attack", "right");
        Assert.Equal(at, player.transform.position);
        Assert.Equal(PlayerState.stagger, player.currentState);

        // The log is disabled so it cannot hit the respawned player.
        Enemy("Log").gameObject.SetActive(false);
        menu.respawnPlayer();
        Play(10);
        Assert.Equal(new Vector3(8, -1, 0), player.transform.position);
        Assert.Equal(10, player.currentHealth.runtimeValue);
        Assert.False(menu.gameOverScreen.activeSelf);
    }

    [Fact]
    public void XpKeepsTheRemainderAndLevelsAlternateHealthAndDamage()
    {
        Load("SampleScene");
        player.currentXP.runtimeValue = 80;
        player.giveXP(250);
        // 80 + 250 = 330 XP gives three levels, 1 to 4, with 30 left, as with 100 XP per level.
        Assert.Equal((4, 30), (player.currentLVL.runtimeValue, player.currentXP.runtimeValue));

        (player.maxHealth.runtimeValue, player.currentDamage.runtimeValue) = (10, 2);
        // Two calls in a row raise damage by 1 first, then max health by 1.
        player.improveStats(1);
        Assert.Equal((10, 3f), (player.maxHealth.runtimeValue, player.currentDamage.runtimeValue));
        player.improveStats(1);
        Assert.Equal((11, 3f), (player.maxHealth.runtimeValue, player.currentDamage.runtimeValue));
    }

    [Fact]
    public void KillQuestCountsOnlyItsOwnEnemy()
    {
        Load("SampleScene");
        player.quest = Giver("Kovář").quest;
        // Only "Log" matches the quest's entity, case included, so the count reaches 1 of the 2
        // needed and no XP is given yet.
        foreach (var name in new[] { "log", "Slime", "Log" })
        {
            player.latestKilledEnemyName.runtimeValue = name;
            player.enemyKilled();
        }
        Assert.Equal(1, player.quest.currentQuestValue.runtimeValue);
        Assert.Equal(0, player.currentXP.runtimeValue);
    }

    [Fact]
    public void DialogAnswersOnlyInReachAndInTurn()
    {
        Load("SampleScene");
        // (8, -4) is 4.5 from Stařec, out of reach; the empty frame first lets the trigger exit
        // register.
        Teleport(8, -4);
        Play(1);
        Play(1, "e");
        Assert.False(Giver("Stařec").dialogContainer.activeSelf);

        // Kovář is only 1 away, yet with no quest taken he shows no pop-up and opens no dialog.
        Teleport(12, -1);
        Play(1);
        Play(1, "e");
        Assert.False(player.popUp.activeSelf);
        Assert.False(Giver("Kovář").dialogContainer.activeSelf);
    }

    [Fact]
    public void HitSparesEnemiesAndStaggeredPlayersAndTruncatesDamage()
    {
        Load("SampleScene");
        var log = Enemy("Log");
        // Last finds the second Log, placed .5 from the first so that the two enemies' triggers
        // overlap.
        var other = Engine.Objects.Select(o => o.GetComponent<EnemyController>()).Last(e => e != null && e.enemyName == "Log");
        other.transform.position = log.transform.position + new Vector3(.5f, 0, 0);
        player.currentState = PlayerState.stagger;
        Put(Enemy("Slime"), 0, -.95f);
        Play(1);
        // Enemies touching enemies take no damage or knockback, and the staggered player takes
        // none from the Slime.
        Assert.Equal((2, 2), (log.health, other.health));
        Assert.Equal(Vector2.zero, log.GetComponent<Rigidbody2D>().velocity);
        Assert.Equal(10, player.currentHealth.runtimeValue);

        Load("SampleScene");
        // 2.9 damage takes health from 10 to 8, so the damage is truncated to 2.
        Enemy("Log").GetComponent<Hit>().damage.runtimeValue = 2.9f;
        Put(Enemy("Log"), 0, -.95f);
        Play(1);
        Assert.Equal(8, player.currentHealth.runtimeValue);
    }

    [Fact]
    public void HudSliderAndGameOverScreenHandleMissingValues()
    {
        Load("SampleScene");
        Hud.quest.runtimeValue = "Úkol";
        Hud.updateValues();
        Assert.Equal(" - Úkol", Hud.questText.text);
        Hud.quest.runtimeValue = "";
        Hud.currentQuestValue.runtimeValue = 3;
        Hud.updateValues();
        // An empty quest message clears the text even with progress 3.
        Assert.Equal("", Hud.questText.text);

        var bar = Find<SliderBarManager>();
        (bar.maxValue, bar.slider.maxValue) = (null, 20);
        bar.UpdateValue();
        Assert.Equal((20f, 10f), (bar.slider.maxValue, bar.slider.value));

        Load("MainMenuScene");
        // With no player in the menu scene, the call must neither fail nor load a scene.
        Find<MenuScreensController>().changeGameOverScreenState();
        Assert.Equal("MainMenuScene", Engine.Scene);
    }

    [Fact]
    public void ValueAssetsTakeTheirInitialValuesOnLoad()
    {
        var number = new IntValue { initialValue = 3, runtimeValue = 9 };
        var fraction = new FloatValue { initialValue = 1.5f, runtimeValue = 9 };
        var text = new StringValue { initialValue = "a", runtimeValue = "b" };
        // OnAfterDeserialize replaces each runtimeValue with its initialValue.
        number.OnAfterDeserialize();
        fraction.OnAfterDeserialize();
        text.OnAfterDeserialize();
        Assert.Equal((3, 1.5f, "a"), (number.runtimeValue, fraction.runtimeValue, text.runtimeValue));
    }
}
