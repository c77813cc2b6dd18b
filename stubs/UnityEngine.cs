// Stand-in for the Unity engine, which is not rebuilt: the members the game's scripts call, a scene of
// GameObjects, and a frame loop (Engine) that the host drives one frame at a time. Transforms are kept in world
// space (a parent only links the hierarchy), there is no renderer, and physics moves bodies by their velocity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using N = System.Numerics;

namespace UnityEngine
{
	public static class Engine
	{
		public static List<GameObject> scene = new List<GameObject>();
		static List<(MonoBehaviour b, string name, float due)> invokes = new List<(MonoBehaviour, string, float)>();

		public static void Reset()
		{
			foreach (var g in scene.ToList()) Object.Destroy(g);
			invokes.Clear();
			Time.time = 0;
			Input.Release();
			Input.touches.Clear();
			AudioListener.volume = 1;
			Application.quit = false;
		}

		// One frame: Start for new behaviours, FixedUpdate, the physics step, Update, then the Invokes that are due
		public static void Frame()
		{
			foreach (var b in Live().Where(b => !b.started)) { b.started = true; Call(b, "Start"); }
			// FixedUpdate runs exactly once per frame, with deltaTime and fixedDeltaTime both
			// fixed at 0.02, unlike Unity, where the number of fixed steps per frame varies with
			// real time.
			foreach (var b in Live()) Call(b, "FixedUpdate");
			foreach (var rb in scene.SelectMany(g => g.components.OfType<Rigidbody>()).Where(r => !r.isKinematic))
				rb.transform.position += rb.velocity * Time.fixedDeltaTime;
			foreach (var b in Live()) Call(b, "Update");
			foreach (var i in invokes.Where(i => i.due <= Time.time + 0.001f).ToList()) { invokes.Remove(i); Call(i.b, i.name); }
			Input.previous = new HashSet<KeyCode>(Input.keys);
			Time.time += Time.deltaTime;
		}

		// What the physics engine does when a body touches another
		public static void Collide(GameObject body, GameObject other)
		{
			// Only the body's behaviours get OnCollisionEnter, and they get it at once, unlike
			// Unity, which also notifies the other object and does so during its physics step.
			foreach (var b in body.components.OfType<MonoBehaviour>().ToList()) Call(b, "OnCollisionEnter", new Collision { gameObject = other });
		}

		internal static void Invoke(MonoBehaviour b, string name, float time) => invokes.Add((b, name, Time.time + time));

		static List<MonoBehaviour> Live() => scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

		static void Call(object b, string name, params object[] args)
		{
			try { b.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, args); }
			catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(e.InnerException); }
		}
	}

	public class Object
	{
		internal bool destroyed;

		public static implicit operator bool(Object o) => o != null && !o.destroyed;

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			// Only a GameObject can be copied here, unlike Unity, where any Object can be
			// instantiated.
			var g = Copy((GameObject)original, null);
			g.transform.position = position;
			g.transform.rotation = rotation;
			return g;
		}

		static GameObject Copy(GameObject o, Transform parent)
		{
			var g = new GameObject(o.name) { tag = o.tag };
			g.SetActive(o.activeSelf);
			g.transform.position = o.transform.position;
			g.transform.rotation = o.transform.rotation;
			g.transform.parent = parent;
			foreach (var c in o.components)
			{
				var k = (Component)c.MemberwiseClone();
				k.gameObject = g;
				if (k is MonoBehaviour m) m.started = false;
				g.components.Add(k);
			}
			foreach (var t in o.transform.children.ToList()) Copy(t.gameObject, g.transform);
			return g;
		}

		public static void Destroy(Object o)
		{
			// Destroys at once and accepts only GameObjects, so a component gives an
			// InvalidCastException, unlike Unity, which defers destruction to the end of the frame
			// and can destroy components.
			var g = (GameObject)o;
			foreach (var t in g.transform.children.ToList()) Destroy(t.gameObject);
			g.transform.parent = null;
			g.destroyed = true;
			foreach (var c in g.components) c.destroyed = true;
			Engine.scene.Remove(g);
		}
	}

	public class GameObject : Object
	{
		public string name;
		public string tag = "Untagged";
		public Transform transform;
		internal List<Component> components = new List<Component>();
		bool active = true;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			Engine.scene.Add(this);
		}

		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		/// <summary>
		/// Only sets the flag, unlike Unity, which also calls OnEnable or OnDisable.
		/// </summary>
		public void SetActive(bool value) => active = value;

		public T AddComponent<T>() where T : Component, new()
		{
			// No Awake or OnEnable is called, unlike Unity; a new behaviour's first call is Start,
			// in the next Frame in which it is active.
			var c = new T { gameObject = this };
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public T GetComponentInChildren<T>() where T : class
		{
			var c = GetComponent<T>();
			foreach (var t in transform.children)
				if (c == null && t.gameObject.activeSelf) c = t.gameObject.GetComponentInChildren<T>();
			return c;
		}

		public static GameObject Find(string name) => Engine.scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		public static GameObject FindGameObjectWithTag(string tag) => Engine.scene.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
	}

	public class MonoBehaviour : Component
	{
		internal bool started;
		public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);
	}

	public class Transform : Component
	{
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		internal List<Transform> children = new List<Transform>();
		Transform up;

		public Transform parent
		{
			get => up;
			set { up?.children.Remove(this); up = value; up?.children.Add(this); }
		}

		public Vector3 forward => rotation * new Vector3(0, 0, 1);
		public Vector3 InverseTransformDirection(Vector3 v) => new Quaternion(N.Quaternion.Inverse(rotation.q)) * v;
		public void Rotate(float x, float y, float z) => rotation = rotation * Quaternion.Euler(new Vector3(x, y, z));

		public void LookAt(Vector3 target)
		{
			var d = target - position;
			rotation = Quaternion.Euler(new Vector3(-MathF.Atan2(d.y, MathF.Sqrt(d.x * d.x + d.z * d.z)), MathF.Atan2(d.x, d.z), 0) * (180 / MathF.PI));
		}
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public Quaternion rotation => transform.rotation;
		public void MovePosition(Vector3 position) => transform.position = position;
		public void MoveRotation(Quaternion rotation) => transform.rotation = rotation;
		// A body of mass 1
		public void AddForce(Vector3 force) => velocity += force * Time.fixedDeltaTime;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
	}

	public class AudioSource : Component
	{
		public float volume = 1;
		public bool isPlaying;
		/// <summary>
		/// isPlaying stays true until Stop and needs no clip, unlike Unity, where it turns false
		/// when a non-looping clip ends.
		/// </summary>
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}

	public static class AudioListener
	{
		public static float volume = 1;
	}

	public class Collision
	{
		public GameObject gameObject;
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		internal N.Vector3 v => new N.Vector3(x, y, z);
		internal Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z) { }
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.v + b.v);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.v - b.v);
		public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.v * f);
	}

	public struct Quaternion
	{
		internal N.Quaternion q;
		internal Quaternion(N.Quaternion q) { this.q = q; }
		public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

		// Degrees, turned about z, then x, then y, as Unity does
		public static Quaternion Euler(Vector3 e)
		{
			var r = e * (MathF.PI / 180);
			return new Quaternion(N.Quaternion.CreateFromYawPitchRoll(r.y, r.x, r.z));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(N.Quaternion.Normalize(a.q * b.q));
		public static Vector3 operator *(Quaternion a, Vector3 v) => new Vector3(N.Vector3.Transform(v.v, a.q));
	}

	public enum KeyCode { A, D, Space, Escape, V }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum TextAnchor { LowerCenter }

	public struct Touch
	{
		public TouchPhase phase;
		public Vector2 position;
	}

	// Fed by the host before each frame
	public static class Input
	{
		public static HashSet<KeyCode> keys = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> previous = new HashSet<KeyCode>();
		public static List<Touch> touches = new List<Touch>();
		public static bool GetKey(KeyCode key) => keys.Contains(key);
		public static bool GetKeyDown(KeyCode key) => keys.Contains(key) && !previous.Contains(key);
		public static void Release() { keys.Clear(); previous.Clear(); }
		public static int touchCount => touches.Count;
		public static Touch GetTouch(int index) => touches[index];
	}

	public static class Screen
	{
		public static int width = 1280;
	}

	public static class Time
	{
		public static float time;
		public static float deltaTime = 0.02f;
		public static float fixedDeltaTime = 0.02f;
	}

	public static class Application
	{
		public static bool quit;

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			quit = true;
		}

		public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);

		// The renderer is not rebuilt: the screenshot is an empty placeholder file
		public static void CaptureScreenshot(string filename, int superSize)
		{
			Debug.Log("Application.CaptureScreenshot " + filename + " x" + superSize);
			File.WriteAllBytes(filename, new byte[0]);
		}
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
	}

	public static class Random
	{
		static System.Random random = new System.Random();
		public static int Range(int min, int max) => min < max ? random.Next(min, max) : min;
	}

	public class Texture
	{
		public string name;
		public byte[] bytes;
	}

	// A GET over HTTP, finished in the constructor; a failed request is done with empty text
	public class WWW
	{
		static HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		public bool isDone = true;
		public string text;
		public Texture texture;

		public WWW(string url)
		{
			var bytes = new byte[0];
			try { bytes = http.GetByteArrayAsync(url).Result; }
			catch (AggregateException e) { Debug.Log("WWW " + url + " failed: " + e.InnerException.Message); }
			text = Encoding.UTF8.GetString(bytes);
			texture = new Texture { name = url, bytes = bytes };
		}
	}
}
