/*
 * Registers the survivor. It loads the asset bundle, and only when the bundle holds the model does
 * it go on to register entity states, tokens, assets, state machines, skills, skins and the AI
 * master. It then scales the model and adds the movement and kick-tracking components. Skins are
 * built from a fixed outfit table by reading an outfit key out of each skinned mesh name, so a
 * single bundle carries every outfit. A server-side damage hook feeds magical power to the
 * attacker's movement component. SybilTokens supplies all display strings, including a name for
 * each outfit.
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
using PrimaryDreamBreaker = SybilMod.Survivors.Sybil.SkillStates.DreamBreaker;

namespace SybilMod.Survivors.Sybil
{
    // survivor definition for Sybil: a sword-wielding body with Pseudoregalia movement
    public class SybilSurvivor : SurvivorBase<SybilSurvivor>
    {
        /// <summary>
        /// Every language key for the body, skills and skins is built from this prefix, so changing
        /// it changes every lookup at once.
        /// </summary>
        public const string SYBIL_PREFIX = "TELTELIX_SYBIL_";

        // the model is scaled up by a quarter after import
        public const float modelScale = 1.25f;

        // asset
        public override string assetBundleName => "sybil";

        // required fields
        public override string bodyName => "TeltelixSybilBody";
        public override string masterName => "TeltelixSybilMonsterMaster";
        /// <summary>
        /// Table order sets the order of the skins. The empty key is the default and matches meshes
        /// with no "__" marker. Every other key must equal the suffix that OutfitOf extracts from a
        /// mesh name, and the second value becomes that skin's display name.
        /// </summary>
        public static readonly (string key, string name)[] outfits =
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

        public override string modelPrefabName => "mdlSybil";
        public override string displayPrefabName => "SybilDisplay";

        public override string survivorTokenPrefix => SYBIL_PREFIX;

        /// <summary>
        /// Expression-bodied, so every read builds a new BodyInfo and loads the portrait and
        /// crosshair again.
        /// </summary>
        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = SYBIL_PREFIX + "NAME",
            subtitleNameToken = SYBIL_PREFIX + "SUBTITLE",

            characterPortrait = assetBundle.LoadAsset<Texture>("texSybilIcon"),
            bodyColor = new Color(0.62f, 0.5f, 0.95f),
            sortPosition = 102f,

            crosshair = Asset.LoadCrosshair("Standard"),
            podPrefab = RoR2.LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod"),

            maxHealth = 100f,
            healthRegen = 1.5f,
            armor = 0f,

            moveSpeed = 6.6f,

            jumpPower = 17f,
            jumpCount = 5,

            cameraParamsVerticalOffset = 1.37f,
            cameraParamsDepth = -10f,
        };

        /// <summary>
        /// Each locator child whose name starts with "Mesh" becomes one entry, in locator order.
        /// Without a model object or a ChildLocator, the result is an empty array.
        /// </summary>
        public override CustomRendererInfo[] customRendererInfos
        {
            get
            {
                ChildLocator childLocator = characterModelObject ? characterModelObject.GetComponent<ChildLocator>() : null;
                if (!childLocator) return new CustomRendererInfo[0];

                List<CustomRendererInfo> renderers = new List<CustomRendererInfo>();
                foreach (ChildLocator.NameTransformPair pair in childLocator.transformPairs)
                {
                    if (!pair.name.StartsWith("Mesh")) continue;
                    renderers.Add(new CustomRendererInfo { childName = pair.name });
                }
                return renderers.ToArray();
            }
        }

        // no unlock requirement
        public override UnlockableDef characterUnlockableDef => null;
        public override ItemDisplaysBase itemDisplays => null;

        // loaded assets
        public override AssetBundle assetBundle { get; protected set; }

        public override GameObject bodyPrefab { get; protected set; }
        public override CharacterBody prefabCharacterBody { get; protected set; }
        public override GameObject characterModelObject { get; protected set; }
        public override CharacterModel prefabCharacterModel { get; protected set; }
        public override GameObject displayPrefab { get; protected set; }

        /// <summary>
        /// Loads a sprite by name from the bundle, so it needs assetBundle, which Initialize sets
        /// before any skill or skin setup.
        /// </summary>
        private Sprite Icon(string name) => assetBundle.LoadAsset<Sprite>(name);

        public override void Initialize()
        {
            // without the bundle or its model the character is not registered at all
            assetBundle = Asset.LoadAssetBundle(assetBundleName);
            if (!assetBundle || !assetBundle.Contains(modelPrefabName))
            {
                Log.Error("the sybil asset bundle is missing or has no model (rebuild it with Tools/build_bundle.sh)");
                return;
            }
            base.Initialize();
        }

        public override void InitializeCharacter()
        {
            // The base call comes first because everything below uses bodyPrefab,
            // prefabCharacterBody and the model objects.
            base.InitializeCharacter();

            // Every state that a skill or state machine can enter is listed here, including both
            // charge states and both release states.
            foreach (Type entityState in new Type[]
            {
                typeof(SybilMain),
                typeof(PrimaryDreamBreaker),
                typeof(SlideOrPlunge),
                typeof(Slide),
                typeof(Sunsetter),
                typeof(ChargeSoulCutter),
                typeof(ChargeStrikebreak),
                typeof(SoulCutter),
                typeof(Strikebreak),
                typeof(Heal),
                typeof(ThrowWeapon),
                typeof(DropKick),
            })
            {
                Content.AddEntityState(entityState);
            }

            // Tokens go in before skills and skins are built. SybilAssets gets the bundle here,
            // and the skill states read its prefabs when they run.
            SybilTokens.Init();
            SybilAssets.Init(assetBundle);

            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();

            // scale the body and the select-screen display alike
            characterModelObject.transform.localScale *= modelScale;
            if (displayPrefab) displayPrefab.transform.localScale *= modelScale;

            // the sword's hitbox for the swings
            Prefabs.SetupHitBoxGroup(characterModelObject, "SwordGroup", new[] { "SwordHitbox" });

            // wwise source for the body's sound events
            if (!bodyPrefab.GetComponent<AkGameObj>()) bodyPrefab.AddComponent<AkGameObj>();

            // pseudoregalia movement and the kick tracking run as components
            bodyPrefab.AddComponent<SybilMovement>();
            bodyPrefab.AddComponent<SybilKickTracker>();

            // no fall damage
            prefabCharacterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;

            // The handler is static and looks up the attacker's component itself, so a single
            // subscription serves every body that carries SybilMovement.
            RoR2.GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        // pseudoregalia's magical power supply - the ability meter
        private static void OnServerDamageDealt(RoR2.DamageReport report)
        {
            // Ignores reports with no attacker body, and damage a body deals to itself.
            if (!report.attackerBody || report.victimBody == report.attackerBody) return;
            if (report.damageInfo.procCoefficient <= 0f) return; // hits without proc build no power
            // Attackers without SybilMovement are skipped, so hits by other bodies add nothing.
            SybilMovement movement = report.attackerBody.GetComponent<SybilMovement>();
            // power grows by the hit's proc coefficient
            if (movement) movement.AddPower(report.damageInfo.procCoefficient);
        }

        public override void InitializeEntityStateMachines()
        {
            // Existing machines are cleared first, so the body ends up with exactly Body, Weapon
            // and Weapon2.
            Prefabs.ClearEntityStateMachines(bodyPrefab);

            // SybilMain is the idle state of the Body machine and SpawnTeleporterState is its
            // starting state. The utility skill also runs on this machine.
            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(SybilMain), typeof(SpawnTeleporterState));

            // the two attack state machines
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon", null, null, true, true);
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon2", null, null, true, true);
        }

        public override void InitializeSkills()
        {
            // Removes existing GenericSkills, so each slot below is created fresh.
            Skills.ClearGenericSkills(bodyPrefab);

            // passive: the sun greaves, plus pseudoregalia's movement
            SkillLocator skillLocator = bodyPrefab.GetComponent<SkillLocator>();
            // Only the name, description and icon are set here. The behaviour comes from the
            // components added in InitializeCharacter.
            skillLocator.passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = SYBIL_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = SYBIL_PREFIX + "PASSIVE_DESCRIPTION",
                icon = Icon("texSybilPassive")
            };

            // primary: dream breaker combo
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary);
            // The primary runs on the Weapon machine, so it is separate from the Body machine that
            // the slide uses.
            SteppedSkillDef dreamBreaker = Skills.CreateSkillDef<SteppedSkillDef>(new SkillDefInfo(
                "SybilDreamBreaker",
                SYBIL_PREFIX + "PRIMARY_NAME",
                SYBIL_PREFIX + "PRIMARY_DESCRIPTION",
                Icon("texSybilPrimary"),
                new SerializableEntityStateType(typeof(PrimaryDreamBreaker)),
                "Weapon",
                true));
            // The grace period of 0.5 s is how long after a swing the next press still counts
            // toward the next step.
            dreamBreaker.stepCount = 3; // three swings
            dreamBreaker.stepGraceDuration = 0.5f;
            Skills.AddPrimarySkills(bodyPrefab, dreamBreaker);

            // secondary: throw the weapon, soul cutter or strikebreak
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary);
            // soul cutter: charge, then release a piercing crescent
            SkillDef soulCutter = Skills.CreateSkillDef(new SkillDefInfo()
            {
                skillName = "SybilSoulCutter",
                skillNameToken = SYBIL_PREFIX + "SECONDARY_CUTTER_NAME",
                skillDescriptionToken = SYBIL_PREFIX + "SECONDARY_CUTTER_DESCRIPTION",
                skillIcon = Icon("texSybilSecondary"),
                activationState = new SerializableEntityStateType(typeof(ChargeSoulCutter)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = 3f,
                baseMaxStock = 1,
                mustKeyPress = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = true
            });
            // strikebreak: charge, then release a heavy strike
            SkillDef strikebreak = Skills.CreateSkillDef(new SkillDefInfo()
            {
                skillName = "SybilStrikebreak",
                skillNameToken = SYBIL_PREFIX + "SECONDARY_STRIKEBREAK_NAME",
                skillDescriptionToken = SYBIL_PREFIX + "SECONDARY_STRIKEBREAK_DESCRIPTION",
                skillIcon = Icon("texSybilSecondaryAlt"),
                activationState = new SerializableEntityStateType(typeof(ChargeStrikebreak)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = 4f,
                baseMaxStock = 1,
                mustKeyPress = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = true
            });
            // weapon throw, the default secondary
            SkillDef thrown = Skills.CreateSkillDef(new SkillDefInfo()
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
            // Variants follow the argument order, so thrown comes first, followed by soul cutter
            // and strikebreak.
            Skills.AddSecondarySkills(bodyPrefab, thrown, soulCutter, strikebreak);

            // utility: slide or sunsetter
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility);
            // one starter, state decides: grounded = slide, airborne = sunsetter
            SkillDef slide = Skills.CreateSkillDef(new SkillDefInfo()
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
            // A single variant. SlideOrPlunge runs on the Body machine, where it replaces
            // SybilMain while active, at PrioritySkill.
            Skills.AddUtilitySkills(bodyPrefab, new[] { slide });

            // special: heal from magical power
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special);
            // Heal runs on the same Weapon machine as the primary and the secondaries.
            SkillDef heal = Skills.CreateSkillDef(new SkillDefInfo()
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
            Skills.AddSpecialSkills(bodyPrefab, new[] { heal });
        }

        // clothing reads off the mesh names baked by the import script:
        // "<mesh>__<outfit>.*" — meshes without "__" belong to the default outfit
        private static string OutfitOf(Transform mesh)
        {
            // Takes the text after the first "__" up to the first dot. "Top__vest.001" gives
            // "vest", "Top__vest" gives "vest", and "Top" gives "", which is the default outfit.
            string name = mesh.name;
            int token = name.IndexOf("__", StringComparison.Ordinal);
            if (token < 0) return "";
            string tail = name.Substring(token + 2);
            int dot = tail.IndexOf('.');
            return dot < 0 ? tail : tail.Substring(0, dot);
        }
        /// <summary>
        /// Matches on a substring, so any mesh whose name contains it counts as the weapon.
        /// </summary>
        private static bool IsWeapon(Transform mesh) => mesh.name.Contains("PlayerWepon");
        /// <summary>
        /// The weapon counts as part of every outfit, so it stays visible whichever skin is chosen.
        /// </summary>
        private static bool InOutfit(Transform mesh, string key) => IsWeapon(mesh) || OutfitOf(mesh) == key;

        // shows the weapon and the given outfit's meshes, hides all others
        private static void ShowOutfit(GameObject model, string key)
        {
            // Includes inactive children, so meshes hidden by an earlier call are found and can be
            // shown again.
            foreach (SkinnedMeshRenderer m in model.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                m.gameObject.SetActive(InOutfit(m.transform, key));
        }

        public override void InitializeSkins()
        {
            // Works on the prefab's model object. Inactive renderers are included so that every
            // outfit's meshes appear in each skin's list.
            GameObject model = prefabCharacterModel.gameObject;

            ModelSkinController skinController = model.AddComponent<ModelSkinController>();
            SkinnedMeshRenderer[] allRenderers =
                model.GetComponentsInChildren<SkinnedMeshRenderer>(true);

            // each skin activates its outfit's meshes and deactivates the rest
            List<SkinDef> skinDefs = new List<SkinDef>();
            foreach ((string key, string name) in outfits)
            {
                // For example, "vest" gives the token "SKIN_VEST" and the name key
                // "TELTELIX_SYBIL_SKIN_VEST_NAME".
                string token = key == "" ? "DEFAULT_SKIN" : "SKIN_" + key.ToUpperInvariant();
                // The name is registered before the check below, so an outfit missing from the
                // bundle still gets a name entry.
                SybilTokens.AddSkinName(token, name);

                // a skin only for outfits present in the bundle; the default always exists
                if (key != "" && !allRenderers.Any(m => OutfitOf(m.transform) == key)) continue;

                // All skins share the same base renderer infos and icon. Only their activation
                // lists differ.
                SkinDef skin = Skins.CreateSkinDef(
                    SYBIL_PREFIX + token + "_NAME",
                    Icon("texSybilSkin"),
                    prefabCharacterModel.baseRendererInfos, model);
                // Each skin lists every skinned renderer: the weapon and the matching outfit's
                // meshes are set active and all others inactive, so switching skins swaps the
                // whole visible set.
                skin.gameObjectActivations = allRenderers.Select(m => new SkinDef.GameObjectActivation
                {
                    gameObject = m.gameObject,
                    shouldActivate = InOutfit(m.transform, key)
                }).ToArray();
                skinDefs.Add(skin);
            }
            // Skin indices follow the table order minus skipped outfits. The default is first and
            // never skipped, so index 0 is always the default outfit.
            skinController.skins = skinDefs.ToArray();

            // the bundle ships every outfit; only the default shows at first
            ShowOutfit(model, "");

            // the select-screen display gets the same skins
            if (displayPrefab)
            {
                // The display shows the default outfit straight away, like the body model.
                ShowOutfit(displayPrefab, "");
                // Uses a controller already on the display if there is one, otherwise adds one on
                // the CharacterModel's object. If neither exists, displaySkins is null and no
                // skins are assigned.
                ModelSkinController displaySkins = displayPrefab.GetComponentInChildren<ModelSkinController>()
                    ?? displayPrefab.GetComponentInChildren<CharacterModel>()
                        ?.gameObject.AddComponent<ModelSkinController>();
                // Assigns the body's SkinDef array itself, so both controllers refer to the same
                // array.
                if (displaySkins) displaySkins.skins = skinController.skins;
            }
        }

        public override void InitializeCharacterMaster()
        {
            // Setup of the master and its AI is handed to SybilAI, using the body prefab and the
            // master name.
            SybilAI.Init(bodyPrefab, masterName);
        }
    }

    /// <summary>
    /// Writes the display strings into the language module under keys built from SYBIL_PREFIX. Init
    /// is called from InitializeCharacter, and AddSkinName from InitializeSkins.
    /// </summary>
    public static class SybilTokens
    {
        public static void Init()
        {
            string prefix = SybilSurvivor.SYBIL_PREFIX;

            // The colour tag opens after the first sentence and closes at the end, so it covers
            // every tip line.
            string description = "Sybil, a dreamer lost in a castle that isn't hers, with her Dream Breaker and every movement trick from Pseudoregalia.<color=#CCD3E0>\n\n"
                + "< ! > Jump in the air to drop kick. Kick a wall or an enemy to bounce off it. Hold sprint while falling along a wall to ride it.\n\n"
                + "< ! > Throw the Dream Breaker, then drop kick it at the marked enemy. Every kick adds damage.\n\n"
                + "< ! > Jump out of a slide for a long jump, and jump the moment you land to bunnyhop and keep your speed.\n\n"
                + "< ! > Swinging at enemies in the air bounces you off them. Plunge, then jump as you land, for a high jump.\n\n"
                + "< ! > Hits build magical power: spend it to heal, or keep it for wider, harder swings.</color>";

            Modules.Language.Add(prefix + "NAME", "Sybil");
            Modules.Language.Add(prefix + "DESCRIPTION", description);
            Modules.Language.Add(prefix + "SUBTITLE", "Dreamer of Pseudoregalia");
            Modules.Language.Add(prefix + "LORE", "She woke in a castle of dreams with a weapon she didn't remember picking up, and somewhere to be.");
            Modules.Language.Add(prefix + "OUTRO_FLAVOR", "...and so she left, to wake up somewhere else.");
            Modules.Language.Add(prefix + "OUTRO_FAILURE", "...and so she slept, and didn't dream.");

            Modules.Language.Add(prefix + "DEFAULT_SKIN_NAME", "Default");

            Modules.Language.Add(prefix + "PASSIVE_NAME", "Sun Greaves");
            // The numbers are literals passed to string.Format (4 kicks, 250%, 6 rides). Nothing
            // here reads them from the movement code, so a change there needs the same change in
            // this text.
            Modules.Language.Add(prefix + "PASSIVE_DESCRIPTION",
                string.Format("Jump in the air to <style=cIsUtility>drop kick</style> forward, up to <style=cIsUtility>{0} times</style> (Heliacal Power); kicking a wall or an enemy <style=cIsUtility>bounces you off it</style> for <style=cIsDamage>{1}% damage</style>. ", 4, 250f)
                + "Jumping near a wall <style=cIsUtility>kicks off it</style> without spending a kick. Hold <style=cIsUtility>Sprint</style> while falling along a wall to <style=cIsUtility>ride it</style> (Cling Gem, "
                + string.Format("{0} times). Jump right after landing to <style=cIsUtility>bunnyhop</style> and keep your speed. No fall damage. ", 6)
                + "Hits build <style=cIsDamage>magical power</style> (Indignation): at level 2 her swings reach further, and at level 3 they hit harder.");

            Modules.Language.Add(prefix + "PRIMARY_NAME", "Dream Breaker");
            // These percentages are literals, kept separate from the multipliers the skill states
            // use.
            Modules.Language.Add(prefix + "PRIMARY_DESCRIPTION",
                "<style=cIsUtility>Agile.</style>"
                + string.Format(" Swing for <style=cIsDamage>{0}% damage</style>, the third swing for <style=cIsDamage>{1}%</style>. ", 240.00002f, 340f)
                + "In the air, hitting an enemy <style=cIsUtility>bounces you off it</style> (Ascendant Light).");

            Modules.Language.Add(prefix + "SECONDARY_THROW_NAME", "Throw Dream Breaker");
            Modules.Language.Add(prefix + "SECONDARY_THROW_DESCRIPTION",
                string.Format("Throw your weapon for <style=cIsDamage>{0}% damage</style>. It <style=cIsUtility>floats over</style> the enemy it hits, then drifts back to you. ", 500f)
                + string.Format("<style=cIsUtility>Drop kick it</style> to send it at your locked-on enemy (or the nearest one you face). Each kick adds <style=cIsDamage>{0}%</style> damage until you catch it. While it is out, your primary becomes kicks for <style=cIsDamage>{1}%</style>.", 300f, 160f));

            Modules.Language.Add(prefix + "SECONDARY_CUTTER_NAME", "Soul Cutter");
            // The 500% matches SoulCutter's multiplier of 5, and "double damage" matches its
            // powered factor of 2.
            Modules.Language.Add(prefix + "SECONDARY_CUTTER_DESCRIPTION",
                string.Format("Hold until your weapon is ready, release to fire a <style=cIsUtility>piercing</style> crescent for <style=cIsDamage>{0}% damage</style>. ", 500f)
                + "With <style=cIsDamage>magical power</style>, spends a level to deal <style=cIsDamage>double damage</style>.");

            Modules.Language.Add(prefix + "SECONDARY_STRIKEBREAK_NAME", "Strikebreak");
            // The 800% matches Strikebreak's base multiplier of 8.
            Modules.Language.Add(prefix + "SECONDARY_STRIKEBREAK_DESCRIPTION",
                string.Format("Hold until your weapon is ready, release for a heavy strike that <style=cIsUtility>locks you in place</style>, dealing <style=cIsDamage>{0}% damage</style> around it.", 800f));

            Modules.Language.Add(prefix + "UTILITY_NAME", "Slide / Sunsetter");
            Modules.Language.Add(prefix + "UTILITY_DESCRIPTION",
                "On the ground, <style=cIsUtility>slide</style> forward fast, briefly untouchable, and jump out of it for a <style=cIsUtility>long jump</style> (Solar Wind). "
                + string.Format("In the air, stop, then <style=cIsUtility>plunge</style> for <style=cIsDamage>{0}%</style> and land for <style=cIsDamage>{1}% damage</style> around you. ", 400f, 500f)
                + "Jump as you land for a <style=cIsUtility>high jump</style>, or during the stop for a <style=cIsUtility>backflip</style> (once per landing).");

            Modules.Language.Add(prefix + "SPECIAL_NAME", "Heal");
            // Going by this text's numbers, three levels would read as 10 + 3 × 20 = 70% health.
            Modules.Language.Add(prefix + "SPECIAL_DESCRIPTION",
                string.Format("Spend all your <style=cIsDamage>magical power</style> to <style=cIsHealing>heal {0}% health</style> plus <style=cIsHealing>{1}%</style> per level. You can walk slowly while channelling.", 10f, 20f));
        }

        public static void AddSkinName(string token, string name)
        {
            // Builds the key as the prefix, then the token, then "_NAME", the same form that
            // InitializeSkins passes to CreateSkinDef, so each skin finds its name.
            Modules.Language.Add(SybilSurvivor.SYBIL_PREFIX + token + "_NAME", name);
        }
    }
}
