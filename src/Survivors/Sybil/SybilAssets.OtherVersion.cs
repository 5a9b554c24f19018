/*
 * Registers the survivor's buffs, silenced slash effects, network sounds and three kinds of
 * projectile prefab, all made by cloning and stripping stock game assets. Init must run once with
 * the survivor's asset bundle before any skill reads these static fields. The weapon model is
 * loaded from the bundle before MakeWeapon clones it in. The thrown weapon and the kick signal
 * start from the same bullet projectile but lose its damage, visuals and collisions and each gets
 * a Sybil component. The cutters keep the bullet's damaging flight and only change look, size,
 * speed and range.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using SybilMod.Modules;
using SybilMod.Survivors.Sybil.Components;
using System;
using UnityEngine.Rendering;
using System.Linq;
using UnityEngine.AddressableAssets;

namespace SybilMod.Survivors.Sybil
{
    public static class SybilAssets
    {
        public static BuffDef powerBuff;
        public static BuffDef chargeBuff;

        public static GameObject soulCutterPrefab;
        public static GameObject soulCutterPoweredPrefab;

        //the sword's swing and hit effects, and the plunge's landing
        public static GameObject swingEffect;
        public static GameObject hitEffect;
        public static GameObject plungeLandEffect;

        public static NetworkSoundEventDef hitSound;
        public static NetworkSoundEventDef[] swishSounds;
        public static GameObject weaponThrownPrefab;
        public static GameObject weaponKickPrefab;

        public static void Init(AssetBundle bundle)
        {
            Sprite powerIcon = bundle.LoadAsset<Sprite>("texSybilPower");
            // A missing Unity object converts to false, so without the bundle sprite the buff
            // borrows the haunted affix icon.
            powerBuff = Content.CreateAndAddBuff("SybilMagicalPower",
                                                 powerIcon ? powerIcon : LegacyResourcesAPI.Load<BuffDef>("BuffDefs/AffixHaunted").iconSprite,
                                                 new Color(0.75f, 0.55f, 1f), canStack: true, isDebuff: false);
            // Shares the power buff's icon but is hidden, so its stacks can be counted without
            // showing an icon.
            chargeBuff = Content.CreateAndAddBuff("SybilPowerCharge", powerBuff.iconSprite, Color.white, canStack: true, isDebuff: false);
            chargeBuff.isHidden = true;

            // Both effects are separate clones of the same slash, so each gets its own name and
            // its own effect registration.
            swingEffect = Silent(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Merc/OmniImpactVFXSlashMerc.prefab").WaitForCompletion(), "SybilSwingEffect");
            hitEffect = Silent(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Merc/OmniImpactVFXSlashMerc.prefab").WaitForCompletion(), "SybilHitEffect");
            plungeLandEffect = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/BeetleGuardGroundSlam") ??
                               LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/CharacterLandImpact");

            hitSound = Content.CreateAndAddNetworkSoundEventDef("Play_Sybil_HitEnemy");
            // One network sound def per swing clip, kept in the order listed.
            swishSounds = new[] { "Play_Sybil_Swing1", "Play_Sybil_Swing2", "Play_Sybil_Swing3" }
                          .Select(Content.CreateAndAddNetworkSoundEventDef).ToArray();
            GameObject modelPrefab = bundle.LoadAsset<GameObject>("SybilWeaponGhost");
            weaponThrownPrefab = MakeWeapon("SybilWeaponThrown", modelPrefab);
            weaponKickPrefab = MakeKickSignal();

            soulCutterPrefab = MakeCutter("SybilSoulCutter", 1f);
            soulCutterPoweredPrefab = MakeCutter("SybilSoulCutterPowered", 1.8f);
        }

        //strip sound and "world sound" effect components so the merc slash doesn't also play normal impact sfx
        static GameObject Silent(GameObject source, string name)
        {
            // Cloned without network registration, since an effect only needs a local prefab.
            GameObject clone = R2API.PrefabAPI.InstantiateClone(source, name, false);

            //EffectComponent.soundName plays an impact sound on spawn; silence it
            EffectComponent ec = clone.GetComponent<EffectComponent>();
            if (ec) ec.soundName = "";
            // The include-inactive flag makes this remove sound components from inactive children
            // too.
            foreach (var c in clone.GetComponentsInChildren<PlaySoundOnEvent>(true)) UnityEngine.Object.DestroyImmediate(c);
            foreach (var c in clone.GetComponentsInChildren<AkEvent>(true)) UnityEngine.Object.DestroyImmediate(c);

            // Registering the clone as an effect def lets it be spawned through the effect system.
            Content.CreateAndAddEffectDef(clone);
            return clone;
        }

        static GameObject MakeWeapon(string name, GameObject ghostSource)
        {
            // Cloned with network registration so the projectile can be spawned by the server and
            // seen on clients.
            GameObject prefab = R2API.PrefabAPI.InstantiateClone(
                LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/FMJ"), name, true);

            ProjectileController pc = prefab.GetComponent<ProjectileController>();

            //strip the bullet behaviours so the sword doesn't deal its own damage
            foreach (MonoBehaviour m in prefab.GetComponents<MonoBehaviour>())
                if (m is ProjectileSimple || m is ProjectileOverlapAttack || m is ProjectileSingleTargetImpact)
                    UnityEngine.Object.DestroyImmediate(m);

            //kill every particle emitter on the clone
            foreach (ParticleSystem p in prefab.GetComponentsInChildren<ParticleSystem>(true))
                UnityEngine.Object.DestroyImmediate(p.gameObject == prefab ? (UnityEngine.Object)p : p.gameObject);

            //the projectile is only the carrier - every renderer and collider off
            foreach (Renderer r in prefab.GetComponentsInChildren<Renderer>(true)) if (r) r.enabled = false;
            foreach (var c in prefab.GetComponentsInChildren<Collider>(true)) c.enabled = false;

            Rigidbody rb = prefab.GetComponent<Rigidbody>();
            // With the flight component gone and the body kinematic without gravity, physics does
            // not move the carrier; its position is synced by the network transform added below.
            if (rb) { rb.isKinematic = true; rb.useGravity = false; }
            if (!prefab.GetComponent<ProjectileNetworkTransform>())
                prefab.AddComponent<ProjectileNetworkTransform>();
            // With no ghost prefab, the visible weapon is the child model below instead of a
            // separately spawned ghost.
            pc.ghostPrefab = null;

            //the model goes in as a CHILD of the projectile so moving this carrier
            //carries the model
            if (ghostSource)
            {
                GameObject weaponModel = UnityEngine.Object.Instantiate(ghostSource, prefab.transform);
                weaponModel.name = "SybilWeaponModel";
                weaponModel.transform.localPosition = Vector3.zero;
                weaponModel.transform.localRotation = Quaternion.identity;
                foreach (var a in weaponModel.GetComponentsInChildren<Animator>(true))
                    UnityEngine.Object.DestroyImmediate(a);
                foreach (var g in weaponModel.GetComponentsInChildren<ProjectileGhostController>(true))
                    UnityEngine.Object.DestroyImmediate(g);
                foreach (Renderer r in weaponModel.GetComponentsInChildren<Renderer>(true))
                    r.enabled = true;
                PointLongEndForward(weaponModel.transform);
                // 1.25 times 1.5 gives a uniform scale of 1.875, which does not disturb the
                // orientation set just before.
                weaponModel.transform.localScale = Vector3.one * 1.25f * 1.5f;   //1.5x the previous size
            }
            else Log.Error("no SybilWeaponGhost in the bundle");

            prefab.AddComponent<SybilWeaponProjectile>();
            Modules.Content.AddProjectilePrefab(prefab);
            return prefab;
        }

        //signal projectile: no damage, visuals or collisions, only the kick signal
        static GameObject MakeKickSignal()
        {
            // Same stripping as MakeWeapon, but particles and the rigidbody are left as they are.
            GameObject prefab = R2API.PrefabAPI.InstantiateClone(
                LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/FMJ"), "SybilWeaponKick", true);

            foreach (MonoBehaviour m in prefab.GetComponents<MonoBehaviour>())
                if (m is ProjectileSimple || m is ProjectileOverlapAttack || m is ProjectileSingleTargetImpact)
                    UnityEngine.Object.DestroyImmediate(m);
            foreach (Renderer r in prefab.GetComponentsInChildren<Renderer>(true)) r.enabled = false;
            foreach (var c in prefab.GetComponentsInChildren<Collider>(true)) c.enabled = false;

            ProjectileController pc = prefab.GetComponent<ProjectileController>();
            pc.ghostPrefab = null;
            // Prediction is off, so clients do not spawn a local predicted copy of the signal.
            pc.allowPrediction = false;
            prefab.AddComponent<SybilWeaponKickSignal>();
            Modules.Content.AddProjectilePrefab(prefab);
            return prefab;
        }

        //make sure the model's mesh points its long end along the root's local forward
        static void PointLongEndForward(Transform root)
        {
            // Only the first renderer with a mesh is used because the loop returns after it; if no
            // renderer has a mesh, the model is left untouched.
            foreach (Renderer r in root.GetComponentsInChildren<Renderer>(true))
            {
                Mesh mesh = r is SkinnedMeshRenderer skinned ? skinned.sharedMesh : r.GetComponent<MeshFilter>()?.sharedMesh;
                if (!mesh) continue;
                Bounds b = mesh.bounds;
                Vector3 size = b.size;
                //the model's long axis is its largest bounds extent
                int longAxis = size.x > size.y && size.x > size.z ? 0 : size.y > size.z ? 1 : 2;
                // The sign picks the end the mesh bounds lean toward; a blade of size (0.2, 3,
                // 0.4) centred at y = 0.8 gives axis 1 and localEnd (0, 1, 0).
                Vector3 localEnd = Vector3.zero; localEnd[longAxis] = b.center[longAxis] >= 0f ? 1f : -1f;
                //its world direction becomes local +z
                Vector3 inWeapon = root.InverseTransformDirection(r.transform.TransformDirection(localEnd));
                Quaternion fix = Quaternion.FromToRotation(inWeapon, Vector3.forward);
                // The fix is applied to each direct child's position and rotation, which turns the
                // whole content about the root's origin while the root keeps its own transform.
                foreach (Transform t in root)
                {
                    t.localPosition = fix * t.localPosition;
                    t.localRotation = fix * t.localRotation;
                }
                return;
            }
        }

        static GameObject MakeCutter(string name, float scale)
        {
            GameObject prefab = R2API.PrefabAPI.InstantiateClone(
                LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/FMJ"), name, true);
            // Unlike the weapon carriers, this clone keeps the bullet's damage components; the
            // factor multiplies whatever scale the stock clone had.
            prefab.transform.localScale *= scale;

            //reshape and tint a copy of the FMJ ghost
            ProjectileController controller = prefab.GetComponent<ProjectileController>();
            if (controller && controller.ghostPrefab)
            {
                GameObject hammerGhost = R2API.PrefabAPI.InstantiateClone(controller.ghostPrefab, name + "Ghost", false);
                // Flattened into a wide blade shape; the powered cutter at scale 1.8 gets (3.96,
                // 0.63, 2.16).
                hammerGhost.transform.localScale = new Vector3(2.2f, 0.35f, 1.2f) * scale;
                foreach (Renderer r in hammerGhost.GetComponentsInChildren<Renderer>(true))
                    foreach (var m in r.materials)
                    {
                        // Only properties the shader has are set, so materials without a tint or
                        // main colour are skipped.
                        if (m.HasProperty("_TintColor")) m.SetColor("_TintColor", new Color(0.7f, 0.5f, 1f));
                        if (m.HasProperty("_Color")) m.SetColor("_Color", new Color(0.8f, 0.65f, 1f));
                    }
                foreach (Light l in hammerGhost.GetComponentsInChildren<Light>(true))
                    l.color = new Color(0.7f, 0.5f, 1f);
                controller.ghostPrefab = hammerGhost;
            }

            ProjectileSimple flight = prefab.GetComponent<ProjectileSimple>();
            // At 110 units per second for 1.2 seconds, a cutter travels about 132 units before
            // expiring.
            if (flight) { flight.desiredForwardSpeed = 110f; flight.lifetime = 1.2f; }

            Modules.Content.AddProjectilePrefab(prefab);
            return prefab;
        }
    }
}
