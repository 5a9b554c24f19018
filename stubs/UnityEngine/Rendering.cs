// Stand-in for the engine's renderers, meshes, textures, particles, animator and immediate-mode
// GUI. Nothing is drawn: the animator keeps the state last started on each layer, and the GUI
// keeps each rectangle drawn this frame with its colour.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class ParticleSystem : Component
    {
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        private readonly Color[] pixels;
        private readonly int width;

        public Texture2D(int width, int height)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            pixels[y * width + x] = color;
        }

        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
    }

    public struct AnimatorStateInfo
    {
        internal string state;

        public bool IsName(string name)
        {
            return state == name;
        }
    }

    public class Animator : Behaviour
    {
        // The controller's layers, in order; the bundle names them.
        public string[] layers = new string[0];
        private readonly Dictionary<int, string> current = new Dictionary<int, string>();

        public int GetLayerIndex(string layerName)
        {
            return System.Array.IndexOf(layers, layerName);
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1)
        {
            Play(stateName, layer);
        }

        public void Play(string stateName, int layer = -1)
        {
            current[layer < 0 ? 0 : layer] = stateName;
        }

        // Parameters only pace the clips, which this stand-in does not play.
        public void SetFloat(string name, float value)
        {
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            current.TryGetValue(layerIndex, out string state);
            return new AnimatorStateInfo { state = state };
        }
    }

    public enum EventType
    {
        Repaint
    }

    public class Event
    {
        public static Event current = new Event();
        public EventType type;
    }

    public static class Screen
    {
        public static int height = 1080;
    }

    public static class GUI
    {
        public static Color color = Color.white;

        // Every rectangle drawn since the last frame began, with the colour it was drawn in.
        public static readonly List<(Rect rect, Color color)> drawn = new List<(Rect, Color)>();

        public static void DrawTexture(Rect position, Texture image)
        {
            drawn.Add((position, color));
        }
    }
}
