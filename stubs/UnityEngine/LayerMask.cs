// Stand-in of Unity's tag and layer settings: the project's tags and named layers, and LayerMask.
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// Tags and layer names are fixed here; Unity reads them from project settings.
        /// </summary>
        static readonly string[] layers = new string[32];
        static readonly string[] tags = { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController",
            "PlayerTrigger", "CameraTrigger", "Platform", "DeathTrigger" };

        static LayerMask()
        {
            layers[0] = "Default"; layers[1] = "TransparentFX"; layers[2] = "Ignore Raycast"; layers[4] = "Water"; layers[5] = "UI";
            layers[8] = "Players"; layers[9] = "Rows"; layers[10] = "Ground"; layers[11] = "UILight";
        }

        public int value { get; set; }
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }
        public static int NameToLayer(string layerName) { return System.Array.IndexOf(layers, layerName); }
        public static int GetMask(params string[] layerNames) { return layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l); }

        internal static void CheckTag(string tag)
        {
            if (!tags.Contains(tag)) throw new UnityException("Tag: " + tag + " is not defined.");
        }
    }
}
