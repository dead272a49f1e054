// Stand-in for the Unity engine: meshes, animator, camera, UI text, input, application and the
// inspector attributes, JsonUtility. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public class Mesh
    {
        Vector3[] points = new Vector3[0];
        /// <summary>The vertices' extent over the ground (x and z), which the physics step checks first.</summary>
        internal Vector3 min, max;

        public Vector3[] vertices
        {
            // The getter hands out the stored array itself, unlike Unity, which returns a copy.
            // Writing into the returned array changes the mesh without passing through the setter,
            // so min and max are not recomputed.
            get => points;
            set
            {
                points = value;
                min = new Vector3(value.DefaultIfEmpty().Min(v => v.x), 0, value.DefaultIfEmpty().Min(v => v.z));
                max = new Vector3(value.DefaultIfEmpty().Max(v => v.x), 0, value.DefaultIfEmpty().Max(v => v.z));
            }
        }
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        /// <summary>There is no renderer, so normals are not kept.</summary>
        public void RecalculateNormals() { }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class LODGroup : Component
    {
        /// <summary>There is no renderer: nothing to recompute.</summary>
        public void RecalculateBounds() { }
    }

    public class Camera : Behaviour { }

    /// <summary>Keeps the parameters it is given; a trigger reads as a bool.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        public void SetBool(string name, bool value) { parameters[name] = value ? 1 : 0; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public void SetTrigger(string name) { parameters[name] = 1; }
        public bool GetBool(string name) => GetFloat(name) != 0;
        public float GetFloat(string name) => parameters.TryGetValue(name, out float v) ? v : 0;
    }

    public static class Cursor
    {
        public static bool visible = true;
    }

    public enum KeyCode { Space }

    /// <summary>Holds what the host sets until it sets something else.</summary>
    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        /// <summary>
        /// The value the host last set is returned at once. Unity smooths keyboard axes such as
        /// Vertical and Horizontal towards their target over several frames.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0;
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }
    }

    public static class Application
    {
        public static string persistentDataPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-standin");
    }

    /// <summary>Public fields only, as Unity serialises them.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
        };

        static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                if (info.Properties[i].AttributeProvider is not FieldInfo) info.Properties.RemoveAt(i);
            }
        }

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }
}
