using System;
using System.Collections.Generic;
using EntityStates;
using R2API;
using RoR2;
using SybilMod.Modules.Characters;
using UnityEngine;

namespace SybilMod.Modules
{
    public static class Prefabs
    {
        /// <summary>
        /// A copy of the model in the bundle, kept as a prefab, for placing under a body.
        /// </summary>
        public static GameObject LoadCharacterModel(AssetBundle assetBundle, string modelName)
        {
            return PrefabAPI.InstantiateClone(assetBundle.LoadAsset<GameObject>(modelName), modelName, false);
        }

        /// <summary>
        /// Clones the game's body template under the body's name, gives it BodyInfo's stats, text,
        /// portrait, crosshair, pod and camera, and puts the model under its model base.
        /// </summary>
        public static GameObject CreateBodyPrefab(GameObject model, BodyInfo bodyInfo)
        {
            GameObject newPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), bodyInfo.bodyName);

            CharacterBody bodyComponent = newPrefab.GetComponent<CharacterBody>();
            bodyComponent.baseNameToken = bodyInfo.bodyNameToken;
            bodyComponent.subtitleNameToken = bodyInfo.subtitleNameToken;
            bodyComponent.portraitIcon = bodyInfo.characterPortrait;
            bodyComponent.bodyColor = bodyInfo.bodyColor;
            bodyComponent._defaultCrosshairPrefab = bodyInfo.crosshair;
            bodyComponent.preferredPodPrefab = bodyInfo.podPrefab;

            bodyComponent.baseMaxHealth = bodyInfo.maxHealth;
            bodyComponent.baseRegen = bodyInfo.healthRegen;
            bodyComponent.baseArmor = bodyInfo.armor;
            bodyComponent.baseMoveSpeed = bodyInfo.moveSpeed;
            bodyComponent.baseJumpPower = bodyInfo.jumpPower;
            bodyComponent.baseJumpCount = bodyInfo.jumpCount;

            // The camera sits above the pivot by the vertical offset and behind it by the depth.
            CharacterCameraParams cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            cameraParams.name = bodyInfo.bodyName + "CameraParams";
            cameraParams.pivotVerticalOffset = bodyInfo.cameraParamsVerticalOffset;
            cameraParams.idealLocalCameraPos = new Vector3(0f, 0f, bodyInfo.cameraParamsDepth);
            newPrefab.GetComponent<CameraTargetParams>().cameraParams = cameraParams;

            ModelLocator modelLocator = newPrefab.GetComponent<ModelLocator>();
            model.transform.SetParent(modelLocator.modelBaseTransform, false);
            modelLocator.modelTransform = model.transform;

            return newPrefab;
        }

        /// <summary>
        /// Gives the body's model a CharacterModel whose renderer infos are the ChildLocator
        /// children named by the custom renderer infos.
        /// </summary>
        public static CharacterModel SetupCharacterModel(GameObject prefab, CustomRendererInfo[] customInfos)
        {
            GameObject model = prefab.GetComponent<ModelLocator>().modelTransform.gameObject;
            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            characterModel.body = prefab.GetComponent<CharacterBody>();
            characterModel.baseRendererInfos = RendererInfos(model, customInfos);
            return characterModel;
        }

        /// <summary>
        /// A copy of the display model in the bundle with its own CharacterModel, or null when the
        /// bundle has none.
        /// </summary>
        public static GameObject CreateDisplayPrefab(AssetBundle assetBundle, string displayName, CustomRendererInfo[] customInfos)
        {
            GameObject source = assetBundle.LoadAsset<GameObject>(displayName);
            if (!source)
            {
                return null;
            }

            GameObject display = PrefabAPI.InstantiateClone(source, displayName, false);
            display.AddComponent<CharacterModel>().baseRendererInfos = RendererInfos(display, customInfos);
            return display;
        }

        // A child the ChildLocator lacks, or one without a renderer, is left out.
        private static CharacterModel.RendererInfo[] RendererInfos(GameObject model, CustomRendererInfo[] customInfos)
        {
            ChildLocator childLocator = model.GetComponent<ChildLocator>();
            List<CharacterModel.RendererInfo> infos = new List<CharacterModel.RendererInfo>();
            foreach (CustomRendererInfo info in customInfos)
            {
                Transform child = childLocator ? childLocator.FindChild(info.childName) : null;
                Renderer renderer = child ? child.GetComponent<Renderer>() : null;
                if (renderer)
                {
                    infos.Add(new CharacterModel.RendererInfo { renderer = renderer });
                }
            }
            return infos.ToArray();
        }

        /// <summary>
        /// Puts a HitBox on each named ChildLocator child and groups them under the group name on
        /// the model.
        /// </summary>
        public static void SetupHitBoxGroup(GameObject modelPrefab, string hitBoxGroupName, params string[] hitboxChildNames)
        {
            ChildLocator childLocator = modelPrefab.GetComponent<ChildLocator>();

            List<HitBox> hitBoxes = new List<HitBox>();
            foreach (string childName in hitboxChildNames)
            {
                hitBoxes.Add(childLocator.FindChild(childName).gameObject.AddComponent<HitBox>());
            }

            HitBoxGroup hitBoxGroup = modelPrefab.AddComponent<HitBoxGroup>();
            hitBoxGroup.groupName = hitBoxGroupName;
            hitBoxGroup.hitBoxes = hitBoxes.ToArray();
        }

        public static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            foreach (EntityStateMachine stateMachine in bodyPrefab.GetComponents<EntityStateMachine>())
            {
                UnityEngine.Object.DestroyImmediate(stateMachine);
            }
        }

        // The main machine starts in the initial state and returns to the main state.
        public static void AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initalStateType)
        {
            EntityStateMachine stateMachine = bodyPrefab.AddComponent<EntityStateMachine>();
            stateMachine.customName = machineName;
            stateMachine.mainStateType = new SerializableEntityStateType(mainStateType);
            stateMachine.initialStateType = new SerializableEntityStateType(initalStateType);
        }

        // Any other machine idles until a skill sets its state.
        public static void AddEntityStateMachine(GameObject prefab, string machineName)
        {
            EntityStateMachine stateMachine = prefab.AddComponent<EntityStateMachine>();
            stateMachine.customName = machineName;
            stateMachine.mainStateType = new SerializableEntityStateType(typeof(Idle));
            stateMachine.initialStateType = new SerializableEntityStateType(typeof(Idle));
        }

        /// <summary>
        /// Clones the game's AI master template under the name, pointed at the body, with its
        /// skill drivers removed.
        /// </summary>
        public static GameObject CreateBlankMasterPrefab(GameObject bodyPrefab, string masterName)
        {
            GameObject masterObject = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster"), masterName, true);
            masterObject.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;

            foreach (RoR2.CharacterAI.AISkillDriver driver in masterObject.GetComponents<RoR2.CharacterAI.AISkillDriver>())
            {
                UnityEngine.Object.DestroyImmediate(driver);
            }

            Content.AddMasterPrefab(masterObject);
            return masterObject;
        }
    }
}
