/*
 * Builds each scene by creating its objects and components in code, and registers the builders by
 * scene name. Both menu names build the same one-object scene with a MenuScreensController. The
 * game scene makes its value assets and signals first, then the canvas with HUD, health bar, menu
 * and dialog box, the player and sword, three quest givers and four enemies. Last, it attaches the
 * SignalListeners that route each signal to its handlers. State is shared by reference: one asset
 * or signal object goes to every component that reads or raises it, so a change made through one
 * is seen by all.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Builds the game's scenes in code, wired as the scene files would wire them, and registers them
/// with the engine under the names that MenuScreensController loads.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        Engine.Scenes["MainMenuScene"] = Menu;
        Engine.Scenes["CreditsScene"] = Menu;
        Engine.Scenes["SampleScene"] = Game;
    }

    public static void Menu() => new GameObject("Menu").AddComponent<MenuScreensController>();

    public static void Game()
    {
        // Each asset is handed to several components below; for example, currentHealth goes to
        // both the player and the health bar, so a change made through one is read by the other.
        var currentHealth = Asset<IntValue>(a => a.initialValue = 10);
        var maxHealth = Asset<IntValue>(a => a.initialValue = 10);
        var damage = Asset<FloatValue>(a => a.initialValue = 1);
        var level = Asset<IntValue>(a => a.initialValue = 1);
        var xp = Asset<IntValue>(a => a.initialValue = 0);
        var thrust = Asset<FloatValue>(a => a.initialValue = 4);
        var enemyDamage = Asset<FloatValue>(a => a.initialValue = 1);
        var latestKilled = Asset<StringValue>(a => a.initialValue = "");
        var nextQuestId = Asset<IntValue>(a => a.initialValue = 0);
        var questValue = Asset<IntValue>(a => a.initialValue = 0);
        var questMessage = Asset<StringValue>(a => a.initialValue = "");
        // Each signal reaches handlers only through the SignalListeners added at the end of this
        // method.
        SignalSender healthSignal = Signal(), gameOver = Signal(), questSignal = Signal(), levelUp = Signal(),
            popUp = Signal(), enemyDeath = Signal(), enemyHit = Signal(), questComplete = Signal(), kingBoss = Signal();
        var flash = new Material { name = "flash" };

        var canvas = new GameObject("Canvas");
        var hud = canvas.AddComponent<QuestStatsHUDManager>();
        (hud.lvlText, hud.dmgText, hud.maxHealthText, hud.questText) = (UI<Text>(canvas, "Level"), UI<Text>(canvas, "Damage"), UI<Text>(canvas, "MaxHealth"), UI<Text>(canvas, "Quest"));
        (hud.lvl, hud.maxHealth, hud.damage, hud.quest, hud.currentQuestValue) = (level, maxHealth, damage, questMessage, questValue);
        var bar = canvas.AddComponent<SliderBarManager>();
        (bar.slider, bar.inputValue, bar.maxValue) = (UI<Slider>(canvas, "HealthBar"), currentHealth, maxHealth);
        var menu = canvas.AddComponent<MenuScreensController>();
        menu.gameOverText = UI<TextMeshProUGUI>(canvas, "GameOverScreen");
        // The game over screen is the text's own object, hidden at start, so showing the screen
        // shows the text.
        menu.gameOverScreen = menu.gameOverText.gameObject;
        menu.gameOverScreen.SetActive(false);
        // One dialog box serves every quest giver; each Dialog gets this same object and text.
        var dialogText = UI<TextMeshProUGUI>(canvas, "DialogBox");
        dialogText.gameObject.SetActive(false);

        var player = Place("Player", 8, -1, "Player");
        var controller = player.AddComponent<PlayerController>();
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<SpriteRenderer>().material = new Material { name = "player" };
        player.AddComponent<Animator>();
        player.AddComponent<AudioSource>();
        // Two circles: a solid one of radius .4 and a trigger of .5. The engine pairs two
        // colliders only when at least one is a trigger and their centres are no farther apart
        // than the sum of the radii. So the player's trigger touches an enemy's .5 circles within
        // 1.0.
        Collider(player, .4f, false);
        Collider(player, .5f, true);
        controller.walkingSpeed = 5;
        controller.sounds = new[] { new AudioClip { name = "attack" }, new AudioClip { name = "hurt" } };
        // The pop-up is placed at world (8, 0) and then parented, so it sits one unit above the
        // player and follows it.
        controller.popUp = Place("PopUp", 8, 0, parent: player);
        controller.popUp.SetActive(false);
        (controller.flashMaterial, controller.currentHealth, controller.maxHealth, controller.currentDamage) = (flash, currentHealth, maxHealth, damage);
        (controller.healthSignal, controller.gameOverSignal, controller.questSignal, controller.levelUpSignal) = (healthSignal, gameOver, questSignal, levelUp);
        (controller.latestKilledEnemyName, controller.currentLVL, controller.currentXP) = (latestKilled, level, xp);
        menu.player = controller;
        // The sword starts on the player's centre, and SwordAnimation moves and shows it. Its .5
        // trigger, carrying the player's damage asset, reaches an enemy 1.1 ahead, which the
        // player's own circles, reaching at most 1.0, do not.
        var sword = Place("Sword", 8, -1, parent: player);
        var swordHit = sword.AddComponent<Hit>();
        (swordHit.knockbackThrust, swordHit.knockbackTime, swordHit.damage) = (thrust, .2f, damage);
        Collider(sword, .5f, true);
        sword.SetActive(false);
        var swing = player.AddComponent<SwordAnimation>();
        (swing.player, swing.sword) = (controller, sword);

        // Every quest shares one progress value, one message asset and one completion signal, and
        // the HUD reads the same two value assets.
        Quest NewQuest(int id, string entity, int count, int reward) => new Quest
        {
            questId = id, currentQuestValue = questValue, currentQuestMessage = questMessage, questCompleteSignal = questComplete,
            requiredEntity = entity, requiredQuestValue = count, experienceReward = reward
        };
        // Each giver has a trigger of radius 1.5, so the player's .5 trigger overlaps it from a
        // distance of 2.0. All givers share the dialog box, the signals and nextQuestId.
        Dialog Giver(string name, float x, float y, Quest quest, params string[] pages)
        {
            var giver = Place(name, x, y);
            giver.AddComponent<AudioSource>().clip = new AudioClip { name = "dialog" };
            Collider(giver, 1.5f, true);
            var dialog = giver.AddComponent<Dialog>();
            (dialog.dialogContainer, dialog.dialogText, dialog.messages, dialog.quest) = (dialogText.gameObject, dialogText, pages, quest);
            (dialog.popUpSignal, dialog.questSignal, dialog.player, dialog.nextQuestId) = (popUp, questSignal, controller, nextQuestId);
            return dialog;
        }
        // Quest ids 0, 1 and 2 go to the three givers, and nextQuestId starts at 0. Stařec at (8,
        // .5) is 1.5 from the player's start, so its dialog is in reach at load.
        Giver("Stařec", 8, .5f, NewQuest(0, "NPC", 1, 50),
            "Vítej, poutníku!", "Kovář na východě pro tebe má práci.", "Promluv si s kovářem.");
        Giver("Kovář", 13, -1, NewQuest(1, "Log", 2, 100),
            "Dobře, že jdeš.", "Na jihu se probudila živá polena.", "Znič dvě polena (Log).");
        // Only this giver holds kingBoss, whose listener below activates the King.
        Giver("Čarodějka", 4, 1, NewQuest(2, "King", 1, 200),
            "Král Polen vylezl ze svého úkrytu.", "Zabij Krále (King).").kingBoss = kingBoss;

        var deathEffect = Place("DeathEffect", 0, 0);
        deathEffect.SetActive(false);
        // Enemies are tagged Enemy and carry a Hit trigger with the shared enemyDamage and
        // knockback assets. All move at speed 2 and have attackRadius .9.
        GameObject Enemy(string name, float x, float y, float health, float chaseRadius, bool patrols)
        {
            var enemy = Place(name, x, y, "Enemy");
            enemy.AddComponent<Rigidbody2D>();
            enemy.AddComponent<SpriteRenderer>().material = new Material { name = name };
            enemy.AddComponent<Animator>();
            Collider(enemy, .5f, false);
            Collider(enemy, .5f, true);
            var hit = enemy.AddComponent<Hit>();
            (hit.knockbackThrust, hit.knockbackTime, hit.damage) = (thrust, .2f, enemyDamage);
            var controller = enemy.AddComponent<EnemyController>();
            (controller.enemyName, controller.health, controller.moveSpeed, controller.chaseRadius, controller.attackRadius) = (name, health, 2, chaseRadius, .9f);
            (controller.meleeEnemy, controller.isEnemyPatroling, controller.deathEffect, controller.flashMaterial) = (true, patrols, deathEffect, flash);
            (controller.latestKilledEnemyName, controller.enemyDeathSignal, controller.enemyHitSignal) = (latestKilled, enemyDeath, enemyHit);
            return enemy;
        }
        // The Logs at (8, -7) and (11, -7) are at least 6 units from the player's start, beyond
        // their chase radius 3.
        Enemy("Log", 8, -7, 2, 3, false);
        Enemy("Log", 11, -7, 2, 3, false);
        // Only the Slime patrols, between points at (2, 4) and (6, 4); the points are plain
        // objects used for their transforms.
        Enemy("Slime", 2, 4, 2, 3, true).GetComponent<EnemyController>().patrolingPath =
            new[] { Place("PatrolPoint", 2, 4).transform, Place("PatrolPoint", 6, 4).transform };
        var king = Enemy("King", 1, 5, 4, 4, false);
        // The King is built inactive, so the engine neither starts nor updates it until kingBoss
        // fires.
        king.SetActive(false);

        // Each Listen adds a separate SignalListener holding one action, so healthSignal, for
        // example, reaches both the bar and the HUD.
        Listen(canvas, healthSignal, bar.UpdateValue);
        Listen(canvas, healthSignal, hud.updateValues);
        Listen(canvas, questSignal, hud.updateValues);
        Listen(canvas, levelUp, hud.updateValues);
        Listen(canvas, gameOver, menu.changeGameOverScreenState);
        Listen(canvas, kingBoss, () => king.SetActive(true));
        Listen(player, popUp, controller.updatePopUp);
        Listen(player, enemyDeath, controller.enemyKilled);
    }

    /// <summary>Loads a value asset as the engine does: its initial value, then OnAfterDeserialize.</summary>
    static T Asset<T>(Action<T> init) where T : ScriptableObject, ISerializationCallbackReceiver, new()
    {
        // init runs before OnAfterDeserialize, so the callback sees the configured initialValue;
        // the tests show it copying that value into runtimeValue, for example 10 for
        // currentHealth.
        var asset = ScriptableObject.CreateInstance<T>();
        init(asset);
        asset.OnAfterDeserialize();
        return asset;
    }

    static SignalSender Signal() => ScriptableObject.CreateInstance<SignalSender>();

    /// <summary>
    /// The parent is set before the position, so x and y are world coordinates, and a child's
    /// localPosition becomes its offset from the parent.
    /// </summary>
    static GameObject Place(string name, float x, float y, string tag = "Untagged", GameObject parent = null)
    {
        var obj = new GameObject(name) { tag = tag };
        obj.transform.SetParent(parent?.transform);
        obj.transform.position = new Vector3(x, y, 0);
        return obj;
    }

    static T UI<T>(GameObject canvas, string name) where T : Component, new() =>
        Place(name, 0, 0, parent: canvas).AddComponent<T>();

    static void Collider(GameObject obj, float radius, bool trigger)
    {
        var collider = obj.AddComponent<Collider2D>();
        (collider.radius, collider.isTrigger) = (radius, trigger);
    }

    /// <summary>
    /// Each call adds a new SignalListener with its own UnityEvent, so one object can hold
    /// listeners for several signals.
    /// </summary>
    static void Listen(GameObject obj, SignalSender signal, UnityAction action)
    {
        var listener = obj.AddComponent<SignalListener>();
        (listener.signal, listener.signalEvent) = (signal, new UnityEvent());
        listener.signalEvent.AddListener(action);
    }
}

/// <summary>Stands in for the player's attack animation: shows the sword a little ahead of the
/// player, in the direction it faces, while the player attacks.</summary>
public class SwordAnimation : MonoBehaviour
{
    public PlayerController player;
    public GameObject sword;

    /// <summary>
    /// Each frame, the sword is placed .8 along the facing that the player's animator holds: moveX
    /// 0 and moveY 1 put it at local (0, .8). It is active only while the player is in the attack
    /// state.
    /// </summary>
    void Update()
    {
        var animator = player.GetComponent<Animator>();
        sword.transform.localPosition = new Vector3(animator.GetFloat("moveX"), animator.GetFloat("moveY"), 0) * .8f;
        sword.SetActive(player.currentState == PlayerState.attack);
    }
}
