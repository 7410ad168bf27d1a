// The example's entry point, in Unity's place as host: it loads "Tutoriel", runs the frame loop in real
// time, turns console keys into input and shows as text what the screen would show. There is no physics
// here, so F lands the oldest egg with the babies and L lets it fall out of view.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Runs the example as a console loop: each pass drains the pressed keys, lets F or L act on an
/// egg, advances the engine one frame by the real time elapsed, then redraws the text screen when
/// it changed. Screen only reads state back from the scene, so it shows the result of the frame
/// just run. The loop ends on Escape or when the active scene has no registered builder.
/// </summary>
public static class Program
{
    public static void Main()
    {
        // Kept before the redirect so that Screen's text still reaches the terminal while
        // Debug.Log, which writes to Console.Out, goes nowhere.
        TextWriter screen = Console.Out;
        Console.SetOut(TextWriter.Null);
        Scenes.Register();
        // Only records the name; the scene is built at the end of the first Engine.Frame, so that
        // first frame runs with no objects at all.
        SceneManager.LoadScene("Tutoriel");
        Stopwatch clock = Stopwatch.StartNew();
        string shown = null;
        while (true)
        {
            List<ConsoleKey> pressed = new List<ConsoleKey>();
            // Every key waiting in the buffer is taken, so several presses between passes all
            // reach the same frame.
            while (Console.KeyAvailable)
            {
                pressed.Add(Console.ReadKey(true).Key);
            }
            if (pressed.Contains(ConsoleKey.Escape))
            {
                return;
            }
            // Objects are searched in creation order, so this is the oldest egg still on the
            // scene, and null once none remains.
            Oeuf_Behaviour egg = UnityEngine.Object.FindObjectsOfType<Oeuf_Behaviour>().FirstOrDefault();
            if (egg != null && pressed.Contains(ConsoleKey.F))
            {
                // Takes the place of the physics contact with the DropEggs trigger; F wins when F
                // and L come in the same pass.
                egg.gameObject.SendMessage("OnTriggerEnter", GameObject.Find("DropEggs").GetComponent<Collider>());
            }
            else if (egg != null && pressed.Contains(ConsoleKey.L))
            {
                // Destroy only queues the egg, and the Frame call below removes it, so Screen
                // already counts it out.
                egg.gameObject.SendMessage("OnBecameInvisible");
            }
            // Includes the 30 ms sleep and the drawing time; the first pass gets only the time
            // since the clock started.
            float deltaTime = (float)clock.Elapsed.TotalSeconds;
            clock.Restart();
            Engine.Frame(deltaTime, pressed.Select(ToKeyCode).ToArray());
            string text = Screen();
            if (text != shown)
            {
                screen.Write("\x1b[H\x1b[2J" + text);
                shown = text;
            }
            // A name with no builder in Engine.scenes leaves the scene empty after the load, and
            // the example stops.
            if (!Engine.scenes.ContainsKey(SceneManager.GetActiveScene().name))
            {
                return;
            }
            Thread.Sleep(30);
        }
    }

    /// <summary>
    /// Every other key, F and L included, also reaches the frame as Return, so it counts for
    /// Input.anyKeyDown.
    /// </summary>
    static KeyCode ToKeyCode(ConsoleKey key)
    {
        switch (key)
        {
            case ConsoleKey.LeftArrow:
                return KeyCode.LeftArrow;
            case ConsoleKey.RightArrow:
                return KeyCode.RightArrow;
            case ConsoleKey.Spacebar:
                return KeyCode.Space;
            default:
                return KeyCode.Return;
        }
    }

    static string Screen()
    {
        StringBuilder s = new StringBuilder();
        s.AppendLine("Scene: " + SceneManager.GetActiveScene().name + "    [arrows] gears  [Space] defend  [F] feed an egg  [L] lose an egg  [Esc] quit\n");
        foreach (Game_Manager game in UnityEngine.Object.FindObjectsOfType<Game_Manager>())
        {
            s.AppendLine(game.header.text);
            if (game.canvasIntroduction.activeSelf)
            {
                s.AppendLine("\n" + game.introduction.text + "\n");
            }
            s.AppendLine(game.headerHacking.text + (game.hackerWaring.activeSelf ? "\n/!\\ HACKER WARNING /!\\" : ""));
            s.AppendLine(game.nbEggs.text + "    Time " + game.time.text + "    Defence " + game.defenceFeedBack.fillAmount.ToString("P0"));
        }
        foreach (Engrenage_Controller gear in UnityEngine.Object.FindObjectsOfType<Engrenage_Controller>())
        {
            Quaternion rotation = gear.transform.rotation;
            // Angle about z in degrees: a 90° z rotation has z = w ≈ 0.707, atan2 gives 45°,
            // doubled 90; adding 360 before % turns -90 into 270.
            float turn = (2f * MathF.Atan2(rotation.z, rotation.w) * 180f / MathF.PI + 360f) % 360f;
            s.AppendLine($"{gear.gameObject.name}: turn {turn,4:F0}  light {(gear.feedBackActif_light?.color == Color.red ? "red" : "green")}{(gear.isHacked ? "  HACKED" : "")}");
        }
        foreach (Camera camera in UnityEngine.Object.FindObjectsOfType<Camera>())
        {
            s.AppendLine("Camera at " + camera.transform.position);
        }
        s.AppendLine("Eggs on the scene: " + UnityEngine.Object.FindObjectsOfType<Oeuf_Behaviour>().Length);
        GameObject soundManager = GameObject.Find("SoundManager");
        if (soundManager != null)
        {
            AudioSource[] music = soundManager.GetComponents<AudioSource>();
            // Indexes the SoundManager's sources in the order they were added, so it needs at
            // least three of them.
            s.AppendLine($"Music {music[1].volume}  attack music {music[2].volume}");
        }
        // Instantiate names copies of the FX_Player prefab this way; Distinct lists a clip once
        // however many copies play it.
        IEnumerable<string> clips = UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(a => a.gameObject.name == "FX_Player(Clone)").Select(a => a.clip.name);
        s.AppendLine("Playing: " + string.Join(", ", clips.Distinct()));
        return s.ToString();
    }
}
