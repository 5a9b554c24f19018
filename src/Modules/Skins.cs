using RoR2;
using UnityEngine;

namespace SybilMod.Modules
{
    public static class Skins
    {
        /// <summary>
        /// A skin of the model under root, with the name token, icon and renderer infos; its
        /// object activations are left empty for the caller.
        /// </summary>
        public static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] defaultRendererInfos, GameObject root)
        {
            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinName;
            skinDef.nameToken = skinName;
            skinDef.icon = skinIcon;
            skinDef.rootObject = root;
            skinDef.rendererInfos = defaultRendererInfos;
            return skinDef;
        }
    }
}
