/*
 * Runs a level. An intro coroutine types messages and waits for key presses, then an egg loop
 * spawns eggs until levelEggCount are validated while a once-per-second timer counts down to the
 * EndGame scene. Eggs report through static Oeuf_Behaviour events, which update the egg counter
 * and the camera's target list; each scene load here unsubscribes them first. In the main level,
 * hacker attacks also start: Space presses fill a defence meter while a line crawls from gear to
 * gear, hacking each gear it reaches. Filling the meter undoes the attack, and hacking past the
 * last gear loses the game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;
using System;

public class Game_Manager : MonoBehaviour
{
    /// <summary>
    /// True while HackerAttack runs; CheckHacker starts no new attack while it is set.
    /// </summary>
    public bool isHackInProgress;
    public List<GameObject> lianes;
    public GameObject prefab_lianes;

    public Image defenceFeedBack;
    /// <summary>
    /// Space presses counted by Update; HackerAttack zeroes it when an attack starts and compares
    /// it with the difficulty.
    /// </summary>
    private int defenceEnCours;
    /// <summary>
    /// Attack state: hackerAttackProgression goes from 0 to 1 toward the next gear,
    /// hackerAttackLevel minus one equals the gears hacked so far, and lineHacker draws the path.
    /// </summary>
    [Serializable]
    public class Hacker
    {
        public float hackerAttackProgression = 0f;
        public LineRenderer lineHacker;
        public int hackerAttackLevel = 1;
    }

    /// <summary>
    /// Space presses needed to counter the next attack; each started attack adds 15, giving 20, 35,
    /// 50.
    /// </summary>
    private int difficulteeHack = 20;

    public GameObject hackerWaring;
    public GameObject eggPrefab;
    public Transform spawnEgg;
    public float spawnFrequency;
    Engrenage_Controller[] engrenages;

    /// <summary>
    /// CheckHacker needs levelEggSuccess to exceed this; it becomes levelEggSuccess + 4 when an
    /// attack starts or is countered.
    /// </summary>
    private int lastAttack = 1;

    Kino.AnalogGlitch glitchEffect;

    public int levelEggCount; // The number of eggs that need to pass the line to win the level
    public int levelEggSuccess; // The number of eggs that passed the line currently
    public Text nbEggs;
    /// <summary>
    /// Remaining seconds, lowered by DisplayRemainingTime.
    /// </summary>
    public int levelCountDown;
    public Text time;

    // -- TEXTS --
    public Text introduction;
    public Text header;
    public Text headerHacking;
    private bool textIsWriting;
    public GameObject canvasIntroduction;

    private Camera_Controller camControl;
    private LineRenderer line;

    public Hacker hacker;
    IEnumerator typer;

    FX_Manager fxManager;
    GameObject soundManager;
    /// <summary>
    /// Indices 1 and 2 are the two music sources that SwitchMusique sets to opposite volumes.
    /// </summary>
    AudioSource[] soundSources;


    /// <summary>
    /// Counts Space presses at all times; the count only matters inside HackerAttack.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            defenceEnCours++;
            Debug.Log("defence en cours " + defenceEnCours);
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        nbEggs = GameObject.Find("nbEgg").GetComponent<Text>();
        lianes = new List<GameObject>();
        Scene currentScene = SceneManager.GetActiveScene();

        fxManager = GetComponentInChildren<FX_Manager>();
        hacker = new Hacker();

        camControl = Camera.main.GetComponent<Camera_Controller>();
        line = GetComponentInChildren<LineRenderer>();
        // The first child LineRenderer becomes line (the gear path) and the second the hacker's
        // line, so child component order decides their roles.
        hacker.lineHacker = GetComponentsInChildren<LineRenderer>()[1];

        hackerWaring = GameObject.Find("/Main_CANVAS/HackerWarning");
        soundManager = GameObject.Find("SoundManager");

        soundSources = soundManager.GetComponents<AudioSource>();

        glitchEffect = Camera.main.gameObject.GetComponent<Kino.AnalogGlitch>();

        // Eggs of the scene before were not counted out, as it unsubscribed before unloading.
        Oeuf_Behaviour.nbEggOnScene = 0;
        // The events are static, so these handlers stay attached across scene loads unless
        // UnsubrscribeEvents runs first.
        Oeuf_Behaviour.OnEggValidation += EggValide;
        Oeuf_Behaviour.OnEggDestruction += EggDestroyed;
    
        // The Tutoriel scene gets the tutorial intro and plain egg loop; any other scene gets the
        // main intro and the loop with hacker attacks.
        if (currentScene.name == "Tutoriel")
        {
            StartCoroutine(Introduction());
        } 
        else
        {
            StartCoroutine(IntroductionMainGameplay());
        }

    }

    /// <summary>
    /// toHack true mutes source 1 and plays source 2 at full volume; false does the reverse.
    /// </summary>
    void SwitchMusique(bool toHack)
    {
        if (toHack)
        {
            soundSources[1].volume = 0f;
            soundSources[2].volume = 1f;
        }
        else
        {
            soundSources[1].volume = 1f;
            soundSources[2].volume = 0f;
        }
    }

    /// <summary>
    /// Appends one character every 0.01 to 0.03 s and shows progress in the header, e.g. 10 of 40
    /// characters reads "initialisation 25%". Callers wait until textIsWriting turns false again.
    /// </summary>
    IEnumerator TypeText(Text _whereToDisplay, string _messageToDisplay)
    {
        textIsWriting = true;
        _whereToDisplay.text = string.Empty;
        char[] message = _messageToDisplay.ToCharArray();

        foreach (char letter in message)
        {
            header.text = "CLICK TO CONTINUE";
            _whereToDisplay.text += letter;
            header.text = "initialisation " + (_whereToDisplay.text.Length * 100f / message.Length) + "%";
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.03f));
        }

        textIsWriting = false;
    }


    // -- INTRODUCTION  --
    IEnumerator Introduction()
    {
        // -- FIRST INTRO STEP --

        hackerWaring.SetActive(false);
        canvasIntroduction.SetActive(true);

        header.text = "SYSTEM READY";
        StartCoroutine(TypeText(introduction, "Hello number 6.\nWelcome and congratulations on your promotion."));
        yield return new WaitUntil(() => !textIsWriting);

        header.text = "PRESS SPACE TO CONTINUE";
        // Input.anyKeyDown accepts any key, not only Space.
        yield return new WaitUntil(() => Input.anyKeyDown);

        // -- SECOND INTRO STEP --

        StartCoroutine(TypeText(introduction, "You will be in charge of the TRANSMISSION.\nIn order to fulfill your task as efficiently as possible, please follow your training carefully."));
        yield return new WaitUntil(() => !textIsWriting);

        header.text = "PRESS SPACE TO CONTINUE";
        yield return new WaitUntil(() => Input.anyKeyDown);

        // -- STEP 3 --
        header.text = "Rotate gears (directional arrows) to feed babies with eggs...";
        introduction.text = string.Empty;
        canvasIntroduction.SetActive(false);

        Scene activeScene = SceneManager.GetActiveScene();
        Debug.Log("Scene : " + activeScene);
        StartCoroutine(NewEgg());
        yield return null;
    }

    IEnumerator IntroductionMainGameplay()
    {
        hackerWaring.SetActive(false);
        canvasIntroduction.SetActive(true);

        header.text = "SYSTEM READY";
        // Same flow as the tutorial intro, but the goal message turns levelCountDown into minutes,
        // e.g. 180 reads as 3.
        StartCoroutine(TypeText(introduction, "Your training has been completed successfully.\n."));
        yield return new WaitUntil(() => !textIsWriting);

        header.text = "PRESS SPACE TO CONTINUE";
        yield return new WaitUntil(() => Input.anyKeyDown);

        // -- SECOND INTRO STEP --

        StartCoroutine(TypeText(introduction, "Today, you must feed babies with " + levelEggCount + " eggs in " + (levelCountDown / 60f) + " minutes. Otherwise, you'll be demoted."));
        yield return new WaitUntil(() => !textIsWriting);

        header.text = "PRESS SPACE TO CONTINUE";
        yield return new WaitUntil(() => Input.anyKeyDown);

        // -- STEP 3 --
        header.text = "Press Space many times to counter a hacker invasion.";
        introduction.text = string.Empty;
        canvasIntroduction.SetActive(false);
        // This loop also schedules the hacker checks.
        StartCoroutine(NewEggProgress());
        yield return null;
    }

    /// <summary>
    /// Tutorial loop: after one second it starts the timer and draws the gear line. Every
    /// spawnFrequency seconds it spawns an egg if fewer than levelEggCount are on screen and adds
    /// it as a camera target. Reaching the goal stops every invoke, unsubscribes and loads
    /// MainGameplay.
    /// </summary>
    IEnumerator NewEgg()
    {
        SetEggCount();
        fxManager.PlaySound(8);
        yield return new WaitForSeconds(1f);
        // A delay of 0 updates the time text at once, then every second.
        InvokeRepeating("DisplayRemainingTime", 0, 1f);

        SetLine();
        while (levelEggSuccess < levelEggCount)
        {
            if (Oeuf_Behaviour.nbEggOnScene < levelEggCount)
            {
                GameObject newEgg = Instantiate(eggPrefab, spawnEgg.position, Quaternion.identity);
                camControl.targets.Add(newEgg.transform);
            }

            yield return new WaitForSeconds(spawnFrequency);

        }
        CancelInvoke();
        Debug.Log("Victory");
        UnsubrscribeEvents();
        SceneManager.LoadSceneAsync("MainGameplay");
        yield return null;
    }

    /// <summary>
    /// Polled each second. E.g. with lastAttack 1, the second validated egg starts an attack and
    /// sets lastAttack to 6, so the next one needs a seventh egg unless a countered attack moves
    /// the threshold again.
    /// </summary>
    public void CheckHacker()
    {
        
        if (!isHackInProgress && levelEggSuccess > lastAttack && lastAttack != 0)
        {
            lastAttack = levelEggSuccess + 4;
            StartCoroutine(HackerAttack(difficulteeHack));
            difficulteeHack += 15;
        }
    }


    /// <summary>
    /// Like NewEgg, but it polls CheckHacker every second after 5 s and allows up to levelEggCount
    /// + 10 eggs on screen. Each spawn also shortens spawnFrequency by 0.1 s down to 1 s, so 2 s
    /// reaches the floor after ten eggs.
    /// </summary>
    IEnumerator NewEggProgress()
    {
        InvokeRepeating("CheckHacker", 5, 1f);
        Debug.Log("new egg progress");
        SetEggCount();
        fxManager.PlaySound(8);
        yield return new WaitForSeconds(1f);
        InvokeRepeating("DisplayRemainingTime", 0, 1f);

        SetLine();
        while (levelEggSuccess < levelEggCount)
        {
            if (Oeuf_Behaviour.nbEggOnScene < levelEggCount + 10)
            {
                GameObject newEgg = Instantiate(eggPrefab, spawnEgg.position, Quaternion.identity);
                camControl.targets.Add(newEgg.transform);
                spawnFrequency -= 0.1f;
                spawnFrequency = Mathf.Max(1f, spawnFrequency);

            }

            yield return new WaitForSeconds(spawnFrequency);

        }
        CancelInvoke();
        Debug.Log("Victory");
        UnsubrscribeEvents();
        SceneManager.LoadSceneAsync("MainGameplay");
        yield return null;
    }

    /// <summary>
    /// Destroyed eggs lower the on-screen count that caps spawning; EggValide only counts the egg
    /// and drops it from the targets.
    /// </summary>
    void EggDestroyed(GameObject _egg)
    {
        Oeuf_Behaviour.nbEggOnScene--;
        Debug.Log("EVENT : EGG DESTROYED");
        camControl.targets.Remove(_egg.transform);
    }

    void EggValide(GameObject _egg)
    {
        Debug.Log("EVENT : EGG VALIDE");
        camControl.targets.Remove(_egg.transform);
        IncrementValidEgg();
    }

    void SetEggCount()
    {
        nbEggs.text = "Eggs " + levelEggSuccess + "/" + levelEggCount;
    }

    void IncrementValidEgg()
    {
        levelEggSuccess++;
        nbEggs.text = "Eggs " + levelEggSuccess + "/" + levelEggCount;
    }

    /// <summary>
    /// Decrements before displaying, so 125 shows 2:04; going below zero unsubscribes and loads
    /// EndGame.
    /// </summary>
    void DisplayRemainingTime()
    {
        levelCountDown--;

        if (levelCountDown < 0)
        {
            UnsubrscribeEvents();
            SceneManager.LoadScene("EndGame");
        }
        else
        {
            int minutes = levelCountDown / 60;
            int seconds = levelCountDown % 60;
            // Pads single-digit seconds, e.g. 65 shows 1:05.
            if (seconds < 10)
            {
                time.text = minutes + ":0" + seconds;
            }
            else
            {
                time.text = minutes + ":" + seconds;
            }
        }
    }

    /// <summary>
    /// Refreshes engrenages and the gear line in the same FindObjectsOfType order; HackerAttack
    /// depends on gear k matching line point k.
    /// </summary>
    void SetLine()
    {
        List<Vector3> newPositions = new List<Vector3>();
        engrenages = FindObjectsOfType<Engrenage_Controller>();
        foreach (Engrenage_Controller engrenage in engrenages)
        {
            newPositions.Add(engrenage.transform.position);
        }
        line.positionCount = newPositions.Count;
        line.SetPositions(newPositions.ToArray());
    }


    // -- HACKER ATTACK -- 
    IEnumerator HackerAttack(int _difficulteDefense)
    {
        // Each step lasts 0.125 s and adds 0.0125 to the progression, so reaching a gear takes
        // about 80 steps, or 10 s. Each time the progression passes 1, the next gear is hacked,
        // covered by a lianes copy (half size on small gears) and refreshed.
        isHackInProgress = true;
        hacker.hackerAttackLevel = 1;
        hacker.hackerAttackProgression = 0f;

        headerHacking.text = "< ! > HACKING IN PROGRESS < ! >\nPress SPACE to protect your gears";
        defenceFeedBack.fillAmount = 0f;
        defenceEnCours = 0;

        fxManager.PlaySound(4);

        yield return new WaitForSeconds(0.3f);
        hackerWaring.SetActive(true);

        SwitchMusique(true);

        // The loop runs while the level is at most the gear count; hacking the last gear pushes it
        // past that and breaks out to defeat.
        while (hacker.hackerAttackLevel <= engrenages.Length)
        {
            // Once the presses reach the difficulty, the meter fills. After a pause, lastAttack
            // moves four eggs ahead and everything is reset.
            if (_difficulteDefense <= defenceEnCours)
            {
                defenceFeedBack.fillAmount = 1f;
                headerHacking.text = "Hacker Attack has been countered\nReboot System";
                yield return new WaitForSeconds(3f);
                lastAttack = levelEggSuccess + 4;
                fxManager.PlaySound(5);
                yield return new WaitForSeconds(0.5f);
                fxManager.PlaySound(7);
                fxManager.PlaySound(8);
                ResetHackerAttack();
                isHackInProgress = false;
                yield return null;
                yield break;
            }
            else
            {
                defenceFeedBack.fillAmount = Mathf.Min((float)defenceEnCours / _difficulteDefense, 1f);
                if (hacker.hackerAttackProgression < 1f)
                {
                    hacker.hackerAttackProgression += 0.0125f;
                }
                else
                {
                    hacker.hackerAttackLevel++;
                    // After the increment, level - 2 is the gear just reached, e.g. level 2 hacks
                    // engrenages[0].
                    engrenages[hacker.hackerAttackLevel - 2].isHacked = true;
                    GameObject lianesTempo = Instantiate(prefab_lianes, engrenages[hacker.hackerAttackLevel - 2].transform.position, Quaternion.identity);
                    if (!engrenages[hacker.hackerAttackLevel - 2].isGrand)
                    {
                        lianesTempo.transform.localScale = Vector3.one * 0.5f;
                    }
                    lianes.Add(lianesTempo);
                    engrenages[hacker.hackerAttackLevel - 2].UpdateState();
                    hacker.hackerAttackProgression = 0f;
                    Debug.Log( hacker.hackerAttackLevel + " . " + engrenages.Length);
                    if (hacker.hackerAttackLevel > engrenages.Length)
                    {
                        break;
                    }
                }
                SetHackerGlitch(hacker.hackerAttackProgression);
                List<Vector3> newPositions = new List<Vector3>();
                // The hacker line has level + 1 points: a fixed start at (0, 20, 0), then every
                // hacked gear, then a tip that moves from its previous point toward the next gear
                // by the current progression.
                hacker.lineHacker.positionCount = (hacker.hackerAttackLevel + 1);
                if (hacker.hackerAttackLevel != 0)
                {
                    for (int i = 0; i <= hacker.hackerAttackLevel; i++)
                    {
                        if (i == 0)
                        {
                            newPositions.Add(new Vector3(0, 20, 0));
                        }
                        else if (i == hacker.hackerAttackLevel)
                        {
                            newPositions.Add(Vector3.Lerp(hacker.lineHacker.GetPosition(i-1), line.GetPosition(i-1), hacker.hackerAttackProgression));
                        }
                        else
                        {
                            newPositions.Add(line.GetPosition(i-1));
                        }
                    }
                    
                    hacker.lineHacker.SetPositions(newPositions.ToArray());
                }
            }
            

            yield return new WaitForSeconds(0.125f);
        }
        headerHacking.text = "DEFAITE : Victoire du Hacker";
        // Stops the timer and CheckHacker during the defeat screen.
        CancelInvoke();
        // Only reached after every gear is hacked; the defeat screen then loads Menu.
        StartCoroutine(DefaiteHacker());
        isHackInProgress = false;
        yield return null;
    }
    /// <summary>
    /// Undoes an attack: clears the hacker line, unhacks and refreshes every gear, destroys the
    /// lianes copies, zeroes the glitch and restores the normal music.
    /// </summary>
    void ResetHackerAttack()
    {
        hacker.lineHacker.positionCount = 0;
        foreach(Engrenage_Controller engrenage in engrenages)
        {
            engrenage.isHacked = false;
            hackerWaring.SetActive(false);
            engrenage.UpdateState();
        }
        foreach (GameObject liane in lianes.ToArray())
        {
            Destroy(liane);
        }
        lianes.Clear();
        glitchEffect.colorDrift = 0f;
        glitchEffect.scanLineJitter = 0f;
        
        SwitchMusique(false);


         
    }

    /// <summary>
    /// Random.Range(0, 100) yields 0 to 99, so 89% of calls play clip 0 with glitch limits of 0.1 +
    /// progression/20 (0.15 at progression 1); the rest play clip 3 with limits of 0.5.
    /// </summary>
    void SetHackerGlitch(float _modifier)
    {
        if (UnityEngine.Random.Range(0, 100) > 10)
        {
            fxManager.PlaySound(0);
            glitchEffect.colorDrift = UnityEngine.Random.Range(0f, 0.1f + (_modifier/20f));
            glitchEffect.scanLineJitter = UnityEngine.Random.Range(0f, 0.1f + (_modifier / 20f));
        }
        else
        {
            fxManager.PlaySound(3);
            glitchEffect.colorDrift = UnityEngine.Random.Range(0f, 0.5f);
            glitchEffect.scanLineJitter = UnityEngine.Random.Range(0f, 0.5f);
        }
    }


    /// <summary>
    /// Any key after the message unsubscribes the egg events and returns to Menu.
    /// </summary>
    IEnumerator DefaiteHacker()
    {
        canvasIntroduction.SetActive(true);
        StartCoroutine(TypeText(introduction, "Hackers will bring peace and humanity to this world.\nYou have saved this world's humanity."));
        yield return new WaitUntil(() => !textIsWriting);

        header.text = "Press Space to Replay";
        yield return new WaitUntil(() => Input.anyKeyDown);

        UnsubrscribeEvents();
        SceneManager.LoadSceneAsync("Menu");
        yield return null;
    }

    // -- DEFAITE --
    IEnumerator DefaiteTimer()
    {
        // Timeout defeat screen that reloads Tutoriel after any key.
        canvasIntroduction.SetActive(true);
        StartCoroutine(TypeText(introduction, "You are disappointing, Number 6.\nYou are too slow, so you are DEMOTED"));
        yield return new WaitUntil(() => !textIsWriting);

        header.text = "Press Space to Retry";
        yield return new WaitUntil(() => Input.anyKeyDown);

        UnsubrscribeEvents();
        SceneManager.LoadSceneAsync("Tutoriel");
        yield return null;
    }

    /// <summary>
    /// Removes both handlers added in Start; each scene load in this class calls it first.
    /// </summary>
    public void UnsubrscribeEvents()
    {
        Oeuf_Behaviour.OnEggValidation -= EggValide;
        Oeuf_Behaviour.OnEggDestruction -= EggDestroyed;
    }
}
