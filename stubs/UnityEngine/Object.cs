// Stand-in for the Unity engine's object model: objects, game objects, components, transforms, waking (Awake) and cloning.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName; bool destroyed;
        public virtual string name{get{return objectName;}set{objectName=value;}}
        public static implicit operator bool(Object o){return o!=null&&!o.destroyed;}
        /// <summary>
        /// The flag is set at once in this stub, so the object tests false straight after the call,
        /// while Unity destroys at the end of the frame; the components of a destroyed GameObject
        /// are not flagged here.
        /// </summary>
        public static void Destroy(Object o){if(o!=null)o.destroyed=true;}
        /// <summary>
        /// Does nothing in this stub; Unity moves the object out of the scene so that it survives a
        /// scene load.
        /// </summary>
        public static void DontDestroyOnLoad(Object o){}
        /// <summary>
        /// Only a GameObject can be cloned in this stub; a component original fails the cast, where
        /// Unity clones its GameObject. The local transform is copied whatever worldPositionStays
        /// says.
        /// </summary>
        public static T Instantiate<T>(T original,Transform parent,bool worldPositionStays) where T:Object{return (T)(Object)((GameObject)(Object)original).Clone(parent);}
        /// <summary>
        /// A shallow copy, so reference-type fields stay shared with the original, unlike Unity,
        /// which copies serialized data.
        /// </summary>
        internal static Component Copy(Component c){return (Component)c.MemberwiseClone();}
    }
    public class ScriptableObject:Object{public static T CreateInstance<T>() where T:ScriptableObject,new(){return new T();}}
    public sealed class GameObject:Object
    {
        readonly List<Component> components=new List<Component>();
        public readonly Transform transform;
        public bool activeSelf{get;private set;}
        public bool activeInHierarchy{get{return activeSelf&&(transform.parent==null||transform.parent.gameObject.activeInHierarchy);}}
        public GameObject(string name=""){this.name=name;activeSelf=true;transform=Attach(new Transform());}
        public void SetActive(bool value){activeSelf=value;Wake();}
        public T AddComponent<T>() where T:Component,new(){var c=Attach(new T());Wake();return c;}
        T Attach<T>(T c) where T:Component{c.gameObject=this;components.Add(c);return c;}
        public T GetComponent<T>(){return components.OfType<T>().FirstOrDefault();}
        public T[] GetComponentsInChildren<T>(bool includeInactive=false)
        {
            return components.OfType<T>().Concat(transform.children.Where(t=>includeInactive||t.gameObject.activeSelf).SelectMany(t=>t.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }
        public T GetComponentInChildren<T>(){return GetComponentsInChildren<T>().FirstOrDefault();}
        // Unity calls each component's Awake once, when its object is first active in the hierarchy; an exception there is logged.
        void Wake()
        {
            if(!activeInHierarchy)return;
            foreach(var c in components.Where(c=>!c.awoken).ToList())
            {
                c.awoken=true;
                try{c.GetType().GetMethod("Awake",BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic)?.Invoke(c,null);}catch(TargetInvocationException e){Console.WriteLine(e.InnerException);}
            }
            foreach(var t in transform.children.ToList())t.gameObject.Wake();
        }
        internal GameObject Clone(Transform parent)
        {
            var g=new GameObject(name){activeSelf=false};g.transform.parent=parent;
            g.transform.localPosition=transform.localPosition;g.transform.localRotation=transform.localRotation;g.transform.localScale=transform.localScale;
            foreach(var c in components.Skip(1)){var k=g.Attach(Copy(c));k.awoken=false;}
            foreach(var t in transform.children)t.gameObject.Clone(g.transform);
            g.activeSelf=activeSelf;g.Wake();return g;
        }
    }
    public class Component:Object
    {
        internal bool awoken;
        public GameObject gameObject{get;internal set;}
        public Transform transform{get{return gameObject.transform;}}
        public override string name{get{return gameObject.name;}set{gameObject.name=value;}}
        public T GetComponent<T>(){return gameObject.GetComponent<T>();}
        public T[] GetComponentsInChildren<T>(bool includeInactive=false){return gameObject.GetComponentsInChildren<T>(includeInactive);}
        public T GetComponentInChildren<T>(){return gameObject.GetComponentInChildren<T>();}
    }
    public class MonoBehaviour:Component{}
    public sealed class Transform:Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children=new List<Transform>();
        public Vector3 localPosition,localScale=Vector3.one; public Quaternion localRotation=Quaternion.identity;
        public Transform parent{get{return parentTransform;}set{parentTransform?.children.Remove(this);parentTransform=value;value?.children.Add(this);}}
        public Vector3 lossyScale{get{return parent==null?localScale:Vector3.Scale(parent.lossyScale,localScale);}}
        public Quaternion rotation{get{return parent==null?localRotation:parent.rotation*localRotation;}set{localRotation=parent==null?value:Quaternion.Inverse(parent.rotation)*value;}}
        public Vector3 position
        {
            get{return parent==null?localPosition:parent.position+parent.rotation*Vector3.Scale(parent.lossyScale,localPosition);}
            set{var s=parent==null?Vector3.one:parent.lossyScale;var p=parent==null?value:Quaternion.Inverse(parent.rotation)*(value-parent.position);localPosition=new Vector3(p.x/s.x,p.y/s.y,p.z/s.z);}
        }
    }
}
