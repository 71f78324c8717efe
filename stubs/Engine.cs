// Stand-in for the Unity engine (namespace UnityEngine): only the members that the game's scripts and its start
// call, behaving as the engine does. Engine, at the end, is the small driver that does the engine's player loop for
// the start and the tests. No renderer, audio device or touch screen: nothing is drawn or played.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, which overloads == so that a destroyed object compares equal to null, a
	/// destroyed object here stays non-null.
	/// </summary>
	public class Object
	{
		public virtual string name { get; set; }
		internal bool destroyed;

		public static Object Instantiate(Object original)
		{
			// Only a GameObject can be copied here; Unity also copies a component together with
			// its object and returns the copied component.
			GameObject source = (GameObject)original;
			return Engine.Copy(source, source.transform.position, source.transform.rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Engine.Copy((GameObject)original, position, rotation);
		}

		public static void Destroy(Object obj)
		{
			// Unity also destroys single components and defers destruction to the end of the
			// frame; here only GameObjects are accepted, and they are marked at once.
			Engine.Destroy((GameObject)obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			((GameObject)target).kept = true;
		}

		internal Object CloneMembers()
		{
			return (Object)MemberwiseClone();
		}
	}

	public class GameObject : Object
	{
		public readonly Transform transform;
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true, kept, inScene;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			Engine.Register(this);
		}

		public bool activeSelf { get { return active; } }

		internal bool activeInHierarchy
		{
			get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public T GetComponent<T>() where T : class
		{
			foreach (Component component in components) {
				if (component is T found) return found;
			}
			return null;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { gameObject = this };
			components.Add(component);
			if (component is MonoBehaviour behaviour && activeInHierarchy) Engine.Enable(behaviour);
			return component;
		}

		public void SetActive(bool value)
		{
			Engine.ChangeActive(this, () => active = value);
		}

		public void SetActiveRecursively(bool value)
		{
			Engine.ChangeActive(this, () => Engine.Tree(this).ForEach(g => g.active = value));
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() where T : class
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Transform : Component
	{
		Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion rotation;

		public Vector3 position
		{
			// Only positions are added here; Unity also applies the parent's rotation and scale.
			get { return _parent == null ? localPosition : _parent.position + localPosition; }
			set { localPosition = _parent == null ? value : value - _parent.position; }
		}

		/// <summary>Setting the parent keeps the world position.</summary>
		public Transform parent
		{
			get { return _parent; }
			set
			{
				Vector3 world = position;
				_parent?.children.Remove(this);
				_parent = value;
				value?.children.Add(this);
				position = world;
			}
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public void Rotate(Vector3 eulers)
		{
			// Euler angles are added here component by component, whereas Unity composes the
			// rotations.
			rotation.eulerAngles = rotation.eulerAngles + eulers;
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.Run(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			routine.stopped = true;
		}

		public void StopAllCoroutines()
		{
			Engine.StopAll(this);
		}
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool stopped;
		internal int frame;
		internal double resumeAt;
	}

	public sealed class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame
	{
	}

	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// Exact comparison here; Unity's Vector2 equality treats nearly equal vectors as equal.
		/// </summary>
		public static bool operator ==(Vector2 a, Vector2 b) { return a.x == b.x && a.y == b.y; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
		public override bool Equals(object other) { return other is Vector2 v && v == this; }
		public override int GetHashCode() { return x.GetHashCode() * 397 ^ y.GetHashCode(); }
		public override string ToString() { return "(" + x + ", " + y + ")"; }
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			return new Vector3(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t), Mathf.Lerp(a.z, b.z, t));
		}
	}

	/// <summary>Plain: holds the Euler angles that Rotate adds up.</summary>
	public struct Quaternion
	{
		public Vector3 eulerAngles;
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public class Material : Object
	{
		public Color color;

		public Material()
		{
		}

		public Material(Material source)
		{
			name = source.name;
			color = source.color;
		}
	}

	public class MeshRenderer : Component
	{
		Material _material;
		bool _own;

		/// <summary>The first read gives the renderer a copy of its own, so changing it changes no other renderer.</summary>
		public Material material
		{
			get
			{
				if (!_own) {
					_material = new Material(_material);
					_own = true;
				}
				return _material;
			}
			set
			{
				_material = value;
				_own = false;
			}
		}
	}

	public class Camera : Component
	{
		public float orthographicSize;
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight }

	public static class Screen
	{
		public static ScreenOrientation orientation = ScreenOrientation.Portrait;
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Component
	{
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			// No audio device here: nothing is played.
		}
	}

	public struct Keyframe
	{
		public float time, value;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
		}
	}

	public class AnimationCurve
	{
		readonly Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		/// <summary>Linear between keys, held at the ends.</summary>
		public float Evaluate(float time)
		{
			// Unity gives keys made from a time and a value zero tangents, so its curve eases in
			// and out; this stub interpolates linearly.
			for (int i = 1; i < keys.Length; i++) {
				if (time <= keys[i].time) {
					return Mathf.Lerp(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
				}
			}
			return keys[keys.Length - 1].value;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute
	{
	}

	public static class Random
	{
		static readonly System.Random generator = new System.Random();

		/// <summary>The maximum is excluded.</summary>
		public static int Range(int min, int max)
		{
			return generator.Next(min, max);
		}
	}

	public static class Mathf
	{
		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Math.Clamp(t, 0f, 1f);
		}
	}

	public static class Debug
	{
		/// <summary>The engine's console: standard error, so that the game's own view stays apart.</summary>
		public static void Log(object message)
		{
			Console.Error.WriteLine(message);
		}
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Values live only in memory and are lost when the process ends; Unity saves them to disk.
		/// </summary>
		static readonly Dictionary<string, int> values = new Dictionary<string, int>();

		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static int GetInt(string key) { return values.TryGetValue(key, out int value) ? value : 0; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static void DeleteAll() { values.Clear(); }
	}

	public static class Time
	{
		public static float deltaTime;
	}

	public enum KeyCode { UpArrow, RightArrow, LeftArrow }

	public static class Input
	{
		public static bool GetKeyDown(KeyCode key)
		{
			return Engine.keys.Contains(key);
		}
	}

	public static class Application
	{
		/// <summary>The scene is loaded again at the end of this frame.</summary>
		public static void LoadLevel(int index)
		{
			Engine.pendingLevel = index;
		}

		public static int loadedLevel { get { return Engine.level; } }
	}

	/// <summary>
	/// The engine's player loop for the start and the tests: scene builders, loading a scene, stepping frames, a key
	/// pressed for the next frame, and the device's pause and resume.
	/// </summary>
	public static class Engine
	{
		static readonly List<Action> scenes = new List<Action>();
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		static List<GameObject> loading;
		static bool playing;
		static int frame;
		static double time;
		internal static int level, pendingLevel = -1;

		/// <summary>Objects made before the first scene loads are assets: they neither awake nor update.</summary>
		public static void RegisterScene(Action build)
		{
			scenes.Add(build);
		}

		/// <summary>Destroys every object that DontDestroyOnLoad does not keep, builds the scene, then awakes it.</summary>
		public static void LoadScene(int index)
		{
			playing = true;
			foreach (GameObject g in objects.ToArray()) {
				if (g.transform.parent == null && !g.kept) Destroy(g);
			}
			objects.RemoveAll(g => g.destroyed);
			level = index;
			loading = new List<GameObject>();
			scenes[index]();
			List<GameObject> built = loading;
			loading = null;
			foreach (GameObject g in built) {
				if (g.activeInHierarchy) ForBehaviours(g, Enable);
			}
		}

		/// <summary>Plays frames of the given length: Start, Update, coroutines, end of frame, a pending load.</summary>
		public static void Step(float frameLength, int frames = 1)
		{
			for (int n = 0; n < frames; n++) {
				frame++;
				time += frameLength;
				Time.deltaTime = frameLength;
				keys.Clear();
				keys.UnionWith(pressed);
				pressed.Clear();
				objects.RemoveAll(g => g.destroyed);
				GameObject[] now = objects.ToArray();
				foreach (GameObject g in now) {
					ForBehaviours(g, b => {
						if (b.awoken && !b.started && g.activeInHierarchy && !g.destroyed) {
							b.started = true;
							Send(b, "Start");
						}
					});
				}
				foreach (GameObject g in now) {
					ForBehaviours(g, b => {
						if (b.started && g.activeInHierarchy && !g.destroyed) Send(b, "Update");
					});
				}
				Resume(c => c.frame < frame && (!(c.routine.Current is WaitForSeconds) || time >= c.resumeAt - 1e-6)
					&& !(c.routine.Current is WaitForEndOfFrame));
				Resume(c => c.routine.Current is WaitForEndOfFrame);
				if (pendingLevel >= 0) {
					int index = pendingLevel;
					pendingLevel = -1;
					LoadScene(index);
				}
			}
		}

		/// <summary>A key pressed down for the next frame.</summary>
		public static void Press(KeyCode key)
		{
			pressed.Add(key);
		}

		/// <summary>The device pauses (true) or resumes (false) the application.</summary>
		public static void Pause(bool paused)
		{
			foreach (GameObject g in objects.ToArray()) {
				if (g.activeInHierarchy && !g.destroyed) ForBehaviours(g, b => Send(b, "OnApplicationPause", paused));
			}
		}

		internal static void Register(GameObject g)
		{
			if (!playing) return;
			g.inScene = true;
			objects.Add(g);
			loading?.Add(g);
		}

		internal static void Enable(MonoBehaviour b)
		{
			if (!b.gameObject.inScene || loading != null) return;
			if (!b.awoken) {
				b.awoken = true;
				Send(b, "Awake");
			}
			Send(b, "OnEnable");
		}

		internal static void ChangeActive(GameObject root, Action change)
		{
			List<GameObject> tree = Tree(root);
			List<bool> was = tree.ConvertAll(g => g.activeInHierarchy);
			change();
			for (int i = 0; i < tree.Count; i++) {
				if (tree[i].activeInHierarchy == was[i]) continue;
				if (was[i]) {
					ForBehaviours(tree[i], b => {
						if (!b.awoken) return;
						StopAll(b);
						Send(b, "OnDisable");
					});
				} else {
					ForBehaviours(tree[i], Enable);
				}
			}
		}

		internal static List<GameObject> Tree(GameObject root)
		{
			List<GameObject> tree = new List<GameObject> { root };
			for (int i = 0; i < tree.Count; i++) {
				foreach (Transform child in tree[i].transform.children) tree.Add(child.gameObject);
			}
			return tree;
		}

		internal static void Destroy(GameObject root)
		{
			// Unity sends OnDisable and OnDestroy to a destroyed object's behaviours; here neither
			// is sent.
			foreach (GameObject g in Tree(root)) {
				g.destroyed = true;
				ForBehaviours(g, StopAll);
			}
			root.transform.parent?.children.Remove(root.transform);
		}

		/// <summary>Copies an object with its components and children; a field that points inside the original
		/// points to the copy. The copy awakes at once.</summary>
		internal static GameObject Copy(GameObject original, Vector3 position, Quaternion rotation)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = Clone(original, map);
			copy.name = original.name + "(Clone)";
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			foreach (Object copied in map.Values) {
				for (Type type = copied.GetType(); copied is MonoBehaviour && type != typeof(MonoBehaviour); type = type.BaseType) {
					foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (field.GetValue(copied) is Object target && map.TryGetValue(target, out Object inCopy)) field.SetValue(copied, inCopy);
					}
				}
			}
			foreach (GameObject g in Tree(copy)) {
				if (g.activeInHierarchy) ForBehaviours(g, Enable);
			}
			return copy;
		}

		static GameObject Clone(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name) { active = source.active };
			copy.transform.rotation = source.transform.rotation;
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (Component component in source.components) {
				// The clone is shallow, so a list or array field is shared between the original
				// and its copy; Unity's Instantiate gives the copy its own serialized lists and
				// arrays.
				Component clone = (Component)component.CloneMembers();
				clone.gameObject = copy;
				if (clone is MonoBehaviour b) b.awoken = b.started = false;
				copy.components.Add(clone);
				map[component] = clone;
			}
			foreach (Transform child in source.transform.children) {
				Transform childCopy = Clone(child.gameObject, map).transform;
				childCopy.parent = copy.transform;
				childCopy.localPosition = child.localPosition;
			}
			return copy;
		}

		internal static Coroutine Run(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine { owner = owner, routine = routine };
			routines.Add(coroutine);
			Advance(coroutine);
			return coroutine;
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in routines) {
				if (c.owner == owner) c.stopped = true;
			}
		}

		static void Advance(Coroutine c)
		{
			if (!c.routine.MoveNext()) {
				c.stopped = true;
				return;
			}
			c.frame = frame;
			if (c.routine.Current is WaitForSeconds wait) c.resumeAt = time + wait.seconds;
		}

		static void Resume(Predicate<Coroutine> due)
		{
			routines.RemoveAll(c => c.stopped);
			foreach (Coroutine c in routines.ToArray()) {
				if (!c.stopped && due(c)) Advance(c);
			}
		}

		static void ForBehaviours(GameObject g, Action<MonoBehaviour> action)
		{
			for (int i = 0; i < g.components.Count; i++) {
				if (g.components[i] is MonoBehaviour b) action(b);
			}
		}

		static void Send(MonoBehaviour b, string message, params object[] args)
		{
			(Type, string) key = (b.GetType(), message);
			if (!messages.TryGetValue(key, out MethodInfo method)) {
				method = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				messages[key] = method;
			}
			method?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args.Length == 0 ? null : args, null);
		}
	}
}
