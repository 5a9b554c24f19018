/*
 * Holds tuning constants for the Sybil survivor in one static class, grouped by comments into base
 * movement, wall, slide, long jump, boosts, plunge, strikes, weapon, drop kick, chained abilities,
 * power and heal. Nothing here holds state or runs code. Because each value is a const, C# copies
 * it into every assembly that reads it at build time, so changing one takes effect only after
 * those assemblies are rebuilt.
 */
namespace SybilMod.Survivors.Sybil
{
    public static class SybilStaticValues
    {
        // shared base
        public const int jumpCount = 5;
        public const float jumpPower = 17f;
        public const float airKickPower = 0.8f;
        public const float highJumpPower = 1.42f;
        public const float moveSpeed = 6.6f;

        // wall
        public const int wallRides = 6;
        public const float wallRideDuration = 0.8f;
        public const float wallRideSpeed = 12f;
        public const float wallKickUp = 15f;
        public const float wallKickOut = 12f;
        public const float wallKickReach = 0.9f;

        // slide
        public const float slideDuration = 0.95f;
        public const float slideSpeed = 23f;
        /// <summary>
        /// At 0.12 this is about an eighth of slideDuration's 0.95; check how callers use the two
        /// together before retuning either.
        /// </summary>
        public const float slideInvincibility = 0.12f;

        // long jump
        public const float longJumpSpeed = 22f;
        public const float longJumpUp = 0.65f;
        public const float longJumpGravityScale = 0.8f;

        // boosts
        public const float bunnyhopWindow = 0.25f;
        public const float bunnyhopBoost = 1.12f;
        /// <summary>
        /// The cap of 34 sits above both slideSpeed (23) and longJumpSpeed (22).
        /// </summary>
        public const float bunnyhopCap = 34f;
        public const float carryDecay = 1.5f;
        public const float carryTurnRate = 4f;

        // plunge
        public const float plungeStartup = 0.3f;
        public const float plungeSpeed = 50f;
        public const float plungeDamageCoefficient = 4f;
        public const float plungeLandDamageCoefficient = 5f;
        public const float plungeLandRadius = 6f;
        public const float highJumpWindow = 0.35f;

        // strikes
        public const float swingDamageCoefficient = 2.4f;
        public const float finisherDamageCoefficient = 3.4f;
        public const float airSwingDamageCoefficient = 2.4f;
        /// <summary>
        /// At 13 this is lower than the base jumpPower of 17.
        /// </summary>
        public const float ascendantBounce = 13f;

        // weapon
        public const float throwDamageCoefficient = 5f;
        public const float weaponFlightTime = 0.7f;
        public const float weaponSpeed = 55f;
        public const float weaponReach = 2.6f;
        public const float weaponHoverTime = 0.9f;
        public const float weaponReturnSpeed = 14f;
        public const float weaponKickStackCoefficient = 3f;
        public const float unarmedDamageCoefficient = 1.6f;

        // drop kick
        public const float dropKickWindup = 0.08f;
        /// <summary>
        /// The windup of 0.08 is a fifth of the 0.4 duration.
        /// </summary>
        public const float dropKickDuration = 0.4f;
        public const float dropKickSpeed = 16f;
        public const float dropKickDamageCoefficient = 2.5f;

        // chained abilities
        public const float chargeTime = 0.55f;
        public const float soulCutterDamageCoefficient = 5f;
        /// <summary>
        /// At 8, this is the largest of the damage coefficients in this class.
        /// </summary>
        public const float strikebreakDamageCoefficient = 8f;

        // power
        public const float poweredBonus = 1f;
        public const float powerPerLevel = 8f;
        /// <summary>
        /// Declared int, unlike the surrounding floats, so only whole power levels can be
        /// expressed.
        /// </summary>
        public const int maxPowerLevel = 3;
        public const float powerRangeScale = 1.35f;
        public const float powerDamageBonus = 0.3f;

        // heal
        public const float healPerLevel = 0.2f;
        public const float healBase = 0.1f;
        public const float healDuration = 1.1f;
    }
}
