/*
 * Toggles a panel in and out: each ButtonPressed call flips b and plays the matching Animator
 * state.
 */
using UnityEngine;

public class TowerScreenScript : MonoBehaviour
{
    public bool b;

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void ButtonPressed()
    {
        b = !b;

        if (b == true)
        {
            GetComponent<Animator>().Play("TowerScreenIn");
        }

        else
        {
            GetComponent<Animator>().Play("TowerScreenOut");
        }
    }
}
