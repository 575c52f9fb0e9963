// Stand-in for the game's native content (the Ooze Bomb with its projectile and explosion, the ingredients, its recipe at
// a crafting station, the impact effects) and its start-up order: the main menu's ObjectDB wakes, then ZNetScene, then
// the world's ObjectDB, which copies the main menu's.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class NativeGame
{
    static readonly string[] Ingredients={"BlobVial","Bloodbag","Crystal","Stone","IronScrap","FreezeGland","Resin","ElderBark","Ooze","Entrails"};
    static readonly string[] Effects={"vfx_oozebomb_explode","sfx_oozebomb_explode","fx_crystal_destruction","sfx_bomblava_rocks","vfx_BombBlob_explode_frost","sfx_ice_destroyed","vfx_BombBlob_explode_tar","vfx_BombBlob_explode_poison"};
    public static readonly Color OozeGreen=new Color(.3f,.8f,.2f);
    public static ObjectDB MainMenu;
    // Starts the game without the prefab named `without` and with `extra` among the network prefabs; returns the world's ObjectDB.
    public static ObjectDB StartUp(string without=null,GameObject extra=null)
    {
        ObjectDB.instance=null;ZNetScene.instance=null;
        var root=new GameObject("_NativePrefabs");root.SetActive(false);
        GameObject Make(string name,Transform parent){var g=new GameObject(name);g.transform.parent=parent;return g;}
        GameObject Prefab(string name){return Make(name,root.transform);}
        GameObject Model(GameObject g){var m=Make("model",g.transform);m.AddComponent<MeshFilter>().sharedMesh=new Mesh{name=g.name,bounds=new Bounds(new Vector3(0,.15f,0),new Vector3(.2f,.3f,.2f))};m.AddComponent<MeshRenderer>().sharedMaterials=new[]{new Material(g.name,OozeGreen)};return g;}
        var sheet=new Texture2D(256,256,TextureFormat.RGBA32,false){name="IconSheet"};
        for(int y=0;y<256;y++)for(int x=0;x<256;x++)sheet.SetPixel(x,y,new Color(x/255f,y/255f,.5f));
        ItemDrop Item(GameObject g)
        {
            var item=g.AddComponent<ItemDrop>();item.m_itemData.m_dropPrefab=g;item.m_itemData.m_shared.m_name="$item_"+g.name.ToLowerInvariant();
            item.m_itemData.m_shared.m_icons=new[]{Sprite.Create(sheet,new Rect(g.name=="BombOoze"?128:0,128,128,128),new Vector2(.5f,.5f),100)};return item;
        }
        var effects=Effects.Select(Prefab).ToList();
        var explosion=Model(Prefab("oozebomb_explosion"));var aoe=explosion.AddComponent<Aoe>();aoe.m_damage.m_poison=40;aoe.m_radius=4;aoe.m_ttl=4;aoe.m_hitInterval=1;aoe.m_dodgeable=true;
        var particles=explosion.AddComponent<ParticleSystem>().main;particles.startColor=OozeGreen;
        var projectile=Model(Prefab("oozebomb_projectile")).AddComponent<Projectile>();projectile.m_spawnOnHit=explosion;projectile.m_gravity=5;projectile.m_damage.m_blunt=10;projectile.m_aoe=2;
        projectile.m_hitEffects=new EffectList{m_effectPrefabs=effects.Take(2).Select(e=>new EffectList.EffectData{m_prefab=e}).ToArray()};
        var bomb=Item(Model(Prefab("BombOoze")));var shared=bomb.m_itemData.m_shared;shared.m_maxStackSize=20;shared.m_damages.m_poison=40;
        shared.m_attack=new Attack{m_attackProjectile=projectile.gameObject,m_projectileVel=30,m_projectileVelMin=2,m_launchAngle=-10,m_projectileAccuracy=2,m_projectileAccuracyMin=20,m_attackStamina=5};
        var recipe=ScriptableObject.CreateInstance<Recipe>();recipe.name="Recipe_BombOoze";recipe.m_item=bomb;
        recipe.m_craftingStation=Prefab("piece_workbench").AddComponent<CraftingStation>();recipe.m_craftingStation.m_name="$piece_workbench";
        var all=new List<GameObject>{bomb.gameObject,projectile.gameObject,explosion,recipe.m_craftingStation.gameObject};
        all.AddRange(Ingredients.Select(n=>Item(Prefab(n)).gameObject));all.AddRange(effects);
        all.RemoveAll(g=>g.name==without);if(extra)all.Add(extra);
        MainMenu=Wake<ObjectDB>("_MainMenu",db=>{db.m_items.AddRange(all.Where(g=>g.GetComponent<ItemDrop>()));db.m_recipes.Add(recipe);});
        Wake<ZNetScene>("_ZNetScene",scene=>scene.m_prefabs.AddRange(all));
        var world=Wake<ObjectDB>("_GameMain",db=>{});
        try{world.CopyOtherDB(MainMenu);}catch(Exception e){Console.WriteLine(e);}// The engine logs what a script throws.
        return world;
    }
    static T Wake<T>(string name,Action<T> fill) where T:Component,new(){var g=new GameObject(name);g.SetActive(false);var c=g.AddComponent<T>();fill(c);g.SetActive(true);return c;}
}
