// Stand-in for the game's projectiles: the parts of a projectile prefab and the manager that
// fires one.
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
        public GameObject ghostPrefab;
        public bool allowPrediction = true;
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageTypeCombo damageType;
    }

    public class ProjectileSimple : MonoBehaviour
    {
    }

    public class ProjectileOverlapAttack : MonoBehaviour
    {
    }

    public class ProjectileSingleTargetImpact : MonoBehaviour
    {
    }

    public class ProjectileGhostController : MonoBehaviour
    {
    }

    public class ProjectileNetworkTransform : MonoBehaviour
    {
        public void SetValuesFromTransform()
        {
        }
    }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public float damage;
        public float force;
        public bool crit;
        public DamageTypeCombo? damageTypeOverride;
    }

    public class ProjectileManager : MonoBehaviour
    {
        public static ProjectileManager instance;

        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
        }
    }
}
