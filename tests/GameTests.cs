// One test a job, through the game's scripts as the example's scenes join them: load a scene with the
// example's builder, run frames with keys, read the objects. The engine stand-in is static, so the
// test classes run one at a time.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test starts with Load and moves time only in frames of 0.125 s. Each time assertion below
/// is therefore a multiple of that step.
/// </summary>
public class GameTests
{
    static Game_Manager Load(string scene)
    {
        // UnsubrscribeEvents is called on each Game_Manager still alive from an earlier Load
        // before the next scene is loaded.
        foreach (Game_Manager previous in Object.FindObjectsOfType<Game_Manager>())
        {
            previous.UnsubrscribeEvents();
        }
        Scenes.Register();
        SceneManager.LoadScene(scene);
        // A zero-length frame lets the new scene's objects start before the lookup. Index 0 throws
        // if the scene holds no Game_Manager.
        Engine.Frame(0f);
        return Object.FindObjectsOfType<Game_Manager>()[0];
    }

    // Frames of 1/8 s until done, with the keys pressed in each.
    static void Until(Func<bool> done, params KeyCode[] keys)
    {
        // The loop is capped at 5000 frames, which is 625 s of game time. done is evaluated once
        // more afterwards, so a condition that never becomes true fails the test instead of
        // hanging.
        for (int i = 0; i < 5000 && !done(); i++)
        {
            Engine.Frame(0.125f, keys);
        }
        Assert.True(done());
    }

    static void Run(float seconds, params KeyCode[] keys)
    {
        // Sums of 0.125 are exact in binary floating point. Run(2f) is therefore exactly 16
        // frames, and Run(2.875f) is exactly 23.
        for (float t = 0f; t < seconds; t += 0.125f)
        {
            Engine.Frame(0.125f, keys);
        }
    }

    static void SkipIntroduction(Game_Manager game)
    {
        // Each round waits for the prompt and then presses Return. The loop repeats until the
        // introduction canvas is hidden, however many prompts it shows.
        while (game.canvasIntroduction.activeSelf)
        {
            Until(() => game.header.text == "PRESS SPACE TO CONTINUE");
            Engine.Frame(0.125f, KeyCode.Return);
        }
    }

    static Oeuf_Behaviour[] Eggs() => Object.FindObjectsOfType<Oeuf_Behaviour>();

    static void Feed(Oeuf_Behaviour egg)
    {
        // Sends the egg an OnTriggerEnter carrying the DropEggs collider. The following frame lets
        // the feeding take effect before callers read counts.
        egg.gameObject.SendMessage("OnTriggerEnter", GameObject.Find("DropEggs").GetComponent<Collider>());
        Engine.Frame(0.125f);
    }

    static Engrenage_Controller[] Gears() => Object.FindObjectsOfType<Engrenage_Controller>();

    static T Private<T>(object target, string field)
    {
        // Finds only non-public instance fields declared on the runtime type. A wrong name makes
        // GetField return null, and the call then throws.
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    /// <summary>
    /// The gear's local y axis in world space. A turn of -45° about z gives (0.7071, 0.7071, 0),
    /// and +45° gives (-0.7071, 0.7071, 0).
    /// </summary>
    static Vector3 Up(Engrenage_Controller gear) => gear.transform.rotation * new Vector3(0f, 1f, 0f);

    static void Near(Vector3 expected, Vector3 actual)
    {
        // Compares by the length of the difference, so a rounding error in any axis under 0.001
        // passes.
        Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");
    }

    [Fact]
    public void TutorialTypesItsTextsThenSpawnsCountsAndFeedsEggsUpToItsGoal()
    {
        const string hello = "Hello number 6.\nWelcome and congratulations on your promotion.";
        Game_Manager game = Load("Tutoriel");
        // hello is 62 characters long. Once 8 are typed, the header is expected to show 800/62,
        // about 12.9, as the percentage.
        Until(() => game.introduction.text.Length == 8);
        Assert.Equal("initialisation " + (800f / hello.Length) + "%", game.header.text);
        Until(() => game.header.text == "PRESS SPACE TO CONTINUE");
        Assert.Equal(hello, game.introduction.text);
        // Two seconds with no key pressed must leave the introduction open, so it only closes on a
        // key.
        Run(2f);
        Assert.True(game.canvasIntroduction.activeSelf);
        SkipIntroduction(game);
        Assert.Equal("Rotate gears (directional arrows) to feed babies with eggs...", game.header.text);
        Assert.Equal("Eggs 0/3", game.nbEggs.text);
        // Twenty seconds let the spawner reach the goal of 3. Both the objects found and the
        // static counter must agree, and the first egg must sit at SpawnEggs.
        Run(20f);
        Assert.Equal(3, Eggs().Length);
        Assert.Equal(3, Oeuf_Behaviour.nbEggOnScene);
        Assert.Equal(GameObject.Find("SpawnEggs").transform.position, Eggs()[0].transform.position);
        Feed(Eggs()[0]);
        Assert.Equal("Eggs 1/3", game.nbEggs.text);
        Feed(Eggs()[0]);
        Feed(Eggs()[0]);
        // The third feed reaches 3/3, which must lead to MainGameplay being loaded.
        Until(() => SceneManager.GetActiveScene().name == "MainGameplay");
    }

    [Fact]
    public void MainGameplaySpawnsFasterAndSpaceCountersAHackerAttack()
    {
        Game_Manager game = Load("MainGameplay");
        SkipIntroduction(game);
        Until(() => Eggs().Length == 2);
        // Compared to 3 decimal places, because spawnFrequency is a float.
        Assert.Equal(2.8f, game.spawnFrequency, 3);
        Feed(Eggs()[0]);
        // With one egg fed and 8 more seconds passed, no attack has started yet; the second feed
        // leads to the first gear being taken.
        Run(8f);
        Assert.False(game.isHackInProgress);
        Feed(Eggs()[0]);
        Until(() => Gears()[0].isHacked);
        AudioSource[] music = GameObject.Find("SoundManager").GetComponents<AudioSource>();
        // During an attack, music track 1 is silent and track 2 is at full volume; once the attack
        // is countered they swap back.
        Assert.Equal((0f, 1f), (music[1].volume, music[2].volume));
        Assert.True(game.hackerWaring.activeSelf);
        Assert.NotNull(GameObject.Find("Lianes(Clone)"));
        // Holding Space for 20 frames is expected to fill the defence gauge to 1 and counter the
        // attack.
        Run(2.5f, KeyCode.Space);
        Until(() => game.headerHacking.text == "Hacker Attack has been countered\nReboot System");
        Assert.Equal(1f, game.defenceFeedBack.fillAmount);
        Until(() => !game.isHackInProgress);
        Assert.DoesNotContain(Gears(), g => g.isHacked);
        Assert.Null(GameObject.Find("Lianes(Clone)"));
        Assert.False(game.hackerWaring.activeSelf);
        Kino.AnalogGlitch glitch = Camera.main.GetComponent<Kino.AnalogGlitch>();
        Assert.Equal((0f, 0f), (glitch.colorDrift, glitch.scanLineJitter));
        Assert.Equal((1f, 0f), (music[1].volume, music[2].volume));
        // After the first counter, the private difficulteeHack must read 35.
        Assert.Equal(35, Private<int>(game, "difficulteeHack"));
        // Five more feeds start a second attack. Its first gear must fall between 10 and 11 s
        // after isHackInProgress turns true.
        for (int i = 0; i < 5; i++)
        {
            Feed(Eggs()[0]);
        }
        Until(() => game.isHackInProgress);
        float attack = Time.time;
        Until(() => Gears()[0].isHacked);
        Assert.InRange(Time.time - attack, 10f, 11f);
        Run(60f);
        // After another minute, the spawn interval has come down to 1.
        Assert.Equal(1f, game.spawnFrequency);
        // Reloading must reset the static egg counter to 0; otherwise a count from the previous
        // scene would carry over into the new one.
        Load("MainGameplay");
        Engine.Frame(0f);
        Assert.Equal(0, Oeuf_Behaviour.nbEggOnScene);
    }

    [Fact]
    public void LeftAloneTheHackerTakesAGearEveryTenSecondsAndWins()
    {
        Game_Manager game = Load("MainGameplay");
        SkipIntroduction(game);
        Until(() => Eggs().Length == 2);
        Feed(Eggs()[0]);
        Feed(Eggs()[0]);
        Engrenage_Controller[] gears = Gears();
        Until(() => gears[0].isHacked);
        float firstHack = Time.time;
        // A captured gear shows a red light and the material in states[0].
        Assert.Equal(Color.red, gears[0].feedBackActif_light.color);
        Assert.Equal(gears[0].states[0], gears[0].feedBackActif_material.materials[0]);
        // The hacker's line has 3 points, with the captured gear at index 1; it gains one point
        // per further capture.
        Assert.Equal(3, game.hacker.lineHacker.positionCount);
        Assert.Equal(gears[0].transform.position, game.hacker.lineHacker.GetPosition(1));
        Until(() => gears[1].isHacked);
        // The second capture comes 10 to 10.5 s after the first, that is, 80 to 84 frames.
        Assert.InRange(Time.time - firstHack, 10f, 10.5f);
        Assert.Equal(4, game.hacker.lineHacker.positionCount);
        Assert.Equal(Vector3.one * 0.5f, game.lianes[1].transform.localScale);
        Until(() => game.headerHacking.text == "DEFAITE : Victoire du Hacker");
        // Defeat means every gear is taken, with one liane for each gear.
        Assert.All(gears, g => Assert.True(g.isHacked));
        Assert.Equal(gears.Length, game.lianes.Count);
        Until(() => game.header.text == "Press Space to Replay");
        Engine.Frame(0.125f, KeyCode.Space);
        Until(() => SceneManager.GetActiveScene().name == "Menu");
    }

    [Fact]
    public void CountdownShowsMinutesAndPaddedSecondsThenLoadsEndGame()
    {
        Game_Manager game = Load("Tutoriel");
        // Set before the introduction ends. The first display is 75 s, shown as minutes and
        // seconds "1:15", and ten seconds later "1:05" shows the padded seconds.
        game.levelCountDown = 76;
        SkipIntroduction(game);
        Until(() => game.time.text == "1:15");
        Run(10f);
        Assert.Equal("1:05", game.time.text);
        Until(() => SceneManager.GetActiveScene().name == "EndGame");
    }

    [Fact]
    public void ArrowsTurnManualGearsAutomaticOnesTurnAloneAndHackedOrInvalidOnesStay()
    {
        Load("Tutoriel");
        Engrenage_Controller[] gears = Gears();
        // Half a second of LeftArrow turns gears 0 and 3 by -45° about z and gear 1 by +45°.
        Engine.Frame(0.5f, KeyCode.LeftArrow);
        Near(new Vector3(0.7071f, 0.7071f, 0f), Up(gears[0]));
        Near(new Vector3(-0.7071f, 0.7071f, 0f), Up(gears[1]));
        Near(new Vector3(0.7071f, 0.7071f, 0f), Up(gears[3]));
        Assert.Equal((Color.green, gears[0].states[1]), (gears[0].feedBackActif_light.color, gears[0].feedBackActif_material.materials[0]));
        Assert.Equal((Color.green, gears[1].states[2]), (gears[1].feedBackActif_light.color, gears[1].feedBackActif_material.materials[0]));
        // RightArrow brings gear 0 back upright, but gear 1 goes on to +90°: it turns by itself
        // whatever key is held.
        Engine.Frame(0.5f, KeyCode.RightArrow);
        Near(new Vector3(0f, 1f, 0f), Up(gears[0]));
        Near(new Vector3(-1f, 0f, 0f), Up(gears[1]));
        gears[0].isHacked = true;
        gears[1].isHacked = true;
        // UpdateState is called directly so that gear 1's feedback turns red with states[0] before
        // the next frame.
        gears[1].UpdateState();
        Assert.Equal((Color.red, gears[1].states[0]), (gears[1].feedBackActif_light.color, gears[1].feedBackActif_material.materials[0]));
        // 2 is a value the gear does not accept. The message it writes to standard error is
        // captured, and the old writer is restored before any assertion can fail.
        gears[2].isAutomatique = 2;
        StringWriter errors = new StringWriter();
        TextWriter standardError = Console.Error;
        Console.SetError(errors);
        Engine.Frame(0.5f, KeyCode.LeftArrow);
        Console.SetError(standardError);
        // Neither hacked gear moves, nor does gear 2, and the error names the object "Gear 3".
        Near(new Vector3(0f, 1f, 0f), Up(gears[0]));
        Near(new Vector3(-1f, 0f, 0f), Up(gears[1]));
        Near(new Vector3(0f, 1f, 0f), Up(gears[2]));
        Assert.Contains("n'est pas valide. GameObject : Gear 3", errors.ToString());
    }

    [Fact]
    public void CameraFollowsTheAverageOfItsTargetsAndEachEggUntilFedOrLost()
    {
        Game_Manager game = Load("Tutoriel");
        Camera_Controller controller = Camera.main.GetComponent<Camera_Controller>();
        Run(10f);
        Transform camera = Camera.main.transform;
        // The expected camera position is the mean of the targets, pushed out along x by
        // distanceCameraInitiale plus the distance from the mean to the first target, and the
        // camera must face that mean.
        Vector3 centre = controller.targets.Aggregate(Vector3.zero, (sum, t) => sum + t.position) / controller.targets.Count;
        float spread = (controller.targets[0].position - centre).magnitude;
        Near(new Vector3(controller.distanceCameraInitiale + spread, centre.y, centre.z), camera.position);
        Near((centre - camera.position).normalized, camera.forward);
        float distance = camera.position.x;
        // A target 40 units away must widen the camera distance by more than 5.
        GameObject far = new GameObject("Far");
        far.transform.position = new Vector3(0f, -40f, 40f);
        controller.targets.Add(far.transform);
        Run(10f);
        Assert.True(camera.position.x > distance + 5f);
        controller.targets.Remove(far.transform);
        SkipIntroduction(game);
        Until(() => Eggs().Length == 1);
        Transform egg = Eggs()[0].transform;
        // An egg joins the camera targets while it exists and leaves them when it is fed or
        // becomes invisible.
        Assert.Contains(egg, controller.targets);
        Feed(Eggs()[0]);
        Assert.DoesNotContain(egg, controller.targets);
        Until(() => Eggs().Length == 1);
        egg = Eggs()[0].transform;
        egg.gameObject.SendMessage("OnBecameInvisible");
        Engine.Frame(0.125f);
        Assert.DoesNotContain(egg, controller.targets);
    }

    [Fact]
    public void PlaySoundPlaysItsClipOnANewPlayerGoneThreeSecondsLater()
    {
        Load("Tutoriel");
        FX_Manager fxManager = Object.FindObjectsOfType<FX_Manager>()[0];
        // The new player is taken as the last AudioSource found. It is still present after 23
        // frames (2.875 s) and gone after the 24th frame (3 s).
        fxManager.PlaySound(2);
        AudioSource player = Object.FindObjectsOfType<AudioSource>().Last();
        Assert.Equal((fxManager.clips[2], true), (player.clip, player.isPlaying));
        Run(2.875f);
        Assert.Contains(player, Object.FindObjectsOfType<AudioSource>());
        Run(0.125f);
        Assert.DoesNotContain(player, Object.FindObjectsOfType<AudioSource>());
    }

    [Fact]
    public void BWEffectCopiesAtZeroIntensityOrBlendsThroughItsShaderAndCRTEffectAlwaysUsesItsMaterial()
    {
        Load("Tutoriel");
        Engine.Frame(0.125f);
        RenderTexture frame = Camera.main.activeTexture;
        // The CRT material does the last blit. Its source is a plain copy with no material while
        // the black-and-white intensity is 0.
        Assert.Equal(Camera.main.GetComponent<CRTEffect>().material, frame.blitMaterial);
        Assert.Null(frame.blitSource.blitMaterial);
        Assert.NotNull(frame.blitSource.blitSource);
        Camera.main.GetComponent<BWEffect>().intensity = 0.7f;
        Engine.Frame(0.125f);
        // At intensity 0.7 the copy instead goes through the Hidden/BWDiffuse shader, with
        // _bwBlend set to 0.7.
        Material material = Camera.main.activeTexture.blitSource.blitMaterial;
        Assert.Equal("Hidden/BWDiffuse", material.shader.name);
        Assert.Equal(0.7f, material.GetFloat("_bwBlend"));
    }

    [Fact]
    public void AnEggCountsItselfIsValidatedOnlyByDropEggsAndIsCountedOutWhenLost()
    {
        Game_Manager game = Load("Tutoriel");
        SkipIntroduction(game);
        Until(() => Oeuf_Behaviour.nbEggOnScene == 1);
        GameObject egg = Eggs()[0].gameObject;
        GameObject validated = null;
        Action<GameObject> onValidation = e => validated = e;
        Oeuf_Behaviour.OnEggValidation += onValidation;
        // A gear's collider must not validate an egg; only the DropEggs collider does.
        egg.SendMessage("OnTriggerEnter", Gears()[0].GetComponentInChildren<Collider>());
        Engine.Frame(0.125f);
        Assert.Equal((null, 1), (validated, Eggs().Length));
        Feed(Eggs()[0]);
        Oeuf_Behaviour.OnEggValidation -= onValidation;
        // Feeding raises OnEggValidation with the egg, adds one success, and removes the egg from
        // the scene and from the counter.
        Assert.Equal((egg, 1, 0, 0), (validated, game.levelEggSuccess, Eggs().Length, Oeuf_Behaviour.nbEggOnScene));
        Until(() => Oeuf_Behaviour.nbEggOnScene == 1);
        Eggs()[0].gameObject.SendMessage("OnBecameInvisible");
        Engine.Frame(0.125f);
        // An egg that goes invisible is removed and counted out without adding a success.
        Assert.Equal((1, 0, 0), (game.levelEggSuccess, Eggs().Length, Oeuf_Behaviour.nbEggOnScene));
    }
}
