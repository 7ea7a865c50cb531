/*
 * Spawns random enemies in waves with random hp and path, and shows the wave number and the
 * countdown between waves. An enemy is spawned every maxTime seconds until enemieCounter reaches
 * maxEnemies. The spawner then waits until no object tagged Enemie remains and counts down 15
 * seconds. After that it raises the wave, adds Wave * 2 to maxEnemies and shortens the interval.
 */
using UnityEngine;
using TMPro;

public class EnemieSpawner : MonoBehaviour
{
    public GameObject[] Enemies;

    float timer;
    float wavePauseTimer;

    public int idcounter;

    public int Wave;

    float enemieCounter;
    float maxEnemies;

    public float maxTime;

    public TextMeshProUGUI waveText;
    public TextMeshProUGUI wavePauseText;

    void Start()
    {
        enemieCounter = 0;
        idcounter = 0;
        Wave = 1;
        maxEnemies = 3;
        maxTime = 3;
        timer = 0;
        // Start spawns the first enemy at once, and it counts toward wave 1.
        var enemie = Instantiate(Enemies[Random.Range(0, Enemies.Length)], transform.position, Quaternion.identity);
        // Each enemy gains Wave * 0.25 hp, for example +0.25 in wave 1 and +0.75 in wave 3.
        enemie.GetComponent<EnemieScript>().hp += Wave * 0.25f;
        enemie.GetComponent<EnemieScript>().pathid = Random.Range(0, 4);
        enemieCounter++;
    }

    void Update()
    {
        waveText.text = "Wave " + Wave.ToString("n0");

        // The timer only advances in the final else, which is reached while enemieCounter is below
        // maxEnemies. So wave 1 spawns 3 enemies, wave 2 spawns 3 + 4 = 7, and wave 3 spawns 7 + 6
        // = 13.
        if (timer >= maxTime && enemieCounter <= maxEnemies) // Spawns an Enemie
        {
            var enemie = Instantiate(Enemies[Random.Range(0, Enemies.Length)], transform.position, Quaternion.identity);
            enemie.GetComponent<EnemieScript>().hp += Wave * 0.25f;
            enemie.GetComponent<EnemieScript>().pathid = Random.Range(0, 4);
            timer = 0;
            enemieCounter++;
            Debug.Log("if");
        }

        else if (enemieCounter >= maxEnemies)
        {
            Debug.Log("else if");
            GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemie");

            if (enemies.Length == 0)
            {
                wavePauseTimer += Time.deltaTime;
                wavePauseText.gameObject.SetActive(true);
                wavePauseText.text = "Next Wave in: " + Mathf.Floor(15 - wavePauseTimer).ToString("n0") + " s";

                if (wavePauseTimer >= 15)
                {
                    Wave++;
                    maxEnemies += Wave * 2;
                    enemieCounter = 0;
                    maxTime -= 0.5f;

                    // The interval goes 3, 2.5, 2 and so on, and never drops below 0.5.
                    maxTime = Mathf.Clamp(maxTime, 0.5f, 5f);

                    print(Wave);
                    print(maxEnemies);

                    wavePauseTimer = 0;
                    wavePauseText.gameObject.SetActive(false);
                }
            }
        }
        
        else 
        {
            timer += Time.deltaTime;
            Debug.Log("Else");
        }
    }

    public void SkipWaitTime() // Skips the time of the Wave Countdown
    {
        // Jumping to 15 ends the countdown on the next frame in which no enemies remain.
        wavePauseTimer = 15;
    }
}
