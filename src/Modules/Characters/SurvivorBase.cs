/*
 * Builds a survivor's body and display prefabs from its asset bundle and registers them with the
 * mod's content. Subclasses supply the names, stats, renderer children and unlockable through the
 * abstract properties. InitializeCharacter reads these, fills the prefab properties in order, and
 * hands the body and survivor to Content. Initialize calls only InitializeCharacter; the four
 * other abstract steps are not called from here.
 */
using RoR2;
using UnityEngine;

namespace SybilMod.Modules.Characters
{
    /// <summary>
    /// The shared setup of a survivor: the model from its bundle under a new body, the display,
    /// and the survivor def. The survivor adds its state machines, skills, skins and AI master.
    /// </summary>
    public abstract class SurvivorBase<T> where T : SurvivorBase<T>
    {
        public abstract string assetBundleName { get; }
        public abstract string bodyName { get; }
        public abstract string masterName { get; }
        public abstract string modelPrefabName { get; }
        public abstract string displayPrefabName { get; }
        public abstract string survivorTokenPrefix { get; }

        public abstract BodyInfo bodyInfo { get; }
        /// <summary>
        /// The same names are used for the body's model and the display; names a model lacks are
        /// skipped.
        /// </summary>
        public abstract CustomRendererInfo[] customRendererInfos { get; }
        public abstract UnlockableDef characterUnlockableDef { get; }
        public abstract ItemDisplaysBase itemDisplays { get; }

        /// <summary>
        /// Must be set before InitializeCharacter, since both the model and the display load from
        /// it.
        /// </summary>
        public abstract AssetBundle assetBundle { get; protected set; }

        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }

        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }

        public abstract GameObject displayPrefab { get; protected set; }

        public virtual void Initialize()
        {
            InitializeCharacter();
        }

        /// <summary>
        /// bodyInfo is read once here, since each read builds it anew.
        /// </summary>
        public virtual void InitializeCharacter()
        {
            BodyInfo info = bodyInfo;

            characterModelObject = Prefabs.LoadCharacterModel(assetBundle, modelPrefabName);
            bodyPrefab = Prefabs.CreateBodyPrefab(characterModelObject, info);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();
            // Must follow CreateBodyPrefab, which sets the ModelLocator's modelTransform that this
            // lookup reads.
            prefabCharacterModel = Prefabs.SetupCharacterModel(bodyPrefab, customRendererInfos);

            // Null when the bundle has no such asset, and that null is passed on to
            // CreateSurvivor.
            displayPrefab = Prefabs.CreateDisplayPrefab(assetBundle, displayPrefabName, customRendererInfos);

            Content.AddCharacterBodyPrefab(bodyPrefab);
            Content.CreateSurvivor(bodyPrefab, displayPrefab, info.bodyColor, survivorTokenPrefix, characterUnlockableDef, info.sortPosition);
        }

        public abstract void InitializeEntityStateMachines();
        public abstract void InitializeSkills();
        public abstract void InitializeSkins();
        public abstract void InitializeCharacterMaster();
    }
}
