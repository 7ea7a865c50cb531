/*
 * Moves an enemy along the checkpoint path chosen by pathid, then stops and attacks the main
 * tower. Start finds the path objects by name. Update steers toward the current checkpoint until
 * the trigger handler has counted past the last one, then switches to Attack. While moving,
 * distance holds the remaining path length, which towers use to pick a target. When hp reaches
 * zero, the death trigger fires, and a second later PlayerScript is credited with this enemy's
 * type and the object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemieScript : MonoBehaviour
{
    public int id;

    public GameObject EnemyStart;
    public Transform[] Checkpoints;
    public int checkpointCount;

    public float moveSpeed;
    bool checkpointsCompleted;

    public float hp = 3;
    public float damage;
    public string type = "Basic";

    public Color bulletColor;

    public float distance;
    public int pathid;

    public GameObject bulletPrefab;

    public GameObject mainTower;

    public Animator animator;

    void Start()
    {
        EnemyStart = GameObject.Find("EnemyStart" + pathid);
        // GetComponentsInChildren also returns the parent's own Transform at index 0, which is why
        // checkpointCount starts at 1 below.
        Checkpoints = GameObject.Find("Checkpoints" + pathid).GetComponentsInChildren<Transform>();
        transform.position = EnemyStart.transform.position;

        checkpointCount = 1;

        mainTower = GameObject.Find("MainTower");
        animator = GetComponent<Animator>();
    }

    void Update()
    {
        if (!checkpointsCompleted)
            GoToCheckpoint();

        else
            Attack();

        if (hp <= 0)
        {
            animator.SetTrigger("death");
            StartCoroutine(waiter());
        }
    }

    IEnumerator waiter()
    {
        yield return new WaitForSeconds(1);
        FindObjectOfType<PlayerScript>().AddToEnemieTowers(type);
        Destroy(gameObject);
    }

    /// <summary>
    /// Remaining path length is the distance to the current checkpoint plus each later segment. For
    /// example, with entries 0 to 3 and checkpointCount 1, it sums here→1, 1→2 and 2→3.
    /// </summary>
    void GoToCheckpoint()
    {
        Transform endPos = Checkpoints[checkpointCount].transform;

        distance = 0;

        distance += Vector3.Distance(transform.position, endPos.position);

        for (int i = checkpointCount; i < Checkpoints.Length - 1; i++)
        {
            distance += Vector3.Distance(Checkpoints[i].position, Checkpoints[i + 1].position);
        }

        // Speed is scaled by fixedDeltaTime, so moveSpeed must be large to give a usable velocity.
        GetComponent<Rigidbody2D>().velocity = (endPos.transform.position - transform.position).normalized * moveSpeed * Time.fixedDeltaTime;

        if (GetComponent<Rigidbody2D>().velocity.x > 0)
            GetComponent<SpriteRenderer>().flipX = false;

        if (GetComponent<Rigidbody2D>().velocity.x < 0)
            GetComponent<SpriteRenderer>().flipX = true;
    }

    public void SpawnBullet()
    {
        GameObject bullet = Instantiate(bulletPrefab, transform.position, Quaternion.identity);
        bullet.GetComponent<BulletScript>().target = mainTower;
        bullet.GetComponent<BulletScript>().damage = damage;
        bullet.GetComponent<BulletScript>().enemieBullet = true;
        bullet.transform.up = (mainTower.transform.position - transform.position).normalized;
        bullet.transform.localScale = new Vector3(0.2f, 0.2f, 1);
        bullet.GetComponent<SpriteRenderer>().color = bulletColor;

    }

    void Attack()
    {
        GetComponent<Rigidbody2D>().velocity = Vector2.zero;
    }

    /// <summary>
    /// Each checkpoint trigger advances the target. Once the count reaches the array length, no
    /// checkpoint is left, so the enemy starts its attack animation and stops moving.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Checkpoint")
        {
            checkpointCount++;

            if (checkpointCount >= Checkpoints.Length)
            {
                animator.SetTrigger("attack");
                checkpointsCompleted = true;
            }
        }
    }
}
