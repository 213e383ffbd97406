// Stand-in for the Unity engine's scene objects: game objects, components and the behaviours
// the scripts derive from. AddComponent runs Awake, as Unity does.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Only a null reference gives false here; in Unity a destroyed object also tests false.
        /// </summary>
        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null);
        }

        // Nothing is unloaded here, so every object already lives for the whole run.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> mComponents = new List<Component>();

        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = attach(new Transform());
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = attach(new T());
            // Only Awake is called here, while Unity also calls OnEnable on a component it adds.
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in mComponents)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default;
        }

        private T attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            mComponents.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.childCount; i++)
            {
                found = transform.GetChild(i).GetComponentInChildren<T>();
            }
            return found;
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        private Transform mParent;
        private readonly List<Transform> mChildren = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        // Re-parenting keeps the local values.
        public Transform parent
        {
            get { return mParent; }
            // Unity instead keeps the world position, rotation and scale when parent is set and
            // changes the local values.
            set
            {
                mParent?.mChildren.Remove(this);
                mParent = value;
                mParent?.mChildren.Add(this);
            }
        }

        public int childCount { get { return mChildren.Count; } }

        public Transform GetChild(int index)
        {
            return mChildren[index];
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return mParent == null ? local : mParent.localToWorldMatrix * local;
            }
        }

        public Quaternion rotation
        {
            get { return mParent == null ? localRotation : mParent.rotation * localRotation; }
        }

        public Vector3 right { get { return rotation * new Vector3(1, 0, 0); } }
        public Vector3 up { get { return rotation * new Vector3(0, 1, 0); } }
        public Vector3 forward { get { return rotation * new Vector3(0, 0, 1); } }
    }

    public class Camera : Behaviour
    {
        private static readonly List<Camera> sCameras = new List<Camera>();

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;

        public Camera()
        {
            sCameras.Add(this);
        }

        // The first camera on an object tagged MainCamera.
        public static Camera main
        {
            get { return sCameras.Find(camera => camera.gameObject.tag == "MainCamera"); }
        }
    }

    public class AnimationClip : Object
    {
        public float frameRate = 30f;
    }

    public class AnimationState
    {
        public string name;
        public float length;
        public float time;
        public AnimationClip clip;
    }

    public class Animation : Behaviour, IEnumerable
    {
        /// <summary>
        /// Nothing in this stub adds states, so lookups give null and enumeration is empty; in
        /// Unity the states come from the component's clips.
        /// </summary>
        private readonly List<AnimationState> mStates = new List<AnimationState>();

        public AnimationState this[string name]
        {
            get { return mStates.Find(state => state.name == name); }
        }

        public IEnumerator GetEnumerator()
        {
            return mStates.GetEnumerator();
        }
    }
}
