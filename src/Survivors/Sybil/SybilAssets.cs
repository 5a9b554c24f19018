/*
 * Loads and registers the shared assets used by the survivor's states. These are two buffs, two
 * soundless slash effects, a landing effect, networked sound events, and two projectile prefabs.
 * Init must run once, with the loaded bundle, before anything reads these static fields; until
 * then they are unset. Both projectiles start from CloneBareProjectile, which keeps a stock
 * projectile's networking but strips its motion, hit logic, visuals and collision. The thrown
 * weapon then gains the bundle's weapon model and SybilWeaponProjectile. The kick signal gains
 * only SybilWeaponKickSignal.
 */
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using SybilMod.Modules;
using SybilMod.Survivors.Sybil.Components;
using SybilMod.Survivors.Sybil.SkillStates;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace SybilMod.Survivors.Sybil
{
    public static class SybilAssets
    {
        public static BuffDef powerBuff;
        public static BuffDef chargeBuff;

        public static GameObject swingEffect;
        public static GameObject hitEffect;
        public static GameObject plungeLandEffect;

        public static NetworkSoundEventDef hitSound;
        public static NetworkSoundEventDef[] swishSounds;

        public static GameObject weaponThrownPrefab;
        public static GameObject weaponKickPrefab;

        public static void Init(AssetBundle bundle)
        {
            // Fall back on a stock buff icon when the bundle has none.
            Sprite icon = bundle.LoadAsset<Sprite>("texSybilPower");
            if (!icon)
            {
                icon = LegacyResourcesAPI.Load<BuffDef>("BuffDefs/AffixHaunted").iconSprite;
            }

            // Both buffs use the same icon. The charge buff is hidden, so only the power buff
            // shows on the HUD.
            powerBuff = Content.CreateAndAddBuff("SybilMagicalPower", icon, new Color(0.75f, 0.55f, 1f), true, false);
            chargeBuff = Content.CreateAndAddBuff("SybilPowerCharge", icon, Color.white, true, false);
            chargeBuff.isHidden = true;

            // The merc slash is cloned silent.
            GameObject omniImpact = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Merc/OmniImpactVFXSlashMerc.prefab").WaitForCompletion();
            // The same source is cloned twice, so each effect is a separate prefab with its own
            // EffectDef.
            swingEffect = CloneSilentEffect(omniImpact, "SybilSwingEffect");
            hitEffect = CloneSilentEffect(omniImpact, "SybilHitEffect");

            // If the first stock effect fails to load, a second one is tried. The field can still
            // end up null if both fail.
            plungeLandEffect = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/BeetleGuardGroundSlam");
            if (!plungeLandEffect)
            {
                plungeLandEffect = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/CharacterLandImpact");
            }

            hitSound = Content.CreateAndAddNetworkSoundEventDef("Play_Sybil_HitEnemy");
            // Three swing sounds, each registered as its own network sound event. The array order
            // matches the names.
            swishSounds = new[] { "Play_Sybil_Swing1", "Play_Sybil_Swing2", "Play_Sybil_Swing3" }
                .Select(sound => Content.CreateAndAddNetworkSoundEventDef(sound)).ToArray();

            // LoadAsset returns null if the model is missing. CreateThrownWeapon logs an error in
            // that case and still builds the projectile, just without a model.
            weaponThrownPrefab = CreateThrownWeapon(bundle.LoadAsset<GameObject>("SybilWeaponGhost"));
            weaponKickPrefab = CreateKickSignal();
        }

        /// <summary>
        /// The clone is made without network registration. Its sound name is cleared, and every
        /// Wwise event and PlaySoundOnEvent component is removed, including those on inactive
        /// children. Only then is the EffectDef registered, so the registered prefab plays no
        /// sound.
        /// </summary>
        private static GameObject CloneSilentEffect(GameObject source, string name)
        {
            GameObject effect = PrefabAPI.InstantiateClone(source, name, false);

            EffectComponent effectComponent = effect.GetComponent<EffectComponent>();
            if (effectComponent)
            {
                effectComponent.soundName = "";
            }

            foreach (PlaySoundOnEvent playSound in effect.GetComponentsInChildren<PlaySoundOnEvent>(true))
            {
                Object.DestroyImmediate(playSound);
            }

            foreach (AkEvent akEvent in effect.GetComponentsInChildren<AkEvent>(true))
            {
                Object.DestroyImmediate(akEvent);
            }

            Content.CreateAndAddEffectDef(effect);
            return effect;
        }

        // A networked pseudo-projectile with no simulation, visuals, collision or ghost.
        private static GameObject CloneBareProjectile(string name)
        {
            // Cloned with network registration, since the projectile is spawned over the network.
            GameObject projectile = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/FMJ"), name, true);

            // Removes the stock components that move the projectile or deal damage on contact. The
            // ProjectileController and the rest of the networking stay.
            foreach (MonoBehaviour behaviour in projectile.GetComponents<MonoBehaviour>())
            {
                if (behaviour is ProjectileSimple || behaviour is ProjectileOverlapAttack || behaviour is ProjectileSingleTargetImpact)
                {
                    Object.DestroyImmediate(behaviour);
                }
            }

            foreach (Renderer renderer in projectile.GetComponentsInChildren<Renderer>(true))
            {
                renderer.enabled = false;
            }

            foreach (Collider collider in projectile.GetComponentsInChildren<Collider>(true))
            {
                collider.enabled = false;
            }

            // With no ghost prefab, clients spawn no separate visual for this projectile.
            projectile.GetComponent<ProjectileController>().ghostPrefab = null;
            return projectile;
        }

        /// <summary>
        /// Builds the visible thrown weapon. The model is a child of the projectile itself, not a
        /// ghost, so it moves wherever the networked transform places the projectile.
        /// </summary>
        private static GameObject CreateThrownWeapon(GameObject weaponModel)
        {
            GameObject weapon = CloneBareProjectile("SybilWeaponThrown");

            foreach (ParticleSystem particles in weapon.GetComponentsInChildren<ParticleSystem>(true))
            {
                // A particle system on the root loses only its component, because destroying the
                // root object would destroy the projectile. Particle systems on children take
                // their whole child object with them.
                if (particles.gameObject == weapon)
                {
                    Object.DestroyImmediate(particles);
                }
                else
                {
                    Object.DestroyImmediate(particles.gameObject);
                }
            }

            Rigidbody rigidbody = weapon.GetComponent<Rigidbody>();
            if (rigidbody)
            {
                // Kinematic and gravity-free, so physics neither moves nor drops the projectile.
                rigidbody.isKinematic = true;
                rigidbody.useGravity = false;
            }

            // Added only if absent. It syncs the projectile's position to clients.
            if (!weapon.GetComponent<ProjectileNetworkTransform>())
            {
                weapon.AddComponent<ProjectileNetworkTransform>();
            }

            // The model keeps its own rotation and offset relative to the projectile. It is
            // oriented below and ends at a scale of 1.25 × 1.5 = 1.875.
            if (weaponModel)
            {
                GameObject model = Object.Instantiate(weaponModel, weapon.transform);
                model.name = "SybilWeaponModel";
                model.transform.localPosition = Vector3.zero;
                model.transform.localRotation = Quaternion.identity;

                // The model's Animators and ghost controllers are removed, so they don't drive or
                // manage it as a ghost would.
                foreach (Animator animator in model.GetComponentsInChildren<Animator>(true))
                {
                    Object.DestroyImmediate(animator);
                }
                foreach (ProjectileGhostController ghost in model.GetComponentsInChildren<ProjectileGhostController>(true))
                {
                    Object.DestroyImmediate(ghost);
                }

                // Renderers are switched back on because CloneBareProjectile disabled the stock
                // ones, and the bundle model may have disabled ones too.
                foreach (Renderer renderer in model.GetComponentsInChildren<Renderer>(true))
                {
                    renderer.enabled = true;
                }

                PointLongEndForward(model.transform);

                // The caster's model scale, enlarged by half.
                model.transform.localScale = Vector3.one * SybilSurvivor.modelScale * 1.5f;
            }
            else
            {
                Log.Error("SybilWeaponGhost is missing from the asset bundle");
            }

            weapon.AddComponent<SybilWeaponProjectile>();
            Content.AddProjectilePrefab(weapon);
            return weapon;
        }

        private static GameObject CreateKickSignal()
        {
            GameObject kickSignal = CloneBareProjectile("SybilWeaponKick");
            // With prediction off, clients show no locally predicted copy and wait for the
            // server-spawned instance.
            kickSignal.GetComponent<ProjectileController>().allowPrediction = false;
            kickSignal.AddComponent<SybilWeaponKickSignal>();
            Content.AddProjectilePrefab(kickSignal);
            return kickSignal;
        }

        // Points the model's long axis forward and nothing more; the caller scales it.
        private static void PointLongEndForward(Transform root)
        {
            // Only the first renderer that has a mesh is measured. The loop breaks after using it,
            // and renderers without a mesh are skipped.
            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                Mesh mesh = GetMesh(renderer);
                if (!mesh)
                {
                    continue;
                }

                // The longest extent of the mesh bounds.
                Vector3 size = mesh.bounds.size;
                // Picks the axis with the largest bounds extent; ties go to the later axis. For
                // example, size (0.2, 2, 0.3): x > y fails, then y > z holds, so axis 1 (y).
                int longAxis = size.x > size.y && size.x > size.z ? 0 : size.y > size.z ? 1 : 2;

                Vector3 localLongAxis = Vector3.zero;
                // The sign follows the side where the bounds centre lies. A centre y of -0.8 gives
                // (0, -1, 0), pointing toward the longer end of a mesh offset from its pivot.
                localLongAxis[longAxis] = mesh.bounds.center[longAxis] >= 0f ? 1f : -1f;

                // Converts the axis from the renderer's local space into the root's space, so the
                // rotation below is expressed where the children live.
                Vector3 source = root.InverseTransformDirection(renderer.transform.TransformDirection(localLongAxis));
                Quaternion fix = Quaternion.FromToRotation(source, Vector3.forward);

                // Rotates the direct children about the root's origin and leaves the root's own
                // rotation alone. Deeper descendants follow their parents.
                foreach (Transform child in root)
                {
                    child.localPosition = fix * child.localPosition;
                    child.localRotation = fix * child.localRotation;
                }

                break;
            }
        }

        /// <summary>
        /// Skinned renderers carry their mesh themselves. Other renderers are read through a
        /// MeshFilter on the same object, and the result is null when there is none.
        /// </summary>
        private static Mesh GetMesh(Renderer renderer)
        {
            if (renderer is SkinnedMeshRenderer skinned)
            {
                return skinned.sharedMesh;
            }

            MeshFilter meshFilter = renderer.GetComponent<MeshFilter>();
            return meshFilter ? meshFilter.sharedMesh : null;
        }
    }
}
