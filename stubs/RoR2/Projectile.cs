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
        // Clients would follow these values; the host has none to send them to.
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

        // A new projectile at the position and rotation, with its owner and damage.
        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
            GameObject projectile = Object.Instantiate(fireProjectileInfo.projectilePrefab, fireProjectileInfo.position, fireProjectileInfo.rotation);
            projectile.GetComponent<ProjectileController>().owner = fireProjectileInfo.owner;
            ProjectileDamage damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = fireProjectileInfo.damage;
                damage.crit = fireProjectileInfo.crit;
                damage.force = fireProjectileInfo.force;
            }
        }
    }
}
