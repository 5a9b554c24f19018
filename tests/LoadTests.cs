/*
 * Checks what the plugin registers when a Host starts: the plugin instance, the survivor with its
 * body and monster master, and the body's stats, model, state machines, skills, states, buffs,
 * effects, sounds, projectiles, language text, skins and AI drivers. Each test makes its own Host
 * in a using block, so it is disposed when the test ends. Two tests build the Host from a prepared
 * folder. One has a bundle that is absent or has no model, and the other has no sound bank. Each
 * must log exactly one error, and only the missing model stops the survivor.
 */
using System.Linq;
using BepInEx.Bootstrap;
using EntityStates;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Skills;
using UnityEngine;
using Xunit;

namespace SybilMod.Tests
{
    public class LoadTests
    {
        /// <summary>
        /// Looked up anew on every access, so it follows the current Host and is null when no
        /// survivor body was built, as the missing-bundle test asserts.
        /// </summary>
        private static GameObject Body => Catalogs.FindBodyPrefab("TeltelixSybilBody");

        [Fact]
        public void LoaderStartsThePluginAndTheGameLoadsSybil()
        {
            using Host host = new Host();

            // The plugin is found by its GUID in the chainloader's table and checked only by the
            // type name of its instance.
            Assert.Equal("SybilPlugin", Chainloader.PluginInfos["com.teltelix.SybilMod"].Instance.GetType().Name);
            // A normal load must log no error at all; the failure tests below each expect exactly
            // one.
            Assert.Empty(host.Errors);
            SurvivorDef survivor = Assert.Single(Catalogs.survivorDefs);
            // Same, not Equal: the survivor must point at the very prefab the body catalog
            // returns.
            Assert.Same(Body, survivor.bodyPrefab);
            Assert.NotNull(Catalogs.FindMasterPrefab("TeltelixSybilMonsterMaster"));
        }

        /// <summary>
        /// Both cases must end in the same single error: one passes no bundle text at all, the
        /// other text that names a sprite and a display object but no model.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("sprite texSybilIcon\nobject SybilDisplay\n")]
        public void WithoutTheBundleOrItsModelOneErrorAndNoSurvivor(string bundleText)
        {
            using Host host = new Host(Host.Folder(bundleText));

            // Exactly one error is logged and it carries the bundle message; no survivor is
            // registered and the body lookup finds nothing.
            Assert.Contains("asset bundle is missing or has no model", Assert.Single(host.Errors).Data.ToString());
            Assert.Empty(Catalogs.survivorDefs);
            Assert.Null(Body);
            // Awake went on: the sound bank was loaded after the survivor gave up.
            Assert.NotEqual(0u, Util.PlaySound("Play_Sybil_Jump", null));
        }

        [Fact]
        public void SurvivorBodyHasItsStatsModelMachinesSkillsAndContent()
        {
            using Host host = new Host();
            CharacterBody body = Body.GetComponent<CharacterBody>();

            // Compared as one tuple so a mismatch shows every value: 100 health, 1.5 regen, 0
            // armor, 6.6 move speed, 17 jump power and 5 jumps. RunTests expects 17 as the ground
            // jump's upward speed and stops drop kicks at a jump count of 5.
            Assert.Equal((100f, 1.5f, 0f, 6.6f, 17f, 5), (body.baseMaxHealth, body.baseRegen, body.baseArmor, body.baseMoveSpeed, body.baseJumpPower, body.baseJumpCount));
            Assert.True(body.bodyFlags.HasFlag(CharacterBody.BodyFlags.IgnoreFallDamage));
            Assert.Equal("TELTELIX_SYBIL_NAME", body.baseNameToken);
            Assert.NotNull(body.portraitIcon);
            Assert.NotNull(body._defaultCrosshairPrefab);
            Assert.NotNull(body.preferredPodPrefab);

            Transform model = Body.GetComponent<ModelLocator>().modelTransform;
            Assert.Equal("mdlSybil", model.name);
            // The 1.25 scale must be on both the body's model and the display prefab; 4 decimals
            // absorb float error.
            Assert.Equal(1.25f, model.localScale.x, 4);
            Assert.Equal(1.25f, Catalogs.survivorDefs[0].displayPrefab.transform.localScale.x, 4);
            CharacterModel characterModel = model.GetComponent<CharacterModel>();
            // Sequence equality checks order as well as content, so the base renderer infos must
            // list these five meshes in exactly this order.
            Assert.Equal(new[] { "MeshBody", "MeshHair", "Mesh__vest.Shirt", "Mesh__xix.Suit", "MeshPlayerWepon" },
                characterModel.baseRendererInfos.Select(r => r.renderer.name));
            HitBoxGroup hitBoxGroup = model.GetComponent<HitBoxGroup>();
            Assert.Equal("SwordGroup", hitBoxGroup.groupName);
            Assert.Equal("SwordHitbox", Assert.Single(hitBoxGroup.hitBoxes).name);

            EntityStateMachine[] machines = Body.GetComponents<EntityStateMachine>();
            // Three machines in component order; the primary skill runs on Weapon and the utility
            // on Body, as the asserts below require.
            Assert.Equal(new[] { "Body", "Weapon", "Weapon2" }, machines.Select(m => m.customName));
            // The main state is matched by name, while the initial state must be exactly the
            // game's SpawnTeleporterState type.
            Assert.Equal("SybilMain", machines[0].mainStateType.stateType.Name);
            Assert.Equal(typeof(SpawnTeleporterState), machines[0].initialStateType.stateType);
            // Components are matched by type name, so no reference to the mod's own types is
            // needed.
            string[] components = Body.GetComponents<MonoBehaviour>().Select(c => c.GetType().Name).ToArray();
            Assert.Contains("SybilMovement", components);
            Assert.Contains("SybilKickTracker", components);
            Assert.Single(Body.GetComponents<AkGameObj>());

            SkillLocator skills = Body.GetComponent<SkillLocator>();
            Assert.True(skills.passiveSkill.enabled);
            Assert.Equal("TELTELIX_SYBIL_PASSIVE_NAME", skills.passiveSkill.skillNameToken);
            // One GenericSkill per slot used below: primary, secondary, utility and special.
            Assert.Equal(4, Body.GetComponents<GenericSkill>().Length);
            SteppedSkillDef dreamBreaker = Assert.IsType<SteppedSkillDef>(skills.primary.skillFamily.defaultSkillDef);
            // The primary is a stepped combo of three steps with a 0.5 s grace to continue the
            // chain. It runs on the Weapon machine and does not cancel sprinting.
            Assert.Equal((3, 0.5f, "Weapon", false), (dreamBreaker.stepCount, dreamBreaker.stepGraceDuration, dreamBreaker.activationStateMachineName, dreamBreaker.cancelSprintingOnActivation));
            Assert.Equal(new[] { "SybilThrow", "SybilSlide", "SybilHeal" },
                new[] { skills.secondary, skills.utility, skills.special }.Select(s => s.skillFamily.defaultSkillDef.skillName));
            Assert.Equal("Body", skills.utility.skillFamily.defaultSkillDef.activationStateMachineName);

            // States must be registered in this order; RunTests reads SybilMain, DropKick, Slide
            // and Sunsetter back by these names.
            Assert.Equal(new[] { "SybilMain", "DreamBreaker", "ThrowWeapon", "DropKick", "SlideOrPlunge", "Slide", "Sunsetter", "Heal" },
                Catalogs.entityStateTypes.Select(t => t.Name));
            // One buff is hidden from the HUD and the other can stack.
            Assert.True(Catalogs.FindBuffDef("SybilPowerCharge").isHidden);
            Assert.True(Catalogs.FindBuffDef("SybilMagicalPower").canStack);
            Assert.Equal(new[] { "SybilSwingEffect", "SybilHitEffect" }, Catalogs.effectDefs.Select(e => e.prefab.name));
            Assert.Equal(new[] { "Play_Sybil_HitEnemy", "Play_Sybil_Swing1", "Play_Sybil_Swing2", "Play_Sybil_Swing3" },
                Catalogs.networkSoundEventDefs.Select(s => s.eventName));
            // Effects, network sounds and projectiles are each checked as ordered name lists, so
            // adding or reordering any of them breaks these asserts.
            Assert.Equal(new[] { "SybilWeaponThrown", "SybilWeaponKick" }, Catalogs.projectilePrefabs.Select(p => p.name));
        }

        [Fact]
        public void SybilTextReadsThroughTheGamesLanguage()
        {
            using Host host = new Host();
            // Text is checked through the game's Language lookup, so the registered tokens must
            // resolve for the current language.
            SurvivorDef survivor = Catalogs.survivorDefs[0];

            Assert.Equal("Sybil", Language.GetString(survivor.displayNameToken));
            Assert.StartsWith("Sybil is a fast, aerial melee survivor", Language.GetString(survivor.descriptionToken));
            Assert.Equal("...and so she left, to wake up somewhere else.", Language.GetString(survivor.outroFlavorToken));
            Assert.Equal("Dreamer of Pseudoregalia", Language.GetString("TELTELIX_SYBIL_SUBTITLE"));
            // Only a fragment of each long description is checked, the 240% and 10% figures, so
            // the rest of the wording can change freely.
            Assert.Contains("240%", Language.GetString("TELTELIX_SYBIL_PRIMARY_DESCRIPTION"));
            Assert.Contains("10%", Language.GetString("TELTELIX_SYBIL_SPECIAL_DESCRIPTION"));
            foreach (SkillDef skill in Catalogs.skillDefs)
            {
                // Getting the token itself back is treated as missing text, so every registered
                // skill needs both a name and a description.
                Assert.NotEqual(skill.skillNameToken, Language.GetString(skill.skillNameToken));
                Assert.NotEqual(skill.skillDescriptionToken, Language.GetString(skill.skillDescriptionToken));
            }
        }

        [Fact]
        public void EachOutfitWithMeshesGetsASkinSharedWithTheDisplay()
        {
            using Host host = new Host();
            GameObject model = Body.GetComponent<ModelLocator>().modelTransform.gameObject;
            SkinDef[] skins = model.GetComponent<ModelSkinController>().skins;

            // Three skins, in this order, named through the language lookup.
            Assert.Equal(new[] { "Sun Greaves", "Basic Vest", "XIX" }, skins.Select(s => Language.GetString(s.nameToken)));
            // These two names resolve but belong to none of the three skins, so these outfits have
            // text and no skin.
            Assert.Equal("Bleeding Heart", Language.GetString("TELTELIX_SYBIL_SKIN_BLEEDINGHEART_NAME"));
            Assert.Equal("Professional", Language.GetString("TELTELIX_SYBIL_SKIN_PROFESSIONAL_NAME"));

            // Joins the names of activations with shouldActivate set, in array order, so each
            // expected string fixes both which meshes show and their order; the weapon mesh comes
            // first in every skin.
            string Active(SkinDef skin) => string.Join(",", skin.gameObjectActivations.Where(a => a.shouldActivate).Select(a => a.gameObject.name));
            Assert.Equal("MeshPlayerWepon,MeshBody,MeshHair", Active(skins[0]));
            Assert.Equal("MeshPlayerWepon,Mesh__vest.Shirt", Active(skins[1]));
            Assert.Equal("MeshPlayerWepon,Mesh__xix.Suit", Active(skins[2]));
            // Five activations, one per base renderer, with only two set to show, so the vest skin
            // explicitly hides the other three meshes.
            Assert.Equal(5, skins[1].gameObjectActivations.Length);
            // The skin's root object must be the model instance itself, the one the controller
            // sits on.
            Assert.Same(model, skins[0].rootObject);
            // The prefab shows the default outfit.
            Assert.False(model.transform.Find("Mesh__vest.Shirt").gameObject.activeSelf);
            Assert.True(model.transform.Find("MeshBody").gameObject.activeSelf);

            GameObject display = Catalogs.survivorDefs[0].displayPrefab;
            // Same array instance, not a copy: the display and the body share one set of skins.
            Assert.Same(skins, display.GetComponentInChildren<ModelSkinController>().skins);
            // The display also starts in the default outfit, with the suit mesh hidden.
            Assert.False(display.transform.Find("Mesh__xix.Suit").gameObject.activeSelf);
        }

        [Fact]
        public void AIMasterDrivesTheBodyWithItsDriversInOrder()
        {
            using Host host = new Host();
            GameObject master = Catalogs.FindMasterPrefab("TeltelixSybilMonsterMaster");

            // The master must spawn exactly the survivor's body prefab.
            Assert.Same(Body, master.GetComponent<CharacterMaster>().bodyPrefab);
            AISkillDriver[] drivers = master.GetComponents<AISkillDriver>();
            // Drivers are compared in component order, which sets their priority: Heal is tried
            // first and Chase is the fallback.
            Assert.Equal(new[] { "Heal", "Swing", "Throw Dream Breaker", "Slide", "Chase" }, drivers.Select(d => d.customName));
            // Heal uses the special and is chosen only at or below half health.
            Assert.Equal((SkillSlot.Special, 0.5f), (drivers[0].skillSlot, drivers[0].maxUserHealthFraction));
            // The throw is picked only between 8 and 40 units from the target.
            Assert.Equal((8f, 40f), (drivers[2].minDistance, drivers[2].maxDistance));
            Assert.True(drivers[3].selectionRequiresOnGround);
            // Chase fires no skill and sprints toward the target.
            Assert.Equal((SkillSlot.None, true), (drivers[4].skillSlot, drivers[4].shouldSprint));
        }

        [Fact]
        public void SoundBankBesideTheModHoldsItsEvents()
        {
            using Host host = new Host();

            // A known event returns a nonzero playing id and an unknown one returns 0. Only the
            // played event is recorded in posted, so the list holds just WallRide.
            Assert.NotEqual(0u, Util.PlaySound("Play_Sybil_WallRide", Body));
            Assert.Equal(0u, Util.PlaySound("Play_Sybil_Missing", Body));
            Assert.Equal(new[] { "Play_Sybil_WallRide" }, AkSoundEngine.posted.Select(p => p.eventName));
        }

        [Fact]
        public void WithoutTheSoundBankItsErrorIsLoggedAndNoEventPlays()
        {
            // Copies the build's own bundle text into a fresh folder, then deletes only the bank,
            // so the sound load is the only thing that can fail.
            string folder = Host.Folder(System.IO.File.ReadAllText(System.IO.Path.Combine(Host.BuildFolder, "sybil")));
            System.IO.File.Delete(System.IO.Path.Combine(folder, "SybilBank.bnk"));
            using Host host = new Host(folder);

            // The single logged error names the bank file; the survivor still registers and its
            // jump sound returns 0.
            Assert.Contains("SybilBank.bnk", Assert.Single(host.Errors).Data.ToString());
            Assert.Single(Catalogs.survivorDefs);
            Assert.Equal(0u, Util.PlaySound("Play_Sybil_Jump", Body));
        }
    }
}
