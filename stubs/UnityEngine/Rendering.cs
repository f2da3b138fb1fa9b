// Stand-in for the Unity engine: cameras, renderers and materials, with nothing drawn. It is not Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Component
    {
        // The camera on the object tagged MainCamera.
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
    }

    public class Renderer : Component
    {
        Material[] list = new Material[0];
        public Material[] materials { get => (Material[])list.Clone(); set => list = (Material[])value.Clone(); }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Color color { get => colors.GetValueOrDefault("_Color"); set => colors["_Color"] = value; }
        public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
    }
}
