// Stand-in for the game's character motor and the kinematic motor under it. At the start of
// every fixed step the motor eases its velocity toward the move direction, applies gravity in
// the air, moves the body with walls stopping it, and grounds it on the floor.
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity;
        public Vector3 moveDirection;
        public float airControl = 0.25f;
        public float acceleration = 80f;
        public int jumpCount;

        public bool isGrounded { get; private set; }

        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>();

        private CharacterBody body;
        private CapsuleCollider capsule;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            capsule = GetComponent<CapsuleCollider>();
        }

        private void OnEnable()
        {
            Engine.physicsStep += Simulate;
        }

        private void OnDisable()
        {
            Engine.physicsStep -= Simulate;
        }

        private void Simulate()
        {
            float dt = Time.fixedDeltaTime;
            KinematicCharacterMotor motor = Motor;
            motor.forcedUngroundTime -= dt;

            // Velocity eases toward the wanted speed; in the air only by the air control.
            Vector3 wanted = moveDirection * body.moveSpeed;
            Vector3 horizontal = new Vector3(velocity.x, 0f, velocity.z);
            horizontal = Vector3.MoveTowards(horizontal, new Vector3(wanted.x, 0f, wanted.z), acceleration * (isGrounded ? 1f : airControl) * dt);
            velocity = new Vector3(horizontal.x, velocity.y, horizontal.z);
            if (!isGrounded)
            {
                velocity.y += Physics.gravity.y * dt;
            }

            // A wall in the way stops the body at its radius and takes the speed into it.
            Vector3 step = horizontal * dt;
            float radius = capsule.radius;
            if (step.sqrMagnitude > 0f && Physics.Raycast(transform.position, step, out RaycastHit wall, step.magnitude + radius, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                step = step.normalized * Mathf.Max(0f, wall.distance - radius);
                velocity -= wall.normal * Mathf.Min(0f, Vector3.Dot(velocity, wall.normal));
            }
            transform.position += step;

            // Falling or standing, the floor below catches the feet; a forced unground skips it.
            float halfHeight = capsule.height * 0.5f;
            float fall = Mathf.Max(0f, -velocity.y * dt);
            bool wasGrounded = isGrounded;
            isGrounded = false;
            if (velocity.y <= 0f && motor.forcedUngroundTime <= 0f
                && Physics.Raycast(transform.position, Vector3.down, out RaycastHit floor, halfHeight + fall + (wasGrounded ? 0.1f : 0.01f), LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                && floor.normal.y > 0.7f)
            {
                transform.position = new Vector3(transform.position.x, floor.point.y + halfHeight, transform.position.z);
                velocity.y = 0f;
                isGrounded = true;
                if (!wasGrounded)
                {
                    jumpCount = 0;
                }
                return;
            }
            transform.position += Vector3.up * velocity.y * dt;
        }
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
