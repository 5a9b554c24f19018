/*
 * Registers her language strings through Modules.Language.Add under keys formed from a shared
 * prefix plus a suffix such as NAME or PRIMARY_DESCRIPTION. Skill descriptions build their
 * percentages from SybilStaticValues through Percent, so the text follows the coefficients when
 * they change. AddSkinName writes more names under the same prefix.
 */
namespace SybilMod.Survivors.Sybil
{
    /// <summary>
    /// Registers all of Sybil's text under keys that start with TELTELIX_SYBIL_.
    /// </summary>
    public static class SybilTokens
	{
		public static void Init()
		{
			// Must match the prefix written out in AddSkinName; changing only one would split the
			// keys.
			string prefix = "TELTELIX_SYBIL_";

			// The color tag opened here is closed at the end of the last tip, so every tip is
			// tinted, and each tip ends with a blank line.
			string desc = "Sybil is a fast, aerial melee survivor who never wants to touch the ground." + "<color=#CCD3E0>" + "\n" + "\n";
			desc += "< ! > Jumping in the air is a drop kick. Kick walls and enemies to bounce off them." + "\n" + "\n";
			desc += "< ! > Throw the Dream Breaker, then drop kick it into the marked enemy. Every kick makes it hit harder." + "\n" + "\n";
			desc += "< ! > Jump out of a slide to long jump. Jump right as you land to bunnyhop and keep your speed." + "\n" + "\n";
			desc += "< ! > Save magical power for stronger swings, or spend it all on a heal." + "</color>";

			Modules.Language.Add(prefix + "NAME", "Sybil");
			Modules.Language.Add(prefix + "DESCRIPTION", desc);
			Modules.Language.Add(prefix + "SUBTITLE", "Dreamer of Pseudoregalia");
			Modules.Language.Add(prefix + "LORE", "She woke in a castle of dreams with a weapon she didn't remember picking up, and somewhere to be.");
			Modules.Language.Add(prefix + "OUTRO_FLAVOR", "...and so she left, to wake up somewhere else.");
			Modules.Language.Add(prefix + "OUTRO_FAILURE", "...and so she slept, and didn't dream.");
			Modules.Language.Add(prefix + "DEFAULT_SKIN_NAME", "Default");

			Modules.Language.Add(prefix + "PASSIVE_NAME", "Sun Greaves");
			// Of the values in this passive text, only the drop kick damage is computed; "level 2"
			// and "level 3" are fixed wording.
			Modules.Language.Add(prefix + "PASSIVE_DESCRIPTION", "Air jumps are <style=cIsUtility>drop kicks</style> for <style=cIsDamage>" + Percent(SybilStaticValues.dropKickDamageCoefficient) + " damage</style> that <style=cIsUtility>bounce</style> off walls and enemies. Hold <style=cIsUtility>Sprint</style> against a wall to <style=cIsUtility>wall ride</style>. Hits build <style=cIsDamage>magical power</style>: level 2 widens swings, level 3 adds damage. <style=cIsUtility>Immune to fall damage</style>.");

			Modules.Language.Add(prefix + "PRIMARY_NAME", "Dream Breaker");
			// Percent turns each coefficient into its shown value, so a coefficient of 2.8 reads
			// "280%".
			Modules.Language.Add(prefix + "PRIMARY_DESCRIPTION", "<style=cIsUtility>Agile.</style> Swing for <style=cIsDamage>" + Percent(SybilStaticValues.swingDamageCoefficient) + " damage</style>. Every third swing deals <style=cIsDamage>" + Percent(SybilStaticValues.finisherDamageCoefficient) + "</style>. Aerial hits <style=cIsUtility>bounce you upward</style>.");

			Modules.Language.Add(prefix + "SECONDARY_THROW_NAME", "Throw Dream Breaker");
			// The per-kick bonus gets a leading "+" so it reads as an increase on top of the throw
			// damage.
			Modules.Language.Add(prefix + "SECONDARY_THROW_DESCRIPTION", "Throw your weapon for <style=cIsDamage>" + Percent(SybilStaticValues.throwDamageCoefficient) + " damage</style>. It hovers over the target, then returns. <style=cIsUtility>Drop kick</style> it to send it at the marked enemy for <style=cIsDamage>+" + Percent(SybilStaticValues.weaponKickStackCoefficient) + "</style> per kick. While it's out, your primary kicks for <style=cIsDamage>" + Percent(SybilStaticValues.unarmedDamageCoefficient) + "</style>.");

			Modules.Language.Add(prefix + "UTILITY_NAME", "Slide / Sunsetter");
			Modules.Language.Add(prefix + "UTILITY_DESCRIPTION", "<style=cIsUtility>Ground:</style> slide forward, briefly <style=cIsUtility>invulnerable</style>. Jump to <style=cIsUtility>long jump</style>. <style=cIsUtility>Air:</style> plunge for <style=cIsDamage>" + Percent(SybilStaticValues.plungeDamageCoefficient) + "</style>, landing for <style=cIsDamage>" + Percent(SybilStaticValues.plungeLandDamageCoefficient) + " damage</style> around you. Jump on landing to <style=cIsUtility>high jump</style>.");

			Modules.Language.Add(prefix + "SPECIAL_NAME", "Heal");
			// Both heal values are fractions of health, shown as percentages through the same
			// Percent formatting.
			Modules.Language.Add(prefix + "SPECIAL_DESCRIPTION", "Spend all <style=cIsDamage>magical power</style> to <style=cIsHealing>heal " + Percent(SybilStaticValues.healBase) + "</style> plus <style=cIsHealing>" + Percent(SybilStaticValues.healPerLevel) + " per level</style>.");
		}

		public static void AddSkinName(string token, string name)
		{
			// For example, token "DEFAULT_SKIN" gives "TELTELIX_SYBIL_DEFAULT_SKIN_NAME", the same
			// key Init writes.
			Modules.Language.Add("TELTELIX_SYBIL_" + token + "_NAME", name);
		}

		private static string Percent(float coefficient)
		{
			// The "0" format rounds to a whole number, so 0.333 gives "33%" and 1.5 gives "150%".
			return string.Format("{0:0}%", 100 * coefficient);
		}
	}
}
