// Stand-in for Unity's graphics side: textures as plain pixel arrays (y from the bottom), sprites, materials, meshes,
// renderers, particle systems, the graphics device, PNG decoding and asset bundles (a stand-in bundle is a text file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat{RGBA32}
    public enum RenderTextureFormat{ARGB32}
    public enum FilterMode{Bilinear,Point}
    public class Texture:Object
    {
        internal Color[] pixels;
        public int width{get;private set;}
        public int height{get;private set;}
        public FilterMode filterMode;
        internal void Resize(int w,int h){width=w;height=h;pixels=new Color[w*h];}
    }
    public sealed class Texture2D:Texture
    {
        public Texture2D(int width,int height,TextureFormat format,bool mipChain){Resize(width,height);}
        public void SetPixel(int x,int y,Color colour){pixels[y*width+x]=colour;}
        public Color GetPixel(int x,int y){return pixels[y*width+x];}
        public void ReadPixels(Rect source,int destX,int destY)
        {
            var from=RenderTexture.active;
            for(int y=0;y<source.height;y++)for(int x=0;x<source.width;x++)SetPixel(destX+x,destY+y,from.pixels[((int)source.y+y)*from.width+(int)source.x+x]);
        }
        /// <summary>
        /// Does nothing in this stub; Unity uploads the pixels to the GPU here, and pixels set
        /// before it are read back here without it.
        /// </summary>
        public void Apply(bool updateMipmaps,bool makeNoLongerReadable){}
    }
    public sealed class RenderTexture:Texture
    {
        public static RenderTexture active;
        public static RenderTexture GetTemporary(int width,int height,int depthBuffer,RenderTextureFormat format){var t=new RenderTexture();t.Resize(width,height);return t;}
        /// <summary>
        /// Does nothing in this stub, where Unity hands the texture back to its pool.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temporary){}
    }
    /// <summary>
    /// Copies the pixels one for one in this stub, without scaling, so a source with fewer pixels
    /// than the target throws; Unity scales and filters the source to the target's size.
    /// </summary>
    public static class Graphics{public static void Blit(Texture source,RenderTexture dest){Array.Copy(source.pixels,dest.pixels,dest.pixels.Length);}}
    public sealed class Sprite:Object
    {
        public Texture2D texture; public Rect textureRect; public float pixelsPerUnit;
        /// <summary>
        /// The pivot is ignored in this stub, unlike Unity, which keeps it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture,Rect rect,Vector2 pivot,float pixelsPerUnit){return new Sprite{texture=texture,textureRect=rect,pixelsPerUnit=pixelsPerUnit};}
    }
    public sealed class Material:Object
    {
        readonly Dictionary<string,Color> colours;
        public Texture mainTexture;
        public Material(Material source){name=source.name;mainTexture=source.mainTexture;colours=new Dictionary<string,Color>(source.colours);}
        internal Material(string name,Color colour){this.name=name;colours=new Dictionary<string,Color>{{"_Color",colour}};}
        public bool HasProperty(string property){return colours.ContainsKey(property);}
        public void SetColor(string property,Color colour){colours[property]=colour;}
        public Color color{get{return colours["_Color"];}set{SetColor("_Color",value);}}
    }
    public sealed class Mesh:Object{public Bounds bounds;}
    public sealed class MeshFilter:Component{public Mesh sharedMesh;}
    public class Renderer:Component
    {
        Material[] materials=new Material[0];
        public bool enabled=true;
        public Material[] sharedMaterials{get{return (Material[])materials.Clone();}set{materials=(Material[])value.Clone();}}
    }
    public sealed class MeshRenderer:Renderer{}
    public sealed class ParticleSystem:Component
    {
        Color colour; bool emitting=true;
        public MainModule main{get{return new MainModule{system=this};}}
        public EmissionModule emission{get{return new EmissionModule{system=this};}}
        public struct MainModule{internal ParticleSystem system; public Color startColor{get{return system.colour;}set{system.colour=value;}}}
        public struct EmissionModule{internal ParticleSystem system; public bool enabled{get{return system.emitting;}set{system.emitting=value;}}}
    }
    public class Collider:Component{}
    // Headless, as Unity is when started with -nographics; a test may set it.
    public static class SystemInfo{public static Rendering.GraphicsDeviceType graphicsDeviceType=Environment.GetCommandLineArgs().Contains("-nographics")?Rendering.GraphicsDeviceType.Null:Rendering.GraphicsDeviceType.Vulkan;}
    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D texture,byte[] data,bool markNonReadable)
        {
            ImageResult image;
            try{image=ImageResult.FromMemory(data,ColorComponents.RedGreenBlueAlpha);}catch(Exception){return false;}
            texture.Resize(image.Width,image.Height);var d=image.Data;
            for(int y=0;y<image.Height;y++)for(int x=0;x<image.Width;x++){int i=((image.Height-1-y)*image.Width+x)*4;texture.SetPixel(x,y,new Color(d[i]/255f,d[i+1]/255f,d[i+2]/255f,d[i+3]/255f));}
            return true;
        }
    }
    // A stand-in bundle is a text file, one prefab a line: its asset path, then its mesh's bounds (centre x y z, size x y z).
    public sealed class AssetBundle:Object
    {
        string[] lines;
        public static AssetBundle LoadFromFile(string path){return new AssetBundle{lines=File.ReadAllLines(path)};}
        public T LoadAsset<T>(string name) where T:Object
        {
            var line=lines.Select(l=>l.Split(' ')).FirstOrDefault(p=>p[0]==name);if(line==null)return null;
            var v=line.Skip(1).Select(s=>float.Parse(s,CultureInfo.InvariantCulture)).ToArray();var go=new GameObject(Path.GetFileNameWithoutExtension(name));
            go.AddComponent<MeshFilter>().sharedMesh=new Mesh{name=go.name,bounds=new Bounds(new Vector3(v[0],v[1],v[2]),new Vector3(v[3],v[4],v[5]))};
            go.AddComponent<MeshRenderer>().sharedMaterials=new[]{new Material(go.name,Color.white){mainTexture=new Texture2D(1,1,TextureFormat.RGBA32,false){name=go.name}}};
            return go as T;
        }
    }
}
namespace UnityEngine.Rendering{public enum GraphicsDeviceType{Null,Vulkan}}
