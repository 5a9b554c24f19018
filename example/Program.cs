// The start: does the loader's and the game's part and no more. It loads SybilMod.dll as the
// loader does, loads the content as the game does, and prints what the game now holds for the
// mod.
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.ContentManagement;

Chainloader.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "SybilMod.dll"));
ContentManager.LoadContent();

foreach (SurvivorDef survivor in Catalogs.survivorDefs)
{
    CharacterBody body = survivor.bodyPrefab.GetComponent<CharacterBody>();
    Console.WriteLine($"{Language.GetString(survivor.displayNameToken)}, {Language.GetString(body.subtitleNameToken)} ({survivor.bodyPrefab.name})");
    Console.WriteLine($"  health {body.baseMaxHealth}, regen {body.baseRegen}/s, armor {body.baseArmor}, move speed {body.baseMoveSpeed}, jump power {body.baseJumpPower}, jumps {body.baseJumpCount}, flags {body.bodyFlags}");

    SkillLocator skills = survivor.bodyPrefab.GetComponent<SkillLocator>();
    Console.WriteLine($"  passive: {Language.GetString(skills.passiveSkill.skillNameToken)}");
    foreach ((string slot, GenericSkill skill) in new[] { ("primary", skills.primary), ("secondary", skills.secondary), ("utility", skills.utility), ("special", skills.special) })
    {
        string variants = string.Join(", ", skill.skillFamily.variants.Select(v => $"{Language.GetString(v.skillDef.skillNameToken)} ({v.skillDef.GetType().Name} on {v.skillDef.activationStateMachineName})"));
        Console.WriteLine($"  {slot}: {variants}");
    }

    ModelSkinController skins = survivor.bodyPrefab.GetComponentInChildren<ModelSkinController>(true);
    Console.WriteLine($"  skins: {string.Join(", ", skins.skins.Select(s => Language.GetString(s.nameToken)))}");
    Console.WriteLine();
    Console.WriteLine(Language.GetString(survivor.descriptionToken));
}
