/*
 * Menu button handlers that load scenes by name or quit the application, plus a game-over panel
 * whose message depends on the player's health.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class MenuScreensController : MonoBehaviour
{
    public GameObject gameOverScreen;
    public PlayerController player;
    public TextMeshProUGUI gameOverText;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void NewGame () {
        SceneManager.LoadScene("SampleScene");
    }

    public void Credits() {
        SceneManager.LoadScene("CreditsScene");
    }

    public void QuitToDesktop () {
        Application.Quit();
    }

    public void BackToMainMenu() {
        SceneManager.LoadScene("MainMenuScene");
    }

    /// <summary>
    /// This does nothing unless all three references are set. The same call both shows and hides
    /// the panel: it flips the current visibility after setting the message.
    /// </summary>
    public void changeGameOverScreenState() {
        if (gameOverScreen != null && player != null && gameOverText != null) {
            if (player.currentHealth.runtimeValue <= 0) {
                gameOverText.text = "Zemřel jsi!";
            }
            else {
                gameOverText.text = "Hra byla úspěšně dokončena!";
            }
            gameOverScreen.SetActive(!gameOverScreen.activeInHierarchy);
        }
    }

    /// <summary>
    /// Respawns the player first, then toggles the panel, which hides it when it is currently
    /// shown.
    /// </summary>
    public void respawnPlayer() {
        if (player != null) {
            player.respawn();
            changeGameOverScreenState();
        }
    }
}
