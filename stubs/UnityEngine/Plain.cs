// Stand-in for the Unity 4 engine's rendering, audio, physics and settings types: they hold their values and do nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1 }
    public enum LightRenderMode { ForcePixel = 1 }
    public enum RenderingPath { Forward = 1, DeferredLighting = 2 }
    public enum TextureFormat { RGB24 = 3 }
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AudioClip : Object { }
    public class PhysicMaterial : Object { }
    public class Animation : Behaviour { public void Play() { } }
    public class AudioListener : Behaviour { public static float volume { get; set; } = 1f; }
    public class AudioReverbFilter : Behaviour { public float density { get; set; } = 100f; public float diffusion { get; set; } = 100f; }
    public class Light : Behaviour { public Color color { get; set; } = Color.white; public float intensity { get; set; } = 1f; public LightRenderMode renderMode { get; set; } }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        /// <summary>
        /// isPlaying stays true until Pause or Stop, whereas in Unity it turns false once a clip
        /// that doesn't loop ends; PlayOneShot plays nothing.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        /// <summary>
        /// Here bounds is whatever was last assigned, empty at the origin by default; in Unity it
        /// is read-only and computed from the collider's shape and place in the world.
        /// </summary>
        public Bounds bounds { get; set; }
        public PhysicMaterial material { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
    }
    public class BoxCollider : Collider { public Vector3 center { get; set; } public Vector3 size { get; set; } = Vector3.one; }
    public class SphereCollider : Collider { public Vector3 center { get; set; } public float radius { get; set; } = 0.5f; }

    public class Collision
    {
        public Collider collider { get; set; }
        public Rigidbody rigidbody { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public Vector3 impactForceSum { get; set; }
        public Vector3 relativeVelocity { get; set; }
    }
    public struct ContactPoint { public Vector3 point { get; set; } public Vector3 normal { get; set; } public Collider thisCollider { get; set; } public Collider otherCollider { get; set; } }
    public struct RaycastHit { public Collider collider { get; set; } public float distance { get; set; } public Vector3 normal { get; set; } public Vector3 point { get; set; } }
    public struct WheelFrictionCurve { public float extremumSlip { get; set; } public float extremumValue { get; set; } public float asymptoteSlip { get; set; } public float asymptoteValue { get; set; } }
    public struct WheelHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Vector3 forwardDir { get; set; }
        public Vector3 sidewaysDir { get; set; }
        public float force { get; set; }
        public float forwardSlip { get; set; }
        public float sidewaysSlip { get; set; }
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Nothing here moves a body by its velocity or by gravity, and the AddForce and AddTorque
        /// calls below are ignored; in Unity the physics step applies all of these.
        /// </summary>
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float angularDrag { get; set; } = 0.05f;
        public Vector3 centerOfMass { get; set; }
        public Vector3 inertiaTensor { get; set; } = Vector3.one;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }
        public Vector3 GetPointVelocity(Vector3 point) { return velocity + Vector3.Cross(angularVelocity, point - worldCenterOfMass); }
        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rotation) { transform.rotation = rotation; }
        public void AddForce(Vector3 force) { }
        public void AddForce(Vector3 force, ForceMode mode) { }
        public void AddForceAtPosition(Vector3 force, Vector3 position) { }
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) { }
        public void AddTorque(Vector3 torque, ForceMode mode) { }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        /// <summary>
        /// No collider is ever hit here, so every raycast reports a miss, whereas Unity tests the
        /// scene's colliders.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float distance) { hit = default(RaycastHit); return false; }
        public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask) { hit = default(RaycastHit); return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance, int layerMask) { hit = default(RaycastHit); return false; }
        public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask) { return new RaycastHit[0]; }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask) { return new RaycastHit[0]; }
    }

    public struct LayerMask
    {
        /// <summary>
        /// Only these four names are known here, so any other built-in Unity layer name, such as
        /// "Water", gives -1.
        /// </summary>
        static readonly Dictionary<string, int> layers = new Dictionary<string, int> { { "Default", 0 }, { "Ground", 8 }, { "Wheels", 9 }, { "UI", 10 } };
        public static int NameToLayer(string name) { int layer; return layers.TryGetValue(name, out layer) ? layer : -1; }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// The aspect is fixed from the screen size when the camera is created; later screen
        /// changes don't update it here, as they do in Unity.
        /// </summary>
        public float aspect { get; set; } = (float)Screen.width / Screen.height;
        public int cullingMask { get; set; } = -1;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float orthographicSize { get; set; } = 5f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderingPath renderingPath { get; set; } = RenderingPath.Forward;
        public RenderTexture targetTexture { get; set; }
        public void Render() { }
        public bool RenderToCubemap(Cubemap cubemap, int faceMask) { return true; }
        /// <summary>
        /// The screen position is ignored: the ray always runs from the camera along its forward
        /// axis, whereas Unity's ray passes through the given point.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position) { return new Ray(transform.position, transform.forward); }
    }

    public class Shader : Object
    {
        public bool isSupported { get { return true; } }
        /// <summary>
        /// Any name gives a new shader here; Unity gives null for a shader it can't find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; set; }
        public Color color { get { return Get("_Color", Color.white); } set { values["_Color"] = value; } }
        public Texture mainTexture { get { return Get<Texture>("_MainTex", null); } set { values["_MainTex"] = value; } }
        public void SetColor(string name, Color value) { values[name] = value; }
        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetTexture(string name, Texture value) { values[name] = value; }
        public bool SetPass(int pass) { return true; }
        T Get<T>(string name, T fallback) { object v; return values.TryGetValue(name, out v) ? (T)v : fallback; }
    }

    public class Texture : Object { public int width { get; set; } public int height { get; set; } }
    public class Cubemap : Texture { public Cubemap(int size, TextureFormat format, bool mipmap) { width = size; height = size; } }
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void SetPixels(Color[] colors)
        {
            if (colors.Length < pixels.Length) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than provided array size");
            Array.Copy(colors, pixels, pixels.Length);
        }
        public void Apply() { }
        /// <summary>
        /// ReadPixels leaves the pixels unchanged, whereas Unity copies them from the active render
        /// target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        /// <summary>
        /// Neither the pixels nor the size change here, whereas Unity replaces both with the
        /// decoded image.
        /// </summary>
        public bool LoadImage(byte[] data) { return true; }

        // An 8-bit RGBA PNG of the pixels, top row first (the texture's row 0 is the bottom).
        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int y = height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < width; x++) { Color32 c = pixels[y * width + x]; z.Write(new[] { c.r, c.g, c.b, c.a }, 0, 4); }
                }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            BigEndian(header, 0, (uint)width); BigEndian(header, 4, (uint)height); header[8] = 8; header[9] = 6;
            Chunk(png, "IHDR", header); Chunk(png, "IDAT", raw.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(MemoryStream png, string type, byte[] data)
        {
            byte[] body = new byte[data.Length + 4], word = new byte[4];
            for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
            data.CopyTo(body, 4);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1)); }
            BigEndian(word, 0, (uint)data.Length); png.Write(word, 0, 4);
            png.Write(body, 0, body.Length);
            BigEndian(word, 0, ~crc); png.Write(word, 0, 4);
        }

        static void BigEndian(byte[] buffer, int at, uint value) { for (int i = 0; i < 4; i++) buffer[at + i] = (byte)(value >> (24 - 8 * i)); }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public int[] triangles { get; set; } = new int[0];
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; tangents = new Vector4[0]; uv = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
        public void MarkDynamic() { }
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component
    {
        Mesh m;
        /// <summary>
        /// The first read creates an empty mesh, not a copy of a shared mesh as in Unity.
        /// </summary>
        public Mesh mesh { get { return m ?? (m = new Mesh()); } set { m = value; } }
    }

    public class Renderer : Component
    {
        Material[] mats;
        public bool enabled { get; set; } = true;
        public bool castShadows { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public Bounds bounds { get; set; }
        // material gives the first material, created on first use so callers can set its values.
        public Material[] materials { get { return mats ?? (mats = new[] { new Material(Shader.Find("Diffuse")) }); } set { mats = value; } }
        public Material material { get { return materials.Length > 0 ? mats[0] : null; } set { mats = new[] { value }; } }
        public Material sharedMaterial { get { return mats != null && mats.Length > 0 ? mats[0] : null; } set { mats = new[] { value }; } }
    }
    public class MeshRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Play(bool withChildren) { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        /// <summary>
        /// IsAlive is false as soon as Stop is called, whereas Unity's stays true while emitted
        /// particles remain.
        /// </summary>
        public bool IsAlive() { return isPlaying; }
        public bool IsAlive(bool withChildren) { return isPlaying; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static class GL
    {
        public const int LINES = 1, TRIANGLES = 4, TRIANGLE_STRIP = 5;
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex(Vector3 v) { }
        public static void Color(Color c) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Blit and BlitMultiTap leave the destination untouched, whereas Unity draws the source
        /// into it.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void BlitMultiTap(Texture source, RenderTexture dest, Material mat, params Vector2[] offsets) { }
    }

    public class GUIStyleState { public Color textColor { get; set; } }
    public class GUIStyle { public GUIStyleState normal { get; set; } = new GUIStyleState(); }
    public static class GUI
    {
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public struct Resolution { public int width { get; set; } public int height { get; set; } }
    public struct Touch { public Vector2 position { get; set; } }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        public static bool showCursor { get; set; } = true;
        public static bool lockCursor { get; set; }
        public static Resolution[] resolutions
        {
            // The list is always these three sizes, not the modes the display supports, as Unity
            // reports.
            get { return new[] { new Resolution { width = 1024, height = 768 }, new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } }; }
        }
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
    }

    public static class QualitySettings
    {
        // The game's project has three quality levels (its shadow, anti-alias and LOD code reads 0 to 2); it starts on the top one.
        static int level = 2;
        public static string[] names { get { return new[] { "Low", "Medium", "High" }; } }
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index) { level = index; }
        public static int antiAliasing { get; set; }
        public static int shadowCascades { get; set; } = 2;
        public static float shadowDistance { get; set; } = 70f;
    }

    public static class RenderSettings { public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f); }
    public static class SystemInfo { public static bool supportsImageEffects { get { return true; } } }
}
