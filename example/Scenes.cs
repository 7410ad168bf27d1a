// The example's scenes, built in code as the host: "Tutoriel" and "MainGameplay" hold the same objects
// with each level's own values. Art and sounds are blank placeholders.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Register must run before the first LoadScene: Engine.Frame builds only scenes named in
/// Engine.scenes and otherwise leaves the scene empty.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        // Each load runs the builder again, so every load makes fresh objects; the two levels
        // differ only in egg count and countdown.
        Engine.scenes["Tutoriel"] = () => Build(3, 120, 3f);
        Engine.scenes["MainGameplay"] = () => Build(10, 180, 3f);
    }

    static void Build(int levelEggCount, int levelCountDown, float spawnFrequency)
    {
        GameObject camera = Place(new GameObject("Main Camera"), 20f, 0f, 0f);
        camera.AddComponent<Camera>();
        // Awake runs inside AddComponent, before the fields below are set; the scripts first see
        // these values in Start, on the next Engine.Frame.
        Camera_Controller cameraController = camera.AddComponent<Camera_Controller>();
        cameraController.speed = 4f;
        cameraController.speedRotation = 45f;
        cameraController.distanceCameraInitiale = 20f;
        cameraController.targets = new List<Transform>();
        // Engine.Frame passes the camera image through components in the order they were added, so
        // those with an OnRenderImage chain in this order.
        camera.AddComponent<Kino.AnalogGlitch>();
        camera.AddComponent<BWEffect>();
        camera.AddComponent<CRTEffect>().material = new Material(null) { name = "CRT" };

        // The gears' line runs from SpawnEggs down to DropEggs.
        GameObject spawnEggs = Place(new GameObject("SpawnEggs"), 0f, 8f, -8f);
        // The egg validates only against an object of this name, and Program's F key finds it by
        // the same name.
        Place(new GameObject("DropEggs"), 0f, -5f, 8f).AddComponent<CapsuleCollider>().isTrigger = true;
        // One array shared by every gear, so a change to one of these materials shows on all of
        // them.
        Material[] states = { new Material(null) { name = "hacked" }, new Material(null) { name = "manual" }, new Material(null) { name = "automatic" } };
        // One entry per gear: its length sets how many gears are built.
        int[] modes = { 0, 1, 0, -1, 0 };
        for (int i = 0; i < modes.Length; i++)
        {
            // Each gear steps 2.5 down and 3 along z: gear 1 at (0, 6, -6), gear 5 at (0, -4, 6),
            // between SpawnEggs and DropEggs.
            GameObject gear = Place(new GameObject("Gear " + (i + 1)), 0f, 6f - 2.5f * i, -6f + 3f * i);
            Engrenage_Controller engrenage = gear.AddComponent<Engrenage_Controller>();
            engrenage.angle = 90f;
            // True for gears 1, 3 and 5.
            engrenage.isGrand = i % 2 == 0;
            engrenage.isAutomatique = modes[i];
            engrenage.states = states;
            Child(gear, "Light").AddComponent<Light>();
            GameObject capsule = Child(gear, "Capsule");
            capsule.AddComponent<CapsuleCollider>();
            capsule.AddComponent<MeshRenderer>();
        }

        GameObject canvas = new GameObject("Main_CANVAS");
        GameObject canvasIntroduction = Child(canvas, "Introduction");

        GameObject soundManager = new GameObject("SoundManager");
        for (int i = 0; i < 3; i++)
        {
            AudioSource source = soundManager.AddComponent<AudioSource>();
            source.clip = new AudioClip { name = "music " + i };
            // Source 2 starts silent; Program reads sources 1 and 2 as the music and the attack
            // music.
            source.volume = i == 2 ? 0f : 1f;
            source.Play();
        }

        // As a prefab it is outside the scene: its AudioSource gets no Awake and is never found
        // until FX_Manager copies it.
        GameObject soundPlayer = Engine.Prefab("FX_Player");
        soundPlayer.AddComponent<AudioSource>();
        GameObject manager = new GameObject("Game_Manager");
        FX_Manager fxManager = Child(manager, "FX_Manager").AddComponent<FX_Manager>();
        fxManager.prefab_FX_Player = soundPlayer;
        fxManager.clips = new AudioClip[9];
        for (int i = 0; i < fxManager.clips.Length; i++)
        {
            fxManager.clips[i] = new AudioClip { name = "fx " + i };
        }
        Child(manager, "Line").AddComponent<LineRenderer>();
        Child(manager, "HackerLine").AddComponent<LineRenderer>();

        // The prefab's Oeuf_Behaviour never starts, so only Instantiate's copies add to
        // nbEggOnScene.
        GameObject egg = Engine.Prefab("Egg");
        egg.AddComponent<Oeuf_Behaviour>();
        egg.AddComponent<CapsuleCollider>();
        Game_Manager game = manager.AddComponent<Game_Manager>();
        game.levelEggCount = levelEggCount;
        game.levelCountDown = levelCountDown;
        game.spawnFrequency = spawnFrequency;
        game.eggPrefab = egg;
        game.prefab_lianes = Engine.Prefab("Lianes");
        game.spawnEgg = spawnEggs.transform;
        game.hackerWaring = Child(canvas, "HackerWarning");
        game.nbEggs = Child(canvas, "nbEgg").AddComponent<Text>();
        game.time = Child(canvas, "Time").AddComponent<Text>();
        game.header = Child(canvas, "Header").AddComponent<Text>();
        game.headerHacking = Child(canvas, "HeaderHacking").AddComponent<Text>();
        game.introduction = Child(canvasIntroduction, "Text").AddComponent<Text>();
        game.canvasIntroduction = canvasIntroduction;
        game.defenceFeedBack = Child(canvas, "DefenceFeedBack").AddComponent<Image>();
    }

    static GameObject Place(GameObject obj, float x, float y, float z)
    {
        obj.transform.position = new Vector3(x, y, z);
        return obj;
    }

    /// <summary>
    /// Parenting through Transform.parent makes the child visible to GetComponentsInChildren and to
    /// Find paths such as /Main_CANVAS/Introduction.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }
}
