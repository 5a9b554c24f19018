using UnityEngine;

namespace SybilMod.Modules.Characters
{
    /// <summary>
    /// What a body prefab is made from: its name, text, looks and base stats.
    /// </summary>
    public class BodyInfo
    {
        public string bodyName = "";
        public string bodyNameToken = "";
        public string subtitleNameToken = "";

        public Texture characterPortrait;
        public Color bodyColor = Color.white;
        public float sortPosition = 100f;

        public GameObject crosshair;
        public GameObject podPrefab;

        public float maxHealth = 100f;
        public float healthRegen = 1f;
        public float armor;

        public float moveSpeed = 7f;

        public float jumpPower = 15f;
        public int jumpCount = 1;

        public float cameraParamsVerticalOffset = 1.37f;
        public float cameraParamsDepth = -10f;
    }

    /// <summary>
    /// Names a ChildLocator child whose renderer becomes one of the model's renderer infos.
    /// </summary>
    public class CustomRendererInfo
    {
        public string childName;
    }
}
