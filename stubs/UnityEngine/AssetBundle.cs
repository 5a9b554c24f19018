// Stand-in for the engine's asset bundles, read from a plain text form instead of the binary
// one. Each top-level line declares an asset: "sprite NAME", "texture NAME" or "object NAME".
// An object's body is indented two spaces a level: "object NAME" (a child), "position x y z",
// "scale x y z", "inactive", and "component TYPE" with its fields one level deeper as
// "FIELD VALUE". A string[] value is split on '|'; a Mesh value is "cx cy cz | sx sy sz" (its
// bounds); a ChildLocator's "children A | B" names descendants for its pairs. Objects are prefabs.
// Also here: addressable assets and the networking and event namespaces' members.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        // Null when the file is absent, as in the engine.
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            AssetBundle bundle = new AssetBundle { name = Path.GetFileName(path) };
            List<(int depth, string text)> lines = File.ReadAllLines(path)
                .Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("#"))
                .Select(l => ((l.Length - l.TrimStart().Length) / 2, l.Trim()))
                .ToList();
            int index = 0;
            Engine.MakeAsset(() =>
            {
                while (index < lines.Count)
                {
                    string[] head = lines[index].text.Split(new[] { ' ' }, 2);
                    index++;
                    Object asset = head[0] == "sprite" ? new Sprite()
                        : head[0] == "texture" ? new Texture()
                        : (Object)ReadObject(head[1], lines, ref index, 1);
                    asset.name = head[1];
                    bundle.assets[head[1]] = asset;
                }
                return bundle;
            });
            return bundle;
        }

        public bool Contains(string name)
        {
            return assets.ContainsKey(name);
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return assets.TryGetValue(name, out Object asset) ? asset as T : null;
        }

        private static GameObject ReadObject(string name, List<(int depth, string text)> lines, ref int index, int depth)
        {
            GameObject gameObject = new GameObject(name);
            List<(Component component, string[] names)> locators = new List<(Component, string[])>();
            while (index < lines.Count && lines[index].depth >= depth)
            {
                string[] line = lines[index].text.Split(new[] { ' ' }, 2);
                index++;
                switch (line[0])
                {
                    case "object":
                        ReadObject(line[1], lines, ref index, depth + 1).transform.SetParent(gameObject.transform, false);
                        break;
                    case "position":
                        gameObject.transform.localPosition = ParseVector(line[1]);
                        break;
                    case "scale":
                        gameObject.transform.localScale = ParseVector(line[1]);
                        break;
                    case "inactive":
                        gameObject.SetActiveQuietly(false);
                        break;
                    case "component":
                        Type type = typeof(AssetBundle).Assembly.GetTypes().First(t => t.Name == line[1] && typeof(Component).IsAssignableFrom(t));
                        Component component = gameObject.AddComponent(type);
                        while (index < lines.Count && lines[index].depth > depth)
                        {
                            string[] field = lines[index].text.Split(new[] { ' ' }, 2);
                            index++;
                            if (field[0] == "children")
                            {
                                locators.Add((component, Split(field[1])));
                            }
                            else
                            {
                                FieldInfo info = type.GetField(field[0]);
                                info.SetValue(component, Parse(info.FieldType, field[1]));
                            }
                        }
                        break;
                }
            }
            foreach ((Component component, string[] names) in locators)
            {
                Transform[] all = gameObject.GetComponentsInChildren<Transform>(true);
                ((RoR2.ChildLocator)component).transformPairs = names
                    .Select(n => new RoR2.ChildLocator.NameTransformPair { name = n, transform = all.First(t => t.name == n) })
                    .ToArray();
            }
            return gameObject;
        }

        private static string[] Split(string value)
        {
            return value.Split('|').Select(s => s.Trim()).ToArray();
        }

        private static Vector3 ParseVector(string value)
        {
            float[] n = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(n[0], n[1], n[2]);
        }

        private static object Parse(Type type, string value)
        {
            if (type == typeof(string[]))
            {
                return Split(value);
            }
            if (type == typeof(Mesh))
            {
                string[] parts = Split(value);
                return new Mesh { bounds = new Bounds(ParseVector(parts[0]), ParseVector(parts[1])) };
            }
            if (type == typeof(Vector3))
            {
                return ParseVector(value);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public struct AsyncOperationHandle<T>
    {
        internal T result;

        public T WaitForCompletion()
        {
            return result;
        }
    }

    // Addressable keys resolve to the game's resources.
    public static class Addressables
    {
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            return new AsyncOperationHandle<T> { result = RoR2.GameAssets.Load<T>((string)key) };
        }
    }
}

namespace UnityEngine.Networking
{
    // This stand-in runs as the host: server and client in one.
    public static class NetworkServer
    {
        public static bool active = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute
    {
    }

    public class NetworkIdentity : Behaviour
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
