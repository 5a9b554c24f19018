/*
 * Spins the first child about its local x axis at 1080 degrees per second, three turns a second.
 */
using UnityEngine;

namespace SybilMod.Survivors.Sybil.Components
{
    public class SybilWeaponSpin : MonoBehaviour
    {
        private void Update()
        {
            if (transform.childCount > 0)
            {
                transform.GetChild(0).Rotate(Vector3.right, 1080f * Time.deltaTime, Space.Self);
            }
        }
    }
}
