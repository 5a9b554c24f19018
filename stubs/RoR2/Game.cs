// Stand-in for the game's own part: its resources (the prefabs and definitions that mods load
// by path, each a plain placeholder), its own content, and a run: the managers, world geometry
// and bodies spawned from registered prefabs.
using System;
using System.Collections.Generic;
using EntityStates;
using KinematicCharacterController;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static class GameAssets
    {
        private static readonly Dictionary<string, Func<object>> builders = new Dictionary<string, Func<object>>
        {
            ["Prefabs/CharacterBodies/CommandoBody"] = BodyTemplate,
            ["Prefabs/CharacterMasters/CommandoMonsterMaster"] = MasterTemplate,
            ["Prefabs/NetworkedObjects/SurvivorPod"] = () => new GameObject("SurvivorPod"),
            ["Prefabs/Crosshair/StandardCrosshair"] = () => new GameObject("StandardCrosshair"),
            ["Prefabs/HuntressTrackingIndicator"] = Indicator,
            ["Prefabs/Projectiles/FMJ"] = Projectile,
            ["Prefabs/Effects/ImpactEffects/BeetleGuardGroundSlam"] = () => Effect("BeetleGuardGroundSlam"),
            ["RoR2/Base/Merc/OmniImpactVFXSlashMerc.prefab"] = () => Effect("OmniImpactVFXSlashMerc"),
            ["BuffDefs/AffixHaunted"] = () =>
            {
                BuffDef buff = ScriptableObject.CreateInstance<BuffDef>();
                buff.name = "AffixHaunted";
                buff.iconSprite = new Sprite { name = "texBuffAffixHaunted" };
                return buff;
            },
        };

        private static readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        // Each resource is built once, as a prefab; null for a path the game does not have.
        public static T Load<T>(string path)
        {
            // Only the paths in the table give an asset, so any other path the game has still
            // comes back as the default here; later loads of a path hand out the one object built
            // for it.
            if (!loaded.TryGetValue(path, out object asset) && builders.TryGetValue(path, out Func<object> build))
            {
                asset = loaded[path] = Engine.MakeAsset(build);
            }
            return asset is T typed ? typed : default;
        }

        /// <summary>
        /// This body has no character model under ModelBase and no hurt boxes, and its four
        /// GenericSkill slots get no skill family, unlike the game's Commando body.
        /// </summary>
        private static GameObject BodyTemplate()
        {
            GameObject body = new GameObject("CommandoBody");
            body.AddComponent<NetworkIdentity>();
            body.AddComponent<CharacterDirection>();
            body.AddComponent<KinematicCharacterMotor>();
            body.AddComponent<CharacterMotor>();
            body.AddComponent<InputBankTest>();
            body.AddComponent<TeamComponent>();
            body.AddComponent<CharacterBody>();
            body.AddComponent<HealthComponent>();
            body.AddComponent<CameraTargetParams>();
            body.AddComponent<Rigidbody>().isKinematic = true;
            CapsuleCollider capsule = body.AddComponent<CapsuleCollider>();
            capsule.radius = 0.5f;
            capsule.height = 1.82f;
            GameObject modelBase = new GameObject("ModelBase");
            modelBase.transform.SetParent(body.transform, false);
            modelBase.transform.localPosition = new Vector3(0f, -0.91f, 0f);
            body.AddComponent<ModelLocator>().modelBaseTransform = modelBase.transform;
            body.GetComponent<CharacterDirection>().targetTransform = modelBase.transform;
            foreach (string machine in new[] { "Body", "Weapon" })
            {
                EntityStateMachine stateMachine = body.AddComponent<EntityStateMachine>();
                stateMachine.customName = machine;
                // Both machines start and stay in Idle, whereas the game's Body machine runs its
                // generic character main state.
                stateMachine.initialStateType = stateMachine.mainStateType = new SerializableEntityStateType(typeof(Idle));
            }
            SkillLocator skillLocator = body.AddComponent<SkillLocator>();
            skillLocator.primary = body.AddComponent<GenericSkill>();
            skillLocator.secondary = body.AddComponent<GenericSkill>();
            skillLocator.utility = body.AddComponent<GenericSkill>();
            skillLocator.special = body.AddComponent<GenericSkill>();
            return body;
        }

        private static GameObject MasterTemplate()
        {
            GameObject master = new GameObject("CommandoMonsterMaster");
            master.AddComponent<NetworkIdentity>();
            master.AddComponent<CharacterMaster>();
            master.AddComponent<BaseAI>();
            master.AddComponent<AISkillDriver>().customName = "FireShot";
            master.AddComponent<AISkillDriver>().customName = "Strafe";
            return master;
        }

        private static GameObject Indicator()
        {
            GameObject indicator = new GameObject("HuntressTrackingIndicator");
            new GameObject("Sprite").transform.SetParent(indicator.transform, false);
            indicator.transform.GetChild(0).gameObject.AddComponent<SpriteRenderer>();
            return indicator;
        }

        private static GameObject Projectile()
        {
            GameObject projectile = new GameObject("FMJ");
            projectile.AddComponent<NetworkIdentity>();
            projectile.AddComponent<ProjectileController>().ghostPrefab = new GameObject("FMJGhost");
            projectile.AddComponent<ProjectileDamage>();
            projectile.AddComponent<ProjectileSimple>();
            projectile.AddComponent<ProjectileOverlapAttack>();
            projectile.AddComponent<Rigidbody>();
            projectile.AddComponent<BoxCollider>().isTrigger = true;
            GameObject trail = new GameObject("Trail");
            trail.transform.SetParent(projectile.transform, false);
            trail.AddComponent<MeshRenderer>();
            trail.AddComponent<ParticleSystem>();
            return projectile;
        }

        private static GameObject Effect(string name)
        {
            GameObject effect = new GameObject(name);
            effect.AddComponent<EffectComponent>().soundName = "Play_" + name;
            GameObject sound = new GameObject("Sound");
            sound.transform.SetParent(effect.transform, false);
            sound.AddComponent<PlaySoundOnEvent>();
            sound.AddComponent<AkEvent>();
            sound.SetActive(false);
            return effect;
        }
    }

    // The game's own content, loaded before any mod's.
    public static class RoR2Content
    {
        public static class Buffs
        {
            public static BuffDef HiddenInvincibility;
        }

        internal static ContentPack Create()
        {
            ContentPack pack = new ContentPack { identifier = "RoR2.BaseContent" };
            Buffs.HiddenInvincibility = ScriptableObject.CreateInstance<BuffDef>();
            Buffs.HiddenInvincibility.name = "bdHiddenInvincibility";
            pack.buffDefs.Add(new[] { Buffs.HiddenInvincibility });
            // A plain monster to fight: the body template, sturdier.
            GameObject lemurian = Cloner.Clone(GameAssets.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), "LemurianBody", null, true, out _);
            // The game's LemurianBody is a prefab of its own, not a copy of the Commando body with
            // raised health.
            lemurian.GetComponent<CharacterBody>().baseMaxHealth = 1000f;
            pack.bodyPrefabs.Add(new[] { lemurian });
            return pack;
        }
    }

    // A run: the game's managers, world geometry and spawned bodies.
    public static class Game
    {
        public static void StartRun()
        {
            GlobalEventManager.instance = new GameObject("GlobalEventManager").AddComponent<GlobalEventManager>();
            ProjectileManager.instance = new GameObject("ProjectileManager").AddComponent<ProjectileManager>();
        }

        // A box of world geometry.
        public static GameObject AddWorldBox(Vector3 center, Vector3 size)
        {
            GameObject box = new GameObject("World") { layer = LayerIndex.world.intVal };
            box.transform.position = center;
            box.AddComponent<BoxCollider>().size = size;
            return box;
        }

        // A body from a registered prefab, standing at the position, with a hurt box: a sphere
        // of the body's radius at its core.
        public static CharacterBody SpawnBody(string bodyName, Vector3 position, TeamIndex team, bool playerControlled)
        {
            GameObject prefab = Catalogs.FindBodyPrefab(bodyName);
            GameObject body = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
            CharacterBody characterBody = body.GetComponent<CharacterBody>();
            characterBody.teamComponent.teamIndex = team;
            characterBody.isPlayerControlled = playerControlled;
            GameObject hurtBox = new GameObject("HurtBox") { layer = LayerIndex.entityPrecise.intVal };
            hurtBox.transform.SetParent(body.transform, false);
            hurtBox.AddComponent<SphereCollider>().radius = characterBody.radius;
            hurtBox.AddComponent<HurtBox>().healthComponent = characterBody.healthComponent;
            return characterBody;
        }
    }
}
