// Stand-in for the Unity components, assets and UI that the game's scripts use. There is no renderer,
// audio or physics here: each keeps the values the scripts set, and Graphics.Blit records on the
// destination the source it copied and the material it went through.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    public class Camera : Component
    {
        public RenderTexture activeTexture;

        /// <summary>
        /// Returns the first camera of any tag, enabled or not; Unity's Camera.main returns only an
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault();
    }

    public class Light : Component
    {
        public Color color;
    }

    public class MeshRenderer : Component
    {
        public Material[] materials;
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class CapsuleCollider : Collider
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1f;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            // Stays true for good; in Unity isPlaying turns false when the clip ends.
            isPlaying = true;
        }
    }

    public class LineRenderer : Component
    {
        private Vector3[] positions = new Vector3[0];

        // A new count keeps the points the line had.
        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPositions(Vector3[] newPositions)
        {
            Array.Copy(newPositions, positions, Math.Min(newPositions.Length, positions.Length));
        }

        public Vector3 GetPosition(int index)
        {
            return positions[index];
        }
    }

    public class Shader : Object
    {
        // The project's shader whose `Shader "name"` line matches, from the .shader files beside the program.
        public static Shader Find(string name)
        {
            bool found = Directory.GetFiles(AppContext.BaseDirectory, "*.shader").Any(f => File.ReadLines(f).Any(l => l.Trim() == "Shader \"" + name + "\""));
            return found ? new Shader { name = name } : null;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public void SetFloat(string propertyName, float value)
        {
            floats[propertyName] = value;
        }

        public float GetFloat(string propertyName)
        {
            return floats.TryGetValue(propertyName, out float value) ? value : 0f;
        }
    }

    public class RenderTexture : Object
    {
        public RenderTexture blitSource;
        public Material blitMaterial;
    }

    public static class Graphics
    {
        public static void Blit(RenderTexture source, RenderTexture dest)
        {
            Blit(source, dest, null);
        }

        public static void Blit(RenderTexture source, RenderTexture dest, Material mat)
        {
            dest.blitSource = source;
            dest.blitMaterial = mat;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Console.Error.WriteLine(format, args);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class Image : Component
    {
        public float fillAmount = 1f;
    }
}
