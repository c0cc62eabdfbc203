// Stand-in for the Unity engine's objects: Object, GameObject, Component, Behaviour,
// MonoBehaviour and Transform. A game object is either live in the scene or an asset (a prefab),
// which is kept out of it: no messages, not found, not hit by rays.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        string objectName = string.Empty;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public static Object Instantiate(Object original) => Engine.Instantiate(original, null, null);

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Instantiate(original, null, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Engine.Instantiate(original, position, rotation);

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            go.keep = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in Engine.Find(type))
                return o;
            return null;
        }

        /// <summary>The array is of the asked type, so that it can be cast to it.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>(Engine.Find(type));
            Object[] result = (Object[])Array.CreateInstance(type, found.Count);
            found.CopyTo(result);
            return result;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset, keep;
        internal readonly int id;
        static int nextId;

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Transform transform { get; }

        /// <summary>A live object in the scene.</summary>
        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool isAsset)
        {
            this.name = name;
            this.isAsset = isAsset;
            id = nextId++;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            if (!isAsset)
                Engine.objects.Add(this);
        }

        /// <summary>Adds an engine component by its type name, such as "Rigidbody".</summary>
        public Component AddComponent(string className) =>
            AddComponent(typeof(Object).Assembly.GetType("UnityEngine." + className, true));

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
                Engine.Awake(mb);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));

        public Component[] GetComponents(Type type) =>
            components.FindAll(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        /// <summary>Calls the method of that name, of any visibility, on every script of the object.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (c.destroyed || !(c is MonoBehaviour))
                    continue;
                MethodInfo m = Engine.FindMethod(c.GetType(), methodName);
                if (m == null)
                    continue;
                received = true;
                Engine.Invoke(m, c, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver on {name}");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public Renderer renderer => gameObject.GetComponent<Renderer>();
        public AudioSource audio => gameObject.GetComponent<AudioSource>();

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        /// <summary>The copy that Instantiate puts on a new object: an engine component keeps its state.</summary>
        internal virtual Component CopyTo(GameObject go)
        {
            Component c = (Component)MemberwiseClone();
            c.gameObject = go;
            return c;
        }
    }

    public class Behaviour : Component { }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal int readyFrame;
        internal double readyTime;
        internal WWW request;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        /// <summary>Runs a routine, of this or another script, as this behaviour's coroutine.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, routine.GetType().Name);

        /// <summary>Runs the named method, of any visibility, up to its first yield at once.</summary>
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Engine.FindMethod(GetType(), methodName);
            if (m == null)
            {
                Debug.LogError($"Coroutine '{methodName}' couldn't be started!");
                return null;
            }
            IEnumerator routine = (IEnumerator)Engine.Invoke(m, this, value);
            return Engine.StartCoroutine(this, routine, methodName);
        }

        /// <summary>A script's copy is a new script with the public fields of the original.</summary>
        internal override Component CopyTo(GameObject go)
        {
            Component c = (Component)Activator.CreateInstance(GetType(), true);
            for (Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    f.SetValue(c, f.GetValue(this));
            c.gameObject = go;
            return c;
        }
    }

    public class Transform : Component
    {
        Vector3 worldPosition;
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>Moving an object moves its children with it.</summary>
        public Vector3 position
        {
            get => worldPosition;
            set
            {
                Vector3 delta = value - worldPosition;
                worldPosition = value;
                foreach (Transform child in children)
                    child.position += delta;
            }
        }

        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        /// <summary>Turns about the object's own axes, by degrees.</summary>
        public void Rotate(float xAngle, float yAngle, float zAngle) => rotation = rotation * Quaternion.Euler(xAngle, yAngle, zAngle);

        public void Rotate(Vector3 eulerAngles) => Rotate(eulerAngles.x, eulerAngles.y, eulerAngles.z);
    }
}
