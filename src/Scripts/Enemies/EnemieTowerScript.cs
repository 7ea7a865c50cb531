/*
 * Drives a placeable tower through two phases. While not activated, it follows the cursor and
 * tints its range circle white over a Placeable surface, or red elsewhere. A left click on a free
 * Placeable spot, with the pointer off the UI, activates it, charges the current price and doubles
 * that price in UIScript. A right click cancels placement without charging. Once activated, it
 * targets the in-range enemy with the least remaining path and fires a bullet every maxTime
 * seconds.
 */
using UnityEngine;

public class EnemieTowerScript : MonoBehaviour
{
    public bool activated;

    public string type = "Basic";

    public float damage = 1;

    public float cost = 1;

    public GameObject closestEnemie;

    public GameObject bulletPrefab;

    public float maxTime;
    float timer;

    public float minDamage;

    public float range = 100;

    public GameObject towerRadiusCirclePrefab;
    public GameObject currentCircleRadius;

    public Color bulletColor;
  
    public Transform bulletSpawnTransform;

    public UIScript uiScript;
    public PlayerScript playerScript;

    void Start()
    {
        currentCircleRadius = Instantiate(towerRadiusCirclePrefab, transform.position, Quaternion.identity);
        // The circle's scale is twice the range, so range 3 gives scale 6.
        currentCircleRadius.transform.localScale = new Vector3(range * 2, range * 2, range * 2);

        uiScript = FindObjectOfType<UIScript>();
        playerScript = FindObjectOfType<PlayerScript>();

        // The starting damage is kept as the per-upgrade increment that PlayerScript.UpgradeTower
        // adds, so damage grows 1, 2, 3 and so on.
        minDamage = damage;
    }

    void Update()
    {
        if (!activated)
        {
            transform.gameObject.layer = LayerMask.GetMask("Default");
            Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            transform.position = new Vector3(mousePos.x, mousePos.y, 0);
            currentCircleRadius.transform.position = transform.position;

            // This finds what lies under the cursor on the Placeable or Towers layers, to decide
            // the tint and whether a click may place.
            RaycastHit2D hit = Physics2D.Raycast(mousePos, Vector3.forward, 1000f, LayerMask.GetMask("Placeable", "Towers"));

            if (hit)
            {
                if (hit.transform.tag != "Placeable")
                    currentCircleRadius.GetComponent<SpriteRenderer>().color = new Color(1, 0, 0, 0.5f);
                
                else
                    currentCircleRadius.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.5f);
            }
                
            else
            {
                currentCircleRadius.GetComponent<SpriteRenderer>().color = new Color(1, 0, 0, 0.5f);
            }

            // Placement needs a Placeable hit, the pointer off the UI, and no Towers collider
            // within 0.1 of this position, so towers cannot stack.
            if (Input.GetMouseButtonDown(0) && !FindObjectOfType<UIScript>().pointerOverUI && hit && hit.transform.tag == "Placeable" && !Physics2D.OverlapCircle(transform.position, 0.1f, LayerMask.GetMask("Towers")))
            {
                activated = true;

                // The price charged is the UI's current one, which then doubles: a Basic tower
                // costs 2, then 4, then 8.
                if (type == "Basic")
                {
                    playerScript.BasicSlimeCurrency -= uiScript.basicSlimeCost;
                    uiScript.basicSlimeCost *= 2;

                }

                if (type == "Purple")
                {
                    playerScript.PurpleSlimeCurrency -= uiScript.purpleSlimeCost;
                    uiScript.purpleSlimeCost *= 2;

                }

                if (type == "Orange")
                {
                    playerScript.OrangeSlimeCurrency -= uiScript.orangeSlimeCost;
                    uiScript.orangeSlimeCost *= 2;

                }

                transform.gameObject.layer = LayerMask.NameToLayer("Towers");

                // This restores the build buttons that UIScript hid when the tower was spawned.
                uiScript.ShowUIButtons();

                if (currentCircleRadius != null)
                    Destroy(currentCircleRadius);

            }

            if (Input.GetMouseButton(1))
            {
                uiScript.ShowUIButtons();

                if (currentCircleRadius != null)
                    Destroy(currentCircleRadius);

                Destroy(gameObject);
            }
        }

        if (activated) // geht nur bei activiertem Tower (Activated)
        {
            // wenn es gegner gibt die den Range Layer haben im Probaballen Kreis = Enemie Close

            if (GameObject.FindGameObjectsWithTag("Enemie") != null)
            {
                Collider2D[] enemies = Physics2D.OverlapCircleAll(transform.position, range, LayerMask.GetMask("Enemies"));

                // The lowest distance means the enemy closest to the end of its path. Because the
                // test uses <=, ties go to the later collider.
                float minValue = Mathf.Infinity;
                closestEnemie = null;

                foreach (var item in enemies)
                {
                    float distance = item.transform.GetComponent<EnemieScript>().distance;

                    if (distance <= minValue)
                    {
                        minValue = distance;
                        closestEnemie = item.transform.gameObject;
                    }
                }
            }

            if (closestEnemie != null)
            {
                // The timer only grows while a target exists, and firing resets it to 0.
                if (timer >= maxTime)
                {
                    GameObject bullet = Instantiate(bulletPrefab, bulletSpawnTransform.position, Quaternion.identity);
                    bullet.GetComponent<BulletScript>().target = closestEnemie;
                    bullet.GetComponent<BulletScript>().damage = damage;
                    bullet.transform.up = (closestEnemie.transform.position - bulletSpawnTransform.position).normalized;
                    bullet.GetComponent<SpriteRenderer>().color = bulletColor;

                    GetComponentInChildren<Animator>().Play("orange_slime_tower");
                    timer = 0;
                }
             
                else
                {
                    timer += Time.deltaTime;
                }
            }
        }
    }
}
