/*
 * Moves a bullet toward its target by speed times deltaTime each frame, and destroys it on arrival
 * or once the target is gone; a tower bullet first takes its damage from the target's EnemieScript
 * hp.
 */
using UnityEngine;

public class BulletScript : MonoBehaviour
{
    public GameObject target;
    public float damage;
    public bool enemieBullet;

    public float speed = 10;

    void Update()
    {
        if (target == null)
        {
            Destroy(gameObject);
            return;
        }

        if (Vector3.Distance(transform.position, target.transform.position) <= speed * Time.deltaTime)
        {
            // >>>> Tower Bullet
            if (!enemieBullet)
                target.GetComponent<EnemieScript>().hp -= damage;

            Destroy(gameObject);
        }

        else
        {
            transform.position += (target.transform.position - transform.position).normalized * speed * Time.deltaTime;
        }
    }
}
