// Stand-in for Unity's maths types: vectors, rotations, colours, rectangles and bounds.
using System;

namespace UnityEngine
{
    public struct Vector2{public float x,y; public Vector2(float x,float y){this.x=x;this.y=y;}}
    public struct Vector3
    {
        public float x,y,z;
        public Vector3(float x,float y,float z){this.x=x;this.y=y;this.z=z;}
        public static Vector3 zero{get{return new Vector3(0,0,0);}}
        public static Vector3 one{get{return new Vector3(1,1,1);}}
        public static Vector3 Scale(Vector3 a,Vector3 b){return new Vector3(a.x*b.x,a.y*b.y,a.z*b.z);}
        public static Vector3 operator+(Vector3 a,Vector3 b){return new Vector3(a.x+b.x,a.y+b.y,a.z+b.z);}
        public static Vector3 operator-(Vector3 a,Vector3 b){return new Vector3(a.x-b.x,a.y-b.y,a.z-b.z);}
        public static Vector3 operator*(Vector3 a,float d){return new Vector3(a.x*d,a.y*d,a.z*d);}
    }
    public struct Quaternion
    {
        public float x,y,z,w;
        public Quaternion(float x,float y,float z,float w){this.x=x;this.y=y;this.z=z;this.w=w;}
        public static Quaternion identity{get{return new Quaternion(0,0,0,1);}}
        public static Quaternion Inverse(Quaternion q){return new Quaternion(-q.x,-q.y,-q.z,q.w);}
        public static Quaternion operator*(Quaternion a,Quaternion b)
        {
            return new Quaternion(a.w*b.x+a.x*b.w+a.y*b.z-a.z*b.y,a.w*b.y+a.y*b.w+a.z*b.x-a.x*b.z,a.w*b.z+a.z*b.w+a.x*b.y-a.y*b.x,a.w*b.w-a.x*b.x-a.y*b.y-a.z*b.z);
        }
        public static Vector3 operator*(Quaternion q,Vector3 v){var r=q*new Quaternion(v.x,v.y,v.z,0)*Inverse(q);return new Vector3(r.x,r.y,r.z);}
    }
    public struct Color
    {
        public float r,g,b,a;
        public Color(float r,float g,float b,float a=1f){this.r=r;this.g=g;this.b=b;this.a=a;}
        public static Color black{get{return new Color(0,0,0);}}
        public static Color white{get{return new Color(1,1,1);}}
    }
    public struct Rect
    {
        public float x,y,width,height;
        public Rect(float x,float y,float width,float height){this.x=x;this.y=y;this.width=width;this.height=height;}
    }
    public struct Bounds
    {
        public Vector3 center,size;
        public Bounds(Vector3 center,Vector3 size){this.center=center;this.size=size;}
        public Vector3 min{get{return center-size*.5f;}}
    }
    public static class Mathf
    {
        public static int Max(int a,int b){return Math.Max(a,b);}
        public static int Min(int a,int b){return Math.Min(a,b);}
    }
}
