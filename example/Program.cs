/*
 * Drives the game from the console. Each input line either calls a parameterless menu method by
 * name or holds a set of keys for some frames. After each accepted line, Print reports the scene,
 * the player, its HUD and every active enemy. The first scene is loaded and run for one frame
 * before the first prompt, so its behaviours have started. The loop ends at end of input or as
 * soon as a quit sets Engine.QuitCalled, and no frame or print follows a quit.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

// Plays the game's scenes from typed lines: "[N] key key ..." holds keys for N frames,
// "click NAME" presses a menu button. After each line it prints what the screen would show.
string[] keys = { "left", "right", "up", "down", "attack", "e", "escape" };
const string usage = "usage: [N] [left|right|up|down|attack|e|escape ...]  or  click NewGame|Credits|BackToMainMenu|QuitToDesktop|respawnPlayer";

Scenes.Register();
SceneManager.LoadScene("MainMenuScene");
Engine.Frame();
Print();
string line;
while (!Engine.QuitCalled && (line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 2 && words[0] == "click")
    {
        // DeclaredOnly keeps out inherited methods such as ToString, so only
        // MenuScreensController's own public instance methods can be clicked, and one that takes
        // parameters is refused.
        var button = typeof(MenuScreensController).GetMethod(words[1], BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
        if (button == null || button.GetParameters().Length > 0)
        {
            Console.WriteLine(usage);
            continue;
        }
        button.Invoke(Find<MenuScreensController>(), null);
        if (!Engine.QuitCalled) Engine.Frame();
    }
    else
    {
        int frames = 1;
        // TryParse leaves frames at 0 when the first word is not a number, hence the reset below:
        // "left up" runs 1 frame with both keys, "3" runs 3 frames with none, and "0 e" is
        // refused.
        bool counted = words.Length > 0 && int.TryParse(words[0], out frames);
        var held = words.Skip(counted ? 1 : 0).ToArray();
        if (!counted) frames = 1;
        if (frames < 1 || held.Any(k => !keys.Contains(k)))
        {
            Console.WriteLine(usage);
            continue;
        }
        // Releasing first makes keys held on the previous line count as new presses again, so two
        // lines of "e" give two presses.
        Engine.Release();
        for (int i = 0; i < frames && !Engine.QuitCalled; i++) Engine.Frame(held);
    }
    if (!Engine.QuitCalled) Print();
}

// Searches inactive objects too and gives null when no object has the component.
static T Find<T>() => Engine.Objects.Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);

static string At(Component c) => $"({c.transform.position.x:0.00}, {c.transform.position.y:0.00})";

static void Print()
{
    Console.WriteLine($"[{Engine.Scene}]");
    var player = GameObject.FindWithTag("Player")?.GetComponent<PlayerController>();
    // Menu scenes have no Player-tagged object, so only the scene name is printed there.
    if (player == null) return;
    var hud = Find<QuestStatsHUDManager>();
    var bar = Find<SliderBarManager>().slider;
    var dialog = Find<Dialog>();
    var menu = Find<MenuScreensController>();
    Console.WriteLine($"Player {At(player)} {player.currentState}, health bar {bar.value}/{bar.maxValue}");
    Console.WriteLine($"HUD: {hud.lvlText.text} | {hud.dmgText.text} | max health {hud.maxHealthText.text} | quest:{hud.questText.text}");
    if (player.popUp.activeSelf) Console.WriteLine("Pop-up: E");
    if (dialog.dialogContainer.activeSelf) Console.WriteLine("Dialog: " + dialog.dialogText.text);
    if (menu.gameOverScreen.activeSelf) Console.WriteLine("Game over screen: " + menu.gameOverText.text);
    foreach (var o in Engine.Objects.Where(o => o.activeInHierarchy))
    {
        var enemy = o.GetComponent<EnemyController>();
        if (enemy != null) Console.WriteLine($"Enemy {enemy.enemyName} {At(enemy)} health {enemy.health} {enemy.currentState}{(enemy.GetComponent<Animator>().GetBool("wakeUp") ? "" : ", asleep")}");
        else if (o.name == "DeathEffect") Console.WriteLine($"Death effect {At(o.transform)}");
    }
}
