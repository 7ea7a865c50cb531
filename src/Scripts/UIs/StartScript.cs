/*
 * Handles the main menu buttons. Start loads the scene named SampleScene, Exit quits the
 * application, and Credits swaps the credits button for the credits panel.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class StartScript : MonoBehaviour
{
    public GameObject CreditsTextBG;
    public GameObject CreditsButton;

    public void OnStartButtonClick()
    {
        SceneManager.LoadScene("SampleScene");
    }

    public void OnExitButtonClick()
    {
        Application.Quit();
    }

    public void OnCreditsButtonClick()
    {
        CreditsButton.SetActive(false);
        CreditsTextBG.SetActive(true);
    }
}
