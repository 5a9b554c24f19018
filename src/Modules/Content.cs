/*
 * Builds the mod's definitions and appends each one to the matching static list in ContentPacks,
 * where it waits until the game asks the provider for its content. Most methods only append an
 * object they are given. CreateSurvivor and the three CreateAndAdd methods first create and fill a
 * def, and the CreateAndAdd methods also return it so the caller can keep a reference. Nothing
 * here checks for duplicates, so each call adds one more entry, and every call has to happen
 * before ContentPacks copies its lists.
 */
using System;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace SybilMod.Modules
{
    /// <summary>
    /// Adds the mod's content to the lists that ContentPacks hands to the game.
    /// </summary>
    public static class Content
    {
        public static void AddCharacterBodyPrefab(GameObject bodyPrefab)
        {
            ContentPacks.bodyPrefabs.Add(bodyPrefab);
        }

        public static void AddMasterPrefab(GameObject masterPrefab)
        {
            ContentPacks.masterPrefabs.Add(masterPrefab);
        }

        public static void AddProjectilePrefab(GameObject projectilePrefab)
        {
            ContentPacks.projectilePrefabs.Add(projectilePrefab);
        }

        // The survivor's tokens all share the prefix: NAME, DESCRIPTION, OUTRO_FLAVOR and
        // OUTRO_FAILURE.
        public static void CreateSurvivor(GameObject bodyPrefab, GameObject displayPrefab, Color charColor, string tokenPrefix, UnlockableDef unlockableDef, float sortPosition)
        {
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = charColor;

            // Removes every "Body" in the prefab name. "SybilBody" gives "Sybil", and
            // "BodyguardBody" would give "guard".
            survivorDef.cachedName = bodyPrefab.name.Replace("Body", "");
            survivorDef.displayNameToken = tokenPrefix + "NAME";
            survivorDef.descriptionToken = tokenPrefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = tokenPrefix + "OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = tokenPrefix + "OUTRO_FAILURE";

            survivorDef.desiredSortPosition = sortPosition;
            survivorDef.unlockableDef = unlockableDef;

            // The def is only listed here. The game sees it once ContentPacks copies the list into
            // its content pack.
            ContentPacks.survivorDefs.Add(survivorDef);
        }

        public static void AddSkillDef(SkillDef skillDef)
        {
            ContentPacks.skillDefs.Add(skillDef);
        }

        public static void AddSkillFamily(SkillFamily skillFamily)
        {
            ContentPacks.skillFamilies.Add(skillFamily);
        }

        public static void AddEntityState(Type entityState)
        {
            ContentPacks.entityStates.Add(entityState);
        }

        public static BuffDef CreateAndAddBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff)
        {
            // Every call creates and lists a new def, so two calls with the same name give two
            // separate buffs.
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.iconSprite = buffIcon;

            ContentPacks.buffDefs.Add(buffDef);
            return buffDef;
        }

        public static EffectDef CreateAndAddEffectDef(GameObject effectPrefab)
        {
            EffectDef effectDef = new EffectDef(effectPrefab);

            ContentPacks.effectDefs.Add(effectDef);
            return effectDef;
        }

        public static NetworkSoundEventDef CreateAndAddNetworkSoundEventDef(string eventName)
        {
            NetworkSoundEventDef networkSoundEventDef = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            networkSoundEventDef.name = eventName;
            // One string is used for both the asset name and the sound event it plays.
            networkSoundEventDef.eventName = eventName;

            ContentPacks.networkSoundEventDefs.Add(networkSoundEventDef);
            return networkSoundEventDef;
        }
    }
}
