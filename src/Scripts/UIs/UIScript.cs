/*
 * Holds the current price of each of the three tower types, plus the pointerOverUI flag that
 * PlayerScript and EnemieTowerScript check before reacting to clicks. Each spawn method creates an
 * unactivated tower under the cursor only if the player can afford it; the currency is spent
 * later, when EnemieTowerScript places it. Spawning hides the build buttons until ShowUIButtons
 * restores them.
 */
using UnityEngine;
using TMPro;

public class UIScript : MonoBehaviour
{
    public GameObject BasicEnemieTower;
    public GameObject purpleEnemieTower;
    public GameObject orangeEnemieTower;

    /// <summary>
    /// EnemieTowerScript doubles these after each placement.
    /// </summary>
    public float basicSlimeCost = 2;
    public float purpleSlimeCost = 3;
    public float orangeSlimeCost = 3;

    /// <summary>
    /// This is set and cleared only by PointerEnter and PointerExit.
    /// </summary>
    public bool pointerOverUI;

    public PlayerScript playerScript;

    public GameObject[] Butttons;

    public TextMeshProUGUI basicSlimeCostText;
    public TextMeshProUGUI purpleSlimeCostText;
    public TextMeshProUGUI orangeSlimeCostText;

    public TowerScreenScript towerScreenScript;

    void Start()
    {
        towerScreenScript = FindObjectOfType<TowerScreenScript>();
    }

    void Update()
    {
        basicSlimeCostText.text = basicSlimeCost.ToString("n0");
        purpleSlimeCostText.text = purpleSlimeCost.ToString("n0");
        orangeSlimeCostText.text = orangeSlimeCost.ToString("n0");
    }

    public void SpawnBasicEnemyTower()
    {
        if (playerScript.BasicSlimeCurrency >= basicSlimeCost)
        {
            // Affordability is checked against the price only. Nothing is deducted here.
            Instantiate(BasicEnemieTower, Camera.main.ScreenToWorldPoint(Input.mousePosition), Quaternion.identity);
            DestroyRadiusCircle();
        }     
    }

    public void SpawnPurpleEnemyTower()
    {
        if(playerScript.PurpleSlimeCurrency >= purpleSlimeCost)
        {
            Instantiate(purpleEnemieTower, Camera.main.ScreenToWorldPoint(Input.mousePosition), Quaternion.identity);
            DestroyRadiusCircle();
        }
    }

    public void SpawnOrangeEnemyTower()
    {
        if (playerScript.OrangeSlimeCurrency >= orangeSlimeCost)
        {
            Instantiate(orangeEnemieTower, Camera.main.ScreenToWorldPoint(Input.mousePosition), Quaternion.identity);
            DestroyRadiusCircle();
        }
    }

    public void PointerEnter()
    {
        pointerOverUI = true;
    }

    public void PointerExit()
    {
        pointerOverUI = false;
    }

    private void DestroyRadiusCircle()
    {
        if (playerScript.currentRadiusCirlce != null)
        {
            Destroy(playerScript.currentRadiusCirlce);
        }

        foreach (var item in Butttons)
        {
            item.SetActive(false);
        }

        // Resetting b makes the next ButtonPressed set it to true and play TowerScreenIn.
        towerScreenScript.b = false;
    }

    public void ShowUIButtons()
    {
        foreach (var item in Butttons)
        {
            item.SetActive(true);
        }
    }
}
