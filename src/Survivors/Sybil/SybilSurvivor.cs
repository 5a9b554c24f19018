/*
 * Defines the survivor on the SurvivorBase template: bundle and prefab names, body stats, skills,
 * skins, entity state machines and the AI master. Initialize loads the bundle and stops with an
 * error if it or the model is missing. InitializeCharacter registers the entity states, fills
 * tokens and SybilAssets, and then sets up state machines, skills, skins and the AI master in that
 * order. It then scales the models and adds body components. A server-wide damage hook turns each
 * hit's proc coefficient into power on the attacker's SybilMovement. Skins come from a mesh naming
 * convention in which every mesh belongs to one outfit, apart from the weapon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using SybilMod.Modules;
using SybilMod.Modules.Characters;
using SybilMod.Survivors.Sybil.Components;
using SybilMod.Survivors.Sybil.SkillStates;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace SybilMod.Survivors.Sybil
{
    public class SybilSurvivor : SurvivorBase<SybilSurvivor>
    {
        public override string assetBundleName => "sybil";
        public override string bodyName => "TeltelixSybilBody";
        public override string masterName => "TeltelixSybilMonsterMaster";
        public override string modelPrefabName => "mdlSybil";
        public override string displayPrefabName => "SybilDisplay";

        public const string SYBIL_PREFIX = SybilPlugin.DEVELOPER_PREFIX + "_SYBIL_";
        public const float modelScale = 1.25f;

        public override string survivorTokenPrefix => SYBIL_PREFIX;

        /// <summary>
        /// Built afresh on every read, so the portrait, crosshair and pod are loaded again each
        /// time the property is used.
        /// </summary>
        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = SYBIL_PREFIX + "NAME",
            subtitleNameToken = SYBIL_PREFIX + "SUBTITLE",

            characterPortrait = assetBundle.LoadAsset<Texture>("texSybilIcon"),
            bodyColor = new Color(0.62f, 0.5f, 0.95f),
            sortPosition = 102,

            crosshair = Asset.LoadCrosshair("Standard"),
            podPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod"),

            maxHealth = 100f,
            healthRegen = 1.5f,
            armor = 0f,

            moveSpeed = SybilStaticValues.moveSpeed,

            jumpPower = SybilStaticValues.jumpPower,
            jumpCount = SybilStaticValues.jumpCount,

            cameraParamsVerticalOffset = 1.37f,
            cameraParamsDepth = -10f,
        };

        /// <summary>
        /// Produces one entry per ChildLocator child whose name starts with "Mesh". It returns an
        /// empty array when the model object or its ChildLocator is missing.
        /// </summary>
        public override CustomRendererInfo[] customRendererInfos
        {
            get
            {
                ChildLocator childLocator = characterModelObject ? characterModelObject.GetComponent<ChildLocator>() : null;
                if (!childLocator)
                {
                    return Array.Empty<CustomRendererInfo>();
                }

                List<CustomRendererInfo> renderers = new List<CustomRendererInfo>();
                foreach (ChildLocator.NameTransformPair pair in childLocator.transformPairs)
                {
                    if (pair.name.StartsWith("Mesh"))
                    {
                        renderers.Add(new CustomRendererInfo { childName = pair.name });
                    }
                }

                return renderers.ToArray();
            }
        }

        public override UnlockableDef characterUnlockableDef => null;
        public override ItemDisplaysBase itemDisplays => null;

        public override AssetBundle assetBundle { get; protected set; }

        public override GameObject bodyPrefab { get; protected set; }
        public override CharacterBody prefabCharacterBody { get; protected set; }

        public override GameObject characterModelObject { get; protected set; }
        public override CharacterModel prefabCharacterModel { get; protected set; }

        public override GameObject displayPrefab { get; protected set; }

        // One skin per wearable outfit; the weapon shows in every skin.
        public static readonly (string key, string displayName)[] outfits =
        {
            ("", "Sun Greaves"),
            ("vest", "Basic Vest"),
            ("sleeve", "Cling Sleeve"),
            ("xix", "XIX"),
            ("pants", "Big Pants"),
            ("classy", "Classy"),
            ("professional", "Professional"),
            ("guardian", "Guardian"),
            ("sleepytime", "Sleepytime"),
            ("solsister", "Sol Sister"),
            ("soldier", "Soldier"),
            ("bleedingheart", "Bleeding Heart"),
        };

        /// <summary>
        /// Returns null when the bundle has no sprite of that name.
        /// </summary>
        private Sprite Icon(string name) => assetBundle.LoadAsset<Sprite>(name);

        public override void Initialize()
        {
            assetBundle = Asset.LoadAssetBundle(assetBundleName);

            // Returning here skips base.Initialize entirely, so nothing else for the survivor is
            // set up when the bundle or model is missing.
            if (!assetBundle || !assetBundle.Contains(modelPrefabName))
            {
                Log.Error($"Sybil asset bundle is missing or has no model. Rebuild it with Tools/build_bundle.sh.");
                return;
            }

            base.Initialize();
        }

        public override void InitializeCharacter()
        {
            // The base setup runs first. The steps below use bodyPrefab, characterModelObject,
            // displayPrefab and prefabCharacterBody.
            base.InitializeCharacter();

            foreach (Type entityState in new[]
            {
                typeof(SybilMain),
                typeof(DreamBreaker),
                typeof(ThrowWeapon),
                typeof(DropKick),
                typeof(SlideOrPlunge),
                typeof(Slide),
                typeof(Sunsetter),
                typeof(Heal),
            })
            {
                // Each state type the skills and state machines refer to is registered with
                // Content.
                Content.AddEntityState(entityState);
            }

            SybilTokens.Init();
            SybilAssets.Init(assetBundle);

            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();

            // The scale is multiplied into the existing scale. A model at scale 1 becomes 1.25,
            // and so does the display model when there is one.
            characterModelObject.transform.localScale *= modelScale;
            if (displayPrefab)
            {
                displayPrefab.transform.localScale *= modelScale;
            }

            Prefabs.SetupHitBoxGroup(characterModelObject, "SwordGroup", "SwordHitbox");

            // AkGameObj is added only when the body lacks one, so there is never a duplicate.
            if (!bodyPrefab.GetComponent<AkGameObj>())
            {
                bodyPrefab.AddComponent<AkGameObj>();
            }

            bodyPrefab.AddComponent<SybilMovement>();
            bodyPrefab.AddComponent<SybilKickTracker>();

            // Exempt from fall damage.
            prefabCharacterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            // A static handler that sees every damage event on the server, not only this body's.
            // The filtering happens inside the handler.
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            // Power is granted only to a living attacker reference, only for damage to another
            // body, and only when the proc coefficient is positive. A hit with coefficient 1 calls
            // AddPower(1). Self-damage and zero-proc hits add nothing, as do attackers without
            // SybilMovement.
            if (report.attackerBody && report.victimBody != report.attackerBody && report.damageInfo.procCoefficient > 0f)
            {
                SybilMovement movement = report.attackerBody.GetComponent<SybilMovement>();
                if (movement)
                {
                    movement.AddPower(report.damageInfo.procCoefficient);
                }
            }
        }

        public override void InitializeEntityStateMachines()
        {
            // Existing machines are removed first. The skills below name "Body" and "Weapon" as
            // their machines, so those names must match what is added here.
            Prefabs.ClearEntityStateMachines(bodyPrefab);
            // The Body machine idles in SybilMain, and bodies start in the teleporter spawn state.
            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(SybilMain), typeof(EntityStates.SpawnTeleporterState));
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon");
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon2");
        }

        public override void InitializeSkills()
        {
            // Skills are cleared before rebuilding. Each slot then gets its family created before
            // its skill is added.
            Skills.ClearGenericSkills(bodyPrefab);

            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = SYBIL_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = SYBIL_PREFIX + "PASSIVE_DESCRIPTION",
                icon = Icon("texSybilPassive"),
            };

            // Primary: Dream Breaker, tapped for three swings.
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary);

            SteppedSkillDef dreamBreaker = Skills.CreateSkillDef<SteppedSkillDef>(new SkillDefInfo(
                "SybilDreamBreaker",
                SYBIL_PREFIX + "PRIMARY_NAME",
                SYBIL_PREFIX + "PRIMARY_DESCRIPTION",
                Icon("texSybilPrimary"),
                new SerializableEntityStateType(typeof(DreamBreaker)),
                "Weapon",
                true));

            // The skill cycles through swings 0, 1 and 2. If the next press comes more than 0.5
            // seconds late, the cycle restarts at the first swing.
            dreamBreaker.stepCount = 3;
            dreamBreaker.stepGraceDuration = 0.5f;

            Skills.AddPrimarySkills(bodyPrefab, dreamBreaker);

            // Secondary: throw the Dream Breaker.
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary);

            // One stock recharging in 1 second. It must be pressed anew for each throw and ends
            // sprinting.
            SkillDef throwWeapon = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SybilThrow",
                skillNameToken = SYBIL_PREFIX + "SECONDARY_THROW_NAME",
                skillDescriptionToken = SYBIL_PREFIX + "SECONDARY_THROW_DESCRIPTION",
                skillIcon = Icon("texSybilSecondary"),
                activationState = new SerializableEntityStateType(typeof(ThrowWeapon)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = 1f,
                baseMaxStock = 1,
                mustKeyPress = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = true
            });

            Skills.AddSecondarySkills(bodyPrefab, throwWeapon);

            // Utility: Slide.
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility);

            // This runs on the Body machine, so it replaces the main state instead of a weapon
            // machine. Its PrioritySkill level and 0.6-second recharge allow quick reuse, and it
            // keeps sprinting.
            SkillDef slide = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SybilSlide",
                skillNameToken = SYBIL_PREFIX + "UTILITY_NAME",
                skillDescriptionToken = SYBIL_PREFIX + "UTILITY_DESCRIPTION",
                skillIcon = Icon("texSybilUtility"),
                activationState = new SerializableEntityStateType(typeof(SlideOrPlunge)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = 0.6f,
                baseMaxStock = 1,
                mustKeyPress = true,
                isCombatSkill = false,
                cancelSprintingOnActivation = false
            });

            Skills.AddUtilitySkills(bodyPrefab, slide);

            // Special: Heal.
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special);

            // Shares the Weapon machine with the primary and secondary, so it competes with them
            // for that machine. It has one stock and a 2-second recharge.
            SkillDef heal = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SybilHeal",
                skillNameToken = SYBIL_PREFIX + "SPECIAL_NAME",
                skillDescriptionToken = SYBIL_PREFIX + "SPECIAL_DESCRIPTION",
                skillIcon = Icon("texSybilSpecial"),
                activationState = new SerializableEntityStateType(typeof(Heal)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = 2f,
                baseMaxStock = 1,
                mustKeyPress = true,
                isCombatSkill = false,
                cancelSprintingOnActivation = true
            });

            Skills.AddSpecialSkills(bodyPrefab, heal);
        }

        // Mesh__vest.Shirt belongs to the outfit keyed "vest"; a mesh without "__" belongs
        // to the default outfit, and the weapon shows in every outfit.
        private static string OutfitOf(Transform mesh)
        {
            // Takes the text after the first "__". "Mesh__vest.Shirt" has "__" at index 4, which
            // leaves "vest.Shirt". A name without "__", such as "MeshBody", leaves "".
            string split = mesh.name.IndexOf("__", StringComparison.Ordinal) is int index && index >= 0
                ? mesh.name.Substring(index + 2)
                : "";
            // Cuts at the first dot: "vest.Shirt" becomes "vest". A name with no dot, such as
            // "Mesh__xix", keeps "xix" whole.
            int dot = split.IndexOf('.');
            return dot < 0 ? split : split.Substring(0, dot);
        }

        private static bool IsWeapon(Transform mesh)
        {
            return mesh.name.Contains("PlayerWepon");
        }

        private static bool InOutfit(Transform mesh, string key)
        {
            // The weapon mesh passes for every key, so it shows in every outfit.
            return IsWeapon(mesh) || OutfitOf(mesh) == key;
        }

        private static void ShowOutfit(GameObject model, string key)
        {
            foreach (SkinnedMeshRenderer renderer in model.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                // Each renderer's object is turned on or off, including inactive ones, so exactly
                // the chosen outfit and the weapon are active.
                renderer.gameObject.SetActive(InOutfit(renderer.transform, key));
            }
        }

        public override void InitializeSkins()
        {
            GameObject model = prefabCharacterModel.gameObject;
            ModelSkinController skinController = model.AddComponent<ModelSkinController>();
            // Inactive meshes are included, because most outfits start hidden.
            SkinnedMeshRenderer[] meshes = model.GetComponentsInChildren<SkinnedMeshRenderer>(true);

            List<SkinDef> skinDefs = new List<SkinDef>();

            foreach ((string key, string displayName) in outfits)
            {
                // The default outfit uses the DEFAULT_SKIN token.
                string token = key == "" ? "DEFAULT_SKIN" : "SKIN_" + key.ToUpperInvariant();
                // A name token is added for every outfit, including outfits skipped just below.
                SybilTokens.AddSkinName(token, displayName);

                // Only outfits with a matching mesh get a skin; the others have nothing to show.
                if (key != "" && !meshes.Any(m => OutfitOf(m.transform) == key))
                {
                    continue;
                }

                SkinDef skin = Skins.CreateSkinDef(SYBIL_PREFIX + token + "_NAME",
                    Icon("texSybilSkin"),
                    prefabCharacterModel.baseRendererInfos,
                    model);

                // The activation list covers every mesh, so picking a skin also turns off the
                // other outfits. For "vest", Mesh__vest.Shirt and the weapon turn on and MeshBody
                // turns off.
                skin.gameObjectActivations = meshes
                    .Select(m => new SkinDef.GameObjectActivation
                    {
                        gameObject = m.gameObject,
                        shouldActivate = InOutfit(m.transform, key),
                    })
                    .ToArray();

                skinDefs.Add(skin);
            }

            // Skins follow the order of outfits with empty ones left out. The default outfit,
            // which is never skipped, is index 0.
            skinController.skins = skinDefs.ToArray();

            // Start in the default outfit.
            ShowOutfit(model, "");

            // The display model shows the default outfit and shares the same skins.
            if (displayPrefab)
            {
                ShowOutfit(displayPrefab, "");

                // The display reuses its own skin controller, or gets one on its CharacterModel's
                // object. If it has neither, it gets no skins.
                ModelSkinController displaySkinController = displayPrefab.GetComponentInChildren<ModelSkinController>();
                if (!displaySkinController)
                {
                    CharacterModel displayModel = displayPrefab.GetComponentInChildren<CharacterModel>();
                    if (displayModel)
                    {
                        displaySkinController = displayModel.gameObject.AddComponent<ModelSkinController>();
                    }
                }

                if (displaySkinController)
                {
                    displaySkinController.skins = skinController.skins;
                }
            }
        }

        public override void InitializeCharacterMaster()
        {
            // The AI master is built from the finished body prefab under the master name.
            SybilAI.Init(bodyPrefab, masterName);
        }
    }
}
