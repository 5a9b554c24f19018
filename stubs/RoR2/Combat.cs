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

        public void TakeDamage(DamageInfo damageInfo)
        {
        }

        public float HealFraction(float fraction, ProcChainMask procChainMask)
        {
            return 0f;
        }
    }

    public class GlobalEventManager : MonoBehaviour
    {
        public static GlobalEventManager instance;
        public static event Action<DamageReport> onServerDamageDealt;

        static GlobalEventManager()
        {
            Engine.onReset += () => onServerDamageDealt = null;
        }

        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim)
        {
        }

        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject)
        {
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

        public bool Fire()
        {
            return false;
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

        public void Fire()
        {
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
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
        }

        public static void SimpleSoundEffect(NetworkSoundEventIndex soundEventIndex, Vector3 position, bool transmit)
        {
        }

        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit)
        {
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
