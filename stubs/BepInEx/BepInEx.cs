// Stand-in for BepInEx, the mod loader: the plug-in attribute and base class, its config file and its log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public readonly string GUID, Name, Version;
        public BepInPlugin(string guid,string name,string version){GUID=guid;Name=name;Version=version;}
    }
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public ConfigFile Config{get;}
        protected ManualLogSource Logger{get;}
        protected BaseUnityPlugin()
        {
            var info=GetType().GetCustomAttribute<BepInPlugin>();
            Logger=new ManualLogSource(info.Name);Config=new ConfigFile(Path.Combine(AppContext.BaseDirectory,"BepInEx","config",info.GUID+".cfg"));
        }
    }
}
namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        readonly string name;
        public ManualLogSource(string name){this.name=name;}
        void Log(string level,object data){Console.WriteLine("["+level.PadRight(7)+":"+name+"] "+data);}
        public void LogInfo(object data){Log("Info",data);}
        public void LogWarning(object data){Log("Warning",data);}
        public void LogError(object data){Log("Error",data);}
    }
}
namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        readonly string path;
        readonly Dictionary<string,string> saved=new Dictionary<string,string>();
        readonly List<(string section,string key,ConfigDescription description,object defaultValue,Func<object> value)> entries=new List<(string,string,ConfigDescription,object,Func<object>)>();
        public ConfigFile(string path)
        {
            this.path=path;string section="";
            if(File.Exists(path))foreach(var line in File.ReadAllLines(path).Select(l=>l.Trim()))
                if(line.StartsWith("["))section=line.Trim('[',']');else if(!line.StartsWith("#")&&line.Contains('='))saved[section+"."+line.Split('=')[0].Trim()]=line.Substring(line.IndexOf('=')+1).Trim();
        }
        public ConfigEntry<T> Bind<T>(string section,string key,T defaultValue,string description){return Bind(section,key,defaultValue,new ConfigDescription(description));}
        public ConfigEntry<T> Bind<T>(string section,string key,T defaultValue,ConfigDescription description)
        {
            var entry=new ConfigEntry<T>(description.AcceptableValues){Value=defaultValue};string text;
            if(saved.TryGetValue(section+"."+key,out text))try{entry.Value=(T)Convert.ChangeType(text,typeof(T),CultureInfo.InvariantCulture);}catch(FormatException){}
            // Binding the same section and key a second time adds a second entry in this stub, so
            // the key is written twice, while BepInEx hands back the entry it already holds for
            // that section and key.
            entries.Add((section,key,description,defaultValue,()=>entry.Value));Save();return entry;
        }
        static string Text(object value){return Convert.ToString(value,CultureInfo.InvariantCulture);}
        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path,entries.GroupBy(e=>e.section).SelectMany(g=>new[]{"["+g.Key+"]",""}.Concat(g.SelectMany(e=>new[]{"## "+e.description.Description,"# Default value: "+Text(e.defaultValue),
                e.description.AcceptableValues==null?null:"# Acceptable value range: "+e.description.AcceptableValues,e.key+" = "+Text(e.value()),""}.Where(l=>l!=null)))));
        }
    }
    public sealed class ConfigDescription
    {
        public readonly string Description; public readonly AcceptableValueBase AcceptableValues;
        public ConfigDescription(string description,AcceptableValueBase acceptableValues=null){Description=description;AcceptableValues=acceptableValues;}
    }
    public abstract class AcceptableValueBase{public abstract object Clamp(object value);}
    public sealed class AcceptableValueRange<T>:AcceptableValueBase where T:IComparable
    {
        readonly T min,max;
        public AcceptableValueRange(T minValue,T maxValue){min=minValue;max=maxValue;}
        public override object Clamp(object value){return min.CompareTo(value)>0?min:max.CompareTo(value)<0?max:value;}
        public override string ToString(){return string.Format(CultureInfo.InvariantCulture,"From {0} to {1}",min,max);}
    }
    public sealed class ConfigEntry<T>
    {
        readonly AcceptableValueBase range; T value;
        internal ConfigEntry(AcceptableValueBase range){this.range=range;}
        /// <summary>
        /// Setting Value after Bind does not rewrite the file in this stub; BepInEx saves on each
        /// change while SaveOnConfigSet is on, as it is by default.
        /// </summary>
        public T Value{get{return value;}set{this.value=range==null?value:(T)range.Clamp(value);}}
    }
}
