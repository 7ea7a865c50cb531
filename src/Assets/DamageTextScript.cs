/*
 * Removes its own object half a second after it starts, so each damage number shows only briefly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DamageTextScript : MonoBehaviour
{
    void Start()
    {
        StartCoroutine(wait());
    }

    void Update()
    {
        
    }

    IEnumerator wait()
    {
        yield return new WaitForSeconds(0.5f);
        Destroy(gameObject);
    }
}
