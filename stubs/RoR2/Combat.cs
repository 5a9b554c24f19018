// Stand-in for the game's combat: health and damage, the damage event, melee and blast attacks,
// effects, on-hit steps, sounds, and the one seedable random.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum DamageColorIndex
    {
        Default
    }

    public struct ProcChainMask
    {
    }

    public struct DamageTypeCombo
    {
        public string name;

        public static DamageTypeCombo Generic => new DamageTypeCombo { name = "Generic" };
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo { name = "GenericSecondary" };
        public static DamageTypeCombo GenericUtility => new DamageTypeCombo { name = "GenericUtility" };
    }

    public class DamageInfo
    {
        public GameObject attacker;
        public GameObject inflictor;
        public float damage;
        public bool crit;
        public Vector3 position;
        public Vector3 force;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public CharacterBody attackerBody;
        public CharacterBody victimBody;
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;

        public CharacterBody body { get; private set; }
        public float fullHealth => body ? body.maxHealth : 0f;
        public bool alive => health > 0f;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            health = fullHealth;
        }

        // Refused while the body is invincible; a crit doubles the damage. Health stops at 0,
        // which is death, and the game hears of every hit that lands.
        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!alive || body.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
            {
                return;
            }
            // RoR2 also reduces damage by armor and scales a crit by the attacker's crit
            // multiplier. Here armor plays no part and a crit always doubles the damage.
            health = Mathf.Max(0f, health - (damageInfo.crit ? damageInfo.damage * 2f : damageInfo.damage));
            GlobalEventManager.ServerDamageDealt(new DamageReport
            {
                damageInfo = damageInfo,
                attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null,
                victimBody = body
            });
        }

        public float Heal(float amount, ProcChainMask procChainMask)
        {
            float before = health;
            health = Mathf.Min(fullHealth, health + amount);
            return health - before;
        }

        public float HealFraction(float fraction, ProcChainMask procChainMask)
        {
            return Heal(fraction * fullHealth, procChainMask);
        }
    }

    public class GlobalEventManager : MonoBehaviour
    {
        public static GlobalEventManager instance;
        public static event Action<DamageReport> onServerDamageDealt;

        // The on-hit steps that ran, in order: "OnHitEnemy" or "OnHitAll", with the hit.
        public static readonly List<(string step, DamageInfo damageInfo, GameObject victim)> hits = new List<(string, DamageInfo, GameObject)>();

        static GlobalEventManager()
        {
            Engine.onReset += () =>
            {
                onServerDamageDealt = null;
                hits.Clear();
            };
        }

        internal static void ServerDamageDealt(DamageReport report)
        {
            onServerDamageDealt?.Invoke(report);
        }

        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim)
        {
            hits.Add(("OnHitEnemy", damageInfo, victim));
        }

        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject)
        {
            hits.Add(("OnHitAll", damageInfo, hitObject));
        }
    }

    public enum AttackerFiltering
    {
        Default,
        NeverHitSelf
    }

    public class OverlapAttack
    {
        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public float damage;
        public float procCoefficient = 1f;
        public GameObject hitEffectPrefab;
        public Vector3 forceVector;
        public HitBoxGroup hitBoxGroup;
        public bool isCrit;
        public NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;
        public DamageTypeCombo damageType = DamageTypeCombo.Generic;

        private readonly HashSet<HealthComponent> ignoredHealthComponents = new HashSet<HealthComponent>();

        // Hits each hurt box of another team inside the group's boxes, each health component once
        // in this attack's life. True when this call hit anything.
        public bool Fire()
        {
            bool hitAny = false;
            foreach (HitBox hitBox in hitBoxGroup ? hitBoxGroup.hitBoxes : new HitBox[0])
            {
                if (!hitBox.gameObject.activeInHierarchy)
                {
                    continue;
                }
                Transform box = hitBox.transform;
                foreach (Collider collider in Physics.OverlapBox(box.position, box.lossyScale * 0.5f, box.rotation, LayerIndex.entityPrecise.mask))
                {
                    HurtBox hurtBox = collider.GetComponent<HurtBox>();
                    HealthComponent victim = hurtBox ? hurtBox.healthComponent : null;
                    if (!victim || !FriendlyFireManager.ShouldDirectHitProceed(victim, teamIndex) || !ignoredHealthComponents.Add(victim))
                    {
                        continue;
                    }
                    DamageInfo damageInfo = new DamageInfo
                    {
                        attacker = attacker,
                        inflictor = inflictor,
                        damage = damage,
                        crit = isCrit,
                        position = collider.transform.position,
                        force = forceVector,
                        procCoefficient = procCoefficient,
                        damageType = damageType
                    };
                    victim.TakeDamage(damageInfo);
                    GlobalEventManager.instance.OnHitEnemy(damageInfo, victim.gameObject);
                    GlobalEventManager.instance.OnHitAll(damageInfo, victim.gameObject);
                    if (hitEffectPrefab)
                    {
                        EffectManager.SimpleImpactEffect(hitEffectPrefab, damageInfo.position, -forceVector, true);
                    }
                    EffectManager.SimpleSoundEffect(impactSound, damageInfo.position, true);
                    hitAny = true;
                }
            }
            return hitAny;
        }
    }

    public class BlastAttack
    {
        public enum FalloffModel
        {
            None,
            SweetSpot
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public Vector3 position;
        public float radius;
        public FalloffModel falloffModel;
        public float procCoefficient = 1f;
        public bool crit;
        public DamageTypeCombo damageType;
        public AttackerFiltering attackerFiltering;

        // Each health component of another team with a hurt box in the sphere, once. SweetSpot:
        // full damage within a quarter of the radius, half beyond.
        public void Fire()
        {
            HashSet<HealthComponent> hit = new HashSet<HealthComponent>();
            foreach (Collider collider in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask))
            {
                HurtBox hurtBox = collider.GetComponent<HurtBox>();
                HealthComponent victim = hurtBox ? hurtBox.healthComponent : null;
                if (!victim || victim.gameObject == attacker && attackerFiltering == AttackerFiltering.NeverHitSelf
                    || !FriendlyFireManager.ShouldDirectHitProceed(victim, teamIndex) || !hit.Add(victim))
                {
                    continue;
                }
                Vector3 closest = collider.ClosestPoint(position);
                float distance = (closest - position).magnitude;
                float falloff = falloffModel == FalloffModel.SweetSpot && distance > radius * 0.25f ? 0.5f : 1f;
                DamageInfo damageInfo = new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage * falloff,
                    crit = crit,
                    position = closest,
                    force = (closest - position).normalized * baseForce * falloff + bonusForce,
                    procCoefficient = procCoefficient,
                    damageType = damageType
                };
                victim.TakeDamage(damageInfo);
                GlobalEventManager.instance.OnHitEnemy(damageInfo, victim.gameObject);
                GlobalEventManager.instance.OnHitAll(damageInfo, victim.gameObject);
            }
        }
    }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
    }

    public class EffectComponent : MonoBehaviour
    {
        public string soundName;
    }

    public class PlaySoundOnEvent : MonoBehaviour
    {
    }

    public static class EffectManager
    {
        // Every effect spawned, in order, with where.
        public static readonly List<(GameObject prefab, EffectData effectData)> spawned = new List<(GameObject, EffectData)>();

        static EffectManager()
        {
            Engine.onReset += () => spawned.Clear();
        }

        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            // Only records the call. No object is created and nothing is sent, unlike RoR2, which
            // spawns the effect.
            spawned.Add((effectPrefab, effectData));
        }

        // Plays the network sound event of that index, if the game has one.
        public static void SimpleSoundEffect(NetworkSoundEventIndex soundEventIndex, Vector3 position, bool transmit)
        {
            NetworkSoundEventDef sound = Catalogs.GetNetworkSoundEventDef(soundEventIndex);
            if (sound)
            {
                AkSoundEngine.PostEvent(sound.eventName, null);
            }
        }

        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit)
        {
            SpawnEffect(effectPrefab, new EffectData { origin = hitPos, rotation = Util.QuaternionSafeLookRotation(normal) }, transmit);
        }
    }

    public static class Util
    {
        // The one random that every roll draws from; a new game seeds it anew.
        public static System.Random random = new System.Random(0);

        static Util()
        {
            Engine.onReset += () => random = new System.Random(0);
        }

        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            return AkSoundEngine.PostEvent(soundString, gameObject);
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward)
        {
            return forward.sqrMagnitude > 1e-6f ? Quaternion.LookRotation(forward) : Quaternion.identity;
        }

        // True with the given chance in percent.
        public static bool CheckRoll(float percentChance)
        {
            return random.NextDouble() * 100.0 < percentChance;
        }
    }
}
