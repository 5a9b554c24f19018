// Stand-in for the game's content system: content-pack providers, the content load that runs
// their three steps and fills the catalogs, the definitions kept there, and the language.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();

        public void Add(T[] newItems)
        {
            items.AddRange(newItems);
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class ContentPack
    {
        public string identifier;
        public readonly NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> masterPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public readonly NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public readonly NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public readonly NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public readonly NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public readonly NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public readonly NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>();

        public static void Copy(ContentPack from, ContentPack to)
        {
            to.identifier = from.identifier;
            to.bodyPrefabs.Add(from.bodyPrefabs.ToArray());
            to.masterPrefabs.Add(from.masterPrefabs.ToArray());
            to.projectilePrefabs.Add(from.projectilePrefabs.ToArray());
            to.survivorDefs.Add(from.survivorDefs.ToArray());
            to.skillDefs.Add(from.skillDefs.ToArray());
            to.skillFamilies.Add(from.skillFamilies.ToArray());
            to.entityStateTypes.Add(from.entityStateTypes.ToArray());
            to.buffDefs.Add(from.buffDefs.ToArray());
            to.effectDefs.Add(from.effectDefs.ToArray());
            to.networkSoundEventDefs.Add(from.networkSoundEventDefs.ToArray());
        }
    }

    public class LoadStaticContentAsyncArgs
    {
        public float progress;

        public void ReportProgress(float value)
        {
            progress = value;
        }
    }

    public class GetContentPackAsyncArgs : LoadStaticContentAsyncArgs
    {
        public ContentPack output = new ContentPack();
    }

    public class FinalizeAsyncArgs : LoadStaticContentAsyncArgs
    {
    }

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
        public delegate void CollectContentPackProvidersDelegate(AddContentPackProviderDelegate addContentPackProvider);

        public static event CollectContentPackProvidersDelegate collectContentPackProviders;

        static ContentManager()
        {
            Engine.onReset += () => collectContentPackProviders = null;
        }

        // The game's load: collects the providers, runs their three steps in order, fills the
        // catalogs from the game's own content and theirs, then loads the language.
        public static void LoadContent()
        {
            List<IContentPackProvider> providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            List<ContentPack> packs = new List<ContentPack> { RoR2Content.Create() };
            foreach (IContentPackProvider provider in providers)
            {
                Drain(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            }
            foreach (IContentPackProvider provider in providers)
            {
                GetContentPackAsyncArgs args = new GetContentPackAsyncArgs();
                Drain(provider.GenerateContentPackAsync(args));
                packs.Add(args.output);
            }
            foreach (IContentPackProvider provider in providers)
            {
                Drain(provider.FinalizeAsync(new FinalizeAsyncArgs()));
            }
            Catalogs.Fill(packs);
            Language.Load();
        }

        /// <summary>
        /// Every step runs to its end inside this call, one provider after another, and a yielded
        /// value that is not a nested enumerator is passed over at once; unlike a Unity coroutine,
        /// nothing here waits a frame or waits on a yielded wait object.
        /// </summary>
        private static void Drain(IEnumerator steps)
        {
            while (steps.MoveNext())
            {
                if (steps.Current is IEnumerator inner)
                {
                    Drain(inner);
                }
            }
        }
    }
}

namespace RoR2
{
    public enum BuffIndex
    {
        None = -1
    }

    public enum NetworkSoundEventIndex
    {
        Invalid = -1
    }

    public class BuffDef : ScriptableObject
    {
        public Color buffColor;
        public bool canStack;
        public bool isDebuff;
        public bool isHidden;
        public Sprite iconSprite;
        public BuffIndex buffIndex = BuffIndex.None;
    }

    public class EffectDef
    {
        public GameObject prefab;

        public EffectDef(GameObject prefab)
        {
            this.prefab = prefab;
        }
    }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;
        public NetworkSoundEventIndex index = NetworkSoundEventIndex.Invalid;
    }

    public class UnlockableDef : ScriptableObject
    {
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public Color primaryColor;
        public string displayNameToken;
        public string descriptionToken;
        public string outroFlavorToken;
        public string mainEndingEscapeFailureFlavorToken;
        public float desiredSortPosition;
        public UnlockableDef unlockableDef;
    }

    public class SkinDef : ScriptableObject
    {
        [Serializable]
        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public GameObjectActivation[] gameObjectActivations = new GameObjectActivation[0];
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
    }

    // The game's language: the text of each token.
    public class Language
    {
        public static Language currentLanguage;
        public static event Action onCurrentLanguageChanged;
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        static Language()
        {
            Engine.onReset += () =>
            {
                currentLanguage = null;
                onCurrentLanguageChanged = null;
            };
        }

        public void SetStringByToken(string token, string value)
        {
            strings[token] = value;
        }

        // The token itself when no text is known, as in the game.
        public static string GetString(string token)
        {
            return currentLanguage != null && currentLanguage.strings.TryGetValue(token, out string value) ? value : token;
        }

        internal static void Load()
        {
            // The game's language takes each token's text from its language files, but the
            // language made here starts empty, so every token reads back as itself until
            // SetStringByToken adds its text, and text set on an earlier language is dropped with
            // it.
            currentLanguage = new Language();
            onCurrentLanguageChanged?.Invoke();
        }
    }

    // What the content load found, by kind.
    public static class Catalogs
    {
        public static readonly List<GameObject> bodyPrefabs = new List<GameObject>();
        public static readonly List<GameObject> masterPrefabs = new List<GameObject>();
        public static readonly List<GameObject> projectilePrefabs = new List<GameObject>();
        public static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        public static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        public static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
        public static readonly List<Type> entityStateTypes = new List<Type>();
        public static readonly List<BuffDef> buffDefs = new List<BuffDef>();
        public static readonly List<EffectDef> effectDefs = new List<EffectDef>();
        public static readonly List<NetworkSoundEventDef> networkSoundEventDefs = new List<NetworkSoundEventDef>();

        static Catalogs()
        {
            Engine.onReset += () => Fill(new ContentPack[0]);
        }

        internal static void Fill(IEnumerable<ContentPack> packs)
        {
            Set(bodyPrefabs, packs.SelectMany(p => p.bodyPrefabs));
            Set(masterPrefabs, packs.SelectMany(p => p.masterPrefabs));
            Set(projectilePrefabs, packs.SelectMany(p => p.projectilePrefabs));
            Set(survivorDefs, packs.SelectMany(p => p.survivorDefs));
            Set(skillDefs, packs.SelectMany(p => p.skillDefs));
            Set(skillFamilies, packs.SelectMany(p => p.skillFamilies));
            Set(entityStateTypes, packs.SelectMany(p => p.entityStateTypes));
            Set(buffDefs, packs.SelectMany(p => p.buffDefs));
            Set(effectDefs, packs.SelectMany(p => p.effectDefs));
            Set(networkSoundEventDefs, packs.SelectMany(p => p.networkSoundEventDefs));
            for (int i = 0; i < buffDefs.Count; i++)
            {
                buffDefs[i].buffIndex = (BuffIndex)i;
            }
            for (int i = 0; i < networkSoundEventDefs.Count; i++)
            {
                networkSoundEventDefs[i].index = (NetworkSoundEventIndex)i;
            }
        }

        private static void Set<T>(List<T> list, IEnumerable<T> items)
        {
            list.Clear();
            list.AddRange(items);
        }

        public static GameObject FindBodyPrefab(string name) => bodyPrefabs.FirstOrDefault(b => b.name == name);
        public static GameObject FindMasterPrefab(string name) => masterPrefabs.FirstOrDefault(m => m.name == name);
        public static BuffDef FindBuffDef(string name) => buffDefs.FirstOrDefault(b => b.name == name);

        public static BuffDef GetBuffDef(BuffIndex index)
        {
            return index >= 0 && (int)index < buffDefs.Count ? buffDefs[(int)index] : null;
        }

        public static NetworkSoundEventDef GetNetworkSoundEventDef(NetworkSoundEventIndex index)
        {
            return index >= 0 && (int)index < networkSoundEventDefs.Count ? networkSoundEventDefs[(int)index] : null;
        }
    }

    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path)
        {
            return GameAssets.Load<T>(path);
        }
    }
}
