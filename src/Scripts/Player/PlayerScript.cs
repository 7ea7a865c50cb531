/*
 * Handles player input and the slime currencies. Each frame it refreshes the currency texts. A
 * left click on an enemy deals 5 damage and shows a floating number. A left click on a tower opens
 * the tower panel, marks the tower as selected and draws its range circle. A click elsewhere, off
 * the UI, closes the panel. Killed enemies credit one unit of their type through
 * AddToEnemieTowers. UpgradeTower spends currency on the selected tower.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PlayerScript : MonoBehaviour
{
    // >>>> Damage Text [prefab]
    public GameObject DamageTextPrefab;

    // >>>> Enemie Tower [prefab]
    public GameObject EnemieTowerPrefab;


    // >>>> Enemie Towers [list]
    public List<GameObject> EnemieTowers;


    // >>>> Tower UI
    public GameObject TowerUI;
    // >>>> selected Tower
    public GameObject selectedTower;

    // ^^^^ Values
    public GameObject TowerUIDamageText;
    public GameObject TowerUICostText;

    // ^^^^ Icon for Currency
    public Image TowerUICurrency;

    // >>>> Currency Texts
    public TextMeshProUGUI BasicSlimeCurrenyText;
    public TextMeshProUGUI PurpleSlimeCurrenyText;
    public TextMeshProUGUI OrangeSlimeCurrenyText;

    // ^^^^ Currency Images
    public Sprite basicCurrencyImage;
    public Sprite purpleCurrencyImage;
    public Sprite orangeCurrencyImage;

    // ^^^^ Player Currency
    public float BasicSlimeCurrency;
    public float PurpleSlimeCurrency;
    public float OrangeSlimeCurrency;

    // ^^^ Circle to show Towerradius
    public GameObject towerRadiusCirclePrefab;
    public GameObject currentRadiusCirlce;

    void Start()
    {

    }

    void Update()
    {
        BasicSlimeCurrenyText.text = BasicSlimeCurrency.ToString("n0");
        PurpleSlimeCurrenyText.text = PurpleSlimeCurrency.ToString("n0");
        OrangeSlimeCurrenyText.text = OrangeSlimeCurrency.ToString("n0");

        if (Input.GetMouseButtonDown(0))
        {
            Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // The ray is cast along z from the cursor, so it hits whatever enemy or tower lies
            // under it.
            RaycastHit2D hit = Physics2D.Raycast(mousePos, Vector3.forward, 1000f, LayerMask.GetMask("Enemies", "Towers"));

            if (hit)
            {
                // >>>> Enemie
                if (hit.transform.tag == "Enemie")
                {
                    GameObject DamageTextPrefabInstance = Instantiate(DamageTextPrefab, transform.position, Quaternion.identity);

                    // Parenting to the enemy makes the number follow it and vanish with it.
                    // DamageTextScript destroys it after half a second anyway.
                    DamageTextPrefabInstance.transform.parent = hit.transform;

                    DamageTextPrefabInstance.transform.position = hit.transform.position;
                    DamageTextPrefabInstance.transform.localPosition = Vector3.zero;
                    DamageTextPrefabInstance.GetComponentInChildren<TextMeshProUGUI>().text = 5.ToString(); // >>> Player Damage

                    // The damage value here must stay equal to the text shown above.
                    hit.transform.GetComponent<EnemieScript>().hp -= 5; // >>> Player Damage
                }

                // >>>> Enemie Tower
                if (hit.transform.tag == "Tower")
                {
                    TowerUI.SetActive(true);
                    TowerUIDamageText.GetComponent<TextMeshProUGUI>().text = "Damage: " + hit.transform.GetComponent<EnemieTowerScript>().damage.ToString();
                    TowerUICostText.GetComponent<TextMeshProUGUI>().text = hit.transform.GetComponent<EnemieTowerScript>().cost.ToString("n0");

                    // The previously selected tower is shrunk back before the new one is enlarged,
                    // so only one tower looks selected.
                    if (selectedTower != null)
                        selectedTower.transform.localScale = new Vector3(1, 1, 1);

                    selectedTower = hit.transform.gameObject;

                    EnemieTowerScript towerScript = hit.transform.GetComponent<EnemieTowerScript>();

                    if (towerScript.type == "Basic")
                        TowerUICurrency.sprite = basicCurrencyImage;

                    if (towerScript.type == "Purple")
                        TowerUICurrency.sprite = purpleCurrencyImage;

                    if (towerScript.type == "Orange")
                        TowerUICurrency.sprite = orangeCurrencyImage;

                    // Only one range circle exists at a time; the old one is removed before the
                    // new one is made.
                    if (currentRadiusCirlce != null)
                        Destroy(currentRadiusCirlce);

                    currentRadiusCirlce = Instantiate(towerRadiusCirclePrefab, hit.transform.position, Quaternion.identity);
                    currentRadiusCirlce.transform.localScale = new Vector3(towerScript.range * 2, towerScript.range * 2, towerScript.range * 2);

                    selectedTower.transform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
                    // The return keeps a tower click from reaching the deselect block below. An
                    // enemy click has no return, so it also closes the panel when the pointer is
                    // not over UI.
                    return;
                }

                // >>>> Nothing
                if (!FindObjectOfType<UIScript>().pointerOverUI)
                {
                    TowerUI.SetActive(false);

                    // selectedTower keeps its reference here; only the circle and the scale are
                    // reset.
                    if (selectedTower != null)
                    {
                        Destroy(currentRadiusCirlce);
                        selectedTower.transform.localScale = new Vector3(1, 1, 1);
                    }
                }
            }

            else // KA WAS ANDERES
            {
                if (!FindObjectOfType<UIScript>().pointerOverUI)
                {
                    TowerUI.SetActive(false);

                    if (selectedTower != null)
                    {
                        Destroy(currentRadiusCirlce);
                        selectedTower.transform.localScale = new Vector3(1, 1, 1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unknown type strings give nothing.
    /// </summary>
    public void AddToEnemieTowers(string type)
    {
        if (type == "Basic")
            BasicSlimeCurrency++;

        if (type == "Purple")
            PurpleSlimeCurrency++;

        if (type == "Orange")
            OrangeSlimeCurrency++;
    }

    /// <summary>
    /// selectedTower must be set, since it is dereferenced directly. The type chooses which
    /// currency is checked and spent. For example, a Basic tower with damage 1, minDamage 1 and
    /// cost 1, with 3 Basic currency, ends with damage 2, cost 2 and 2 currency left. Only one
    /// block can match a tower's type.
    /// </summary>
    public void UpgradeTower()
    {
        if (selectedTower.transform.GetComponent<EnemieTowerScript>().type == "Basic" && BasicSlimeCurrency >= selectedTower.GetComponent<EnemieTowerScript>().cost)
        {
            BasicSlimeCurrency -= selectedTower.GetComponent<EnemieTowerScript>().cost;
            selectedTower.GetComponent<EnemieTowerScript>().damage += selectedTower.GetComponent<EnemieTowerScript>().minDamage;
            TowerUIDamageText.GetComponent<TextMeshProUGUI>().text = "Damage: " + selectedTower.transform.GetComponent<EnemieTowerScript>().damage.ToString();
            selectedTower.GetComponent<EnemieTowerScript>().cost += 1;
            TowerUICostText.GetComponent<TextMeshProUGUI>().text = selectedTower.GetComponent<EnemieTowerScript>().cost.ToString("n0");

        }

        if (selectedTower.transform.GetComponent<EnemieTowerScript>().type == "Purple" && PurpleSlimeCurrency >= selectedTower.GetComponent<EnemieTowerScript>().cost)
        {
            PurpleSlimeCurrency -= selectedTower.GetComponent<EnemieTowerScript>().cost;
            selectedTower.GetComponent<EnemieTowerScript>().damage += selectedTower.GetComponent<EnemieTowerScript>().minDamage;
            TowerUIDamageText.GetComponent<TextMeshProUGUI>().text = "Damage: " + selectedTower.transform.GetComponent<EnemieTowerScript>().damage.ToString();
            selectedTower.GetComponent<EnemieTowerScript>().cost += 1;
            TowerUICostText.GetComponent<TextMeshProUGUI>().text = selectedTower.GetComponent<EnemieTowerScript>().cost.ToString("n0");
        }

        if (selectedTower.transform.GetComponent<EnemieTowerScript>().type == "Orange" && OrangeSlimeCurrency >= selectedTower.GetComponent<EnemieTowerScript>().cost)
        {
            OrangeSlimeCurrency -= selectedTower.GetComponent<EnemieTowerScript>().cost;
            selectedTower.GetComponent<EnemieTowerScript>().damage += selectedTower.GetComponent<EnemieTowerScript>().minDamage;
            TowerUIDamageText.GetComponent<TextMeshProUGUI>().text = "Damage: " + selectedTower.transform.GetComponent<EnemieTowerScript>().damage.ToString();
            selectedTower.GetComponent<EnemieTowerScript>().cost += 1;
            TowerUICostText.GetComponent<TextMeshProUGUI>().text = selectedTower.GetComponent<EnemieTowerScript>().cost.ToString("n0");

        }
    }
}
