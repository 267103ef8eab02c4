// Substitut du cœur de UnityEngine (maths, couleurs, temps, objets de scène,
// textures) : seulement ce que src/ appelle, sans moteur derrière. Les valeurs
// que le moteur tiendrait (temps, dossier de données) sont posées par l'hôte.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine {
    public static class Mathf {
        public static float Abs(float value) => Math.Abs(value);
        public static float Sin(float radians) => (float)Math.Sin(radians);
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static int CeilToInt(float value) => (int)Math.Ceiling(value);

        // Comme Unity : au pair le plus proche sur 0,5.
        public static int RoundToInt(float value) => (int)Math.Round(value, MidpointRounding.ToEven);

        // Égalité à la précision relative d'un float près.
        public static bool Approximately(float a, float b) =>
            Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8);
    }

    public struct Color {
        public float r, g, b, a;

        public Color(float r, float g, float b) : this(r, g, b, 1f) {
        }

        public Color(float r, float g, float b, float a) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color operator *(Color x, Color y) => new(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
    }

    public struct Vector2 {
        public float x, y;

        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new(0f, 0f);
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator *(Vector3 v, float d) => new(v.x * d, v.y * d, v.z * d);
    }

    public struct Rect {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    // Dossier des sauvegardes : l'hôte le pose avant de lancer le jeu.
    public static class Application {
        public static string persistentDataPath { get; set; }
    }

    // deltaTime et unscaledTime sont ceux de la frame en cours, posés par l'hôte ;
    // realtimeSinceStartup est l'horloge réelle depuis le chargement.
    public static class Time {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        public static float deltaTime { get; set; }
        public static float unscaledTime { get; set; }
        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;
    }

    public class Object : Il2CppObjectBase {
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component {
        public Vector3 localScale = new(1f, 1f, 1f);
        public Transform parent { get; set; }
    }

    // Les composants d'un même objet partagent son Transform.
    public class GameObject : Object {
        private readonly List<Component> _components = new();

        public GameObject() {
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new() {
            var component = new T { gameObject = this };
            _components.Add(component);
            return component;
        }

        // Sur l'objet, puis en remontant ses parents.
        public T GetComponentInParent<T>() where T : Component {
            for (var at = transform; at != null; at = at.parent) {
                foreach (var component in at.gameObject._components) {
                    if (component is T found) {
                        return found;
                    }
                }
            }

            return null;
        }
    }

    public enum TextureFormat {
        RGBA32 = 4,
    }

    public enum FilterMode {
        Point,
    }

    public enum TextureWrapMode {
        Clamp,
    }

    // Texture en mémoire : garde ce que SetPixels lui donne, ligne 0 en bas.
    public class Texture2D : Object {
        private Color[] _pixels;

        /// <summary>
        /// Format and mipChain are ignored here, and only one level of pixels exists, unlike Unity,
        /// which builds mipmaps when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }

        public void SetPixels(Color[] colors) => _pixels = (Color[])colors.Clone();

        /// <summary>
        /// Out-of-range coordinates throw or land on another row here, unlike Unity, which clamps
        /// or repeats them according to wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[y * width + x];

        // Rien à envoyer : aucune carte graphique ici.
        public void Apply(bool updateMipmaps) {
        }
    }
}
