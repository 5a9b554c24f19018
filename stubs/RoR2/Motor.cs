// Stand-in for the game's character motor and the kinematic motor under it.
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity;
        public Vector3 moveDirection;
        public float airControl = 0.25f;
        public int jumpCount;

        public bool isGrounded { get; private set; }

        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>();
    }
}

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        internal float forcedUngroundTime;

        // Keeps the motor off the ground for the given time.
        public void ForceUnground(float time = 0.1f)
        {
            forcedUngroundTime = time;
        }
    }
}
