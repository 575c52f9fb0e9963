// Stand-in for Valheim's game types that the mod reads and patches: items, attacks, recipes, projectiles, blasts,
// characters, item stands, the object database and the network prefab table. No physics, rendering or networking.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class StableHash
{
    // Deterministic across runs and machines, unlike string.GetHashCode (FNV-1a).
    public static int GetStableHashCode(this string text){unchecked{int hash=(int)2166136261;foreach(var c in text)hash=(hash^c)*16777619;return hash;}}
}
public class HitData{public struct DamageTypes{public float m_blunt,m_pierce,m_frost,m_poison;}}
public class StatusEffect:ScriptableObject{public string m_name,m_tooltip; public float m_ttl; public Sprite m_icon;}
public class SE_Stats:StatusEffect{public float m_speedModifier;}
public class Attack
{
    public GameObject m_attackProjectile; public bool m_consumeItem;
    public float m_projectileVel,m_projectileVelMin,m_launchAngle,m_projectileAccuracy,m_projectileAccuracyMin,m_attackStamina;
    public Attack Clone(){return (Attack)MemberwiseClone();}
}
public class ItemDrop:MonoBehaviour
{
    public ItemData m_itemData=new ItemData();
    public class ItemData
    {
        public SharedData m_shared=new SharedData(); public GameObject m_dropPrefab; public int m_stack; public bool m_equipped;
        public ItemData Clone(){return (ItemData)MemberwiseClone();}
        public Sprite GetIcon(){return m_shared.m_icons[0];}
        public class SharedData
        {
            public string m_name,m_description; public int m_maxStackSize,m_maxQuality; public float m_weight,m_attackForce,m_backstabBonus;
            public HitData.DamageTypes m_damages,m_damagesPerLevel; public StatusEffect m_attackStatusEffect; public Sprite[] m_icons; public Attack m_attack=new Attack(),m_secondaryAttack=new Attack();
        }
    }
}
public class CraftingStation:MonoBehaviour{public string m_name;}
public class Piece:MonoBehaviour{public class Requirement{public ItemDrop m_resItem; public int m_amount,m_amountPerLevel; public bool m_recover;}}
public class Recipe:ScriptableObject
{
    public ItemDrop m_item; public CraftingStation m_craftingStation; public int m_amount,m_minStationLevel; public bool m_enabled;
    public Piece.Requirement[] m_resources;
}
public class EffectList{public EffectData[] m_effectPrefabs; public class EffectData{public GameObject m_prefab; public bool m_enabled; public int m_variant;}}
public class Projectile:MonoBehaviour
{
    public GameObject m_spawnOnHit; public Vector3 m_spawnOffset; public HitData.DamageTypes m_damage; public string m_statusEffect;
    public float m_aoe,m_attackForce,m_gravity,m_spawnOnHitChance; public int m_spawnCount; public EffectList m_hitEffects;
    public bool m_onlySpawnedProjectilesDealDamage,m_hitFriendly,m_noDamageFriendly,m_respawnItemOnHit; public List<GameObject> m_randomSpawnOnHit;
    /// <summary>
    /// Gives the collider's own object in this stub, and null for no collider; the game first looks
    /// for a destructible parent or the attached rigidbody and returns that object.
    /// </summary>
    public static GameObject FindHitObject(Collider collider){return collider?collider.gameObject:null;}
}
public class Aoe:MonoBehaviour
{
    public bool m_useAttackSettings,m_dodgeable,m_hitOnEnable,m_hitAfterTtl,m_useTriggers,m_hitOwner,m_hitFriendly,m_hitEnemy,m_hitCharacters,m_hitProps,m_hitTerrain,m_ignorePVP,m_canRaiseSkill;
    public HitData.DamageTypes m_damage,m_damagePerLevel; public float m_radius,m_ttl,m_ttlMax,m_hitInterval,m_activationDelay,m_attackForce,m_backstabBonus;
    public Collider m_useCollider; public string m_statusEffect,m_statusEffectIfBoss,m_statusEffectIfPlayer; public GameObject m_spawnOnHitTerrain,m_chainObj; public int m_multiSpawnMin,m_multiSpawnMax;
    Character m_owner;
    // The projectile that spawns the blast hands on its thrower.
    public void Setup(Character owner){m_owner=owner;}
    // The game's rule, reduced to what the mod's patch rests on: a blast spares its owner.
    bool ShouldHit(Collider collider){var hit=Projectile.FindHitObject(collider);return hit&&hit.GetComponent<Character>()!=m_owner;}
}
public class Character:MonoBehaviour{public bool m_dodgeInvincible; public bool IsDodgeInvincible(){return m_dodgeInvincible;}}
/// <summary>
/// Only marks the item equipped and always returns true in this stub; the game's method also checks
/// the item and frees the slot it goes into.
/// </summary>
public class Humanoid:Character{[MethodImpl(MethodImplOptions.NoInlining)] public bool EquipItem(ItemDrop.ItemData item,bool triggerEquipEffects=true){item.m_equipped=true;return true;}}
public class Player:Humanoid
{
    public static Player m_localPlayer;
    /// <summary>
    /// The amount and unique arguments are ignored in this stub.
    /// </summary>
    public void Message(MessageHud.MessageType type,string msg,int amount=0,Sprite icon=null,bool unique=false){MessageHud.Show(type,msg,icon);}
}
// Prints each message and keeps the last one.
public static class MessageHud
{
    public enum MessageType{TopLeft,Center}
    public static string m_lastMessage; public static Sprite m_lastIcon;
    internal static void Show(MessageType type,string msg,Sprite icon){m_lastMessage=msg;m_lastIcon=icon;System.Console.WriteLine("["+type+"] "+msg);}
}
public class ItemStand:MonoBehaviour
{
    public enum Orientation{Horizontal,Standing}
    public Orientation m_orientationType; public Transform m_attach;
    GameObject m_visualItem;
    // Shows the item of that name hash at the attach point.
    void SetVisualItem(int itemHash){m_visualItem=Instantiate(ObjectDB.instance.GetItemPrefab(itemHash),m_attach,false);}
}
public class ObjectDB:MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items=new List<GameObject>(); public List<Recipe> m_recipes=new List<Recipe>(); public List<StatusEffect> m_StatusEffects=new List<StatusEffect>();
    readonly Dictionary<int,GameObject> itemByHash=new Dictionary<int,GameObject>();
    void Awake(){instance=this;UpdateRegisters();}
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other){m_items=new List<GameObject>(other.m_items);m_recipes=new List<Recipe>(other.m_recipes);m_StatusEffects=new List<StatusEffect>(other.m_StatusEffects);UpdateRegisters();}
    void UpdateRegisters(){itemByHash.Clear();foreach(var item in m_items)if(item)itemByHash[item.name.GetStableHashCode()]=item;}
    public GameObject GetItemPrefab(int hash){GameObject item;return itemByHash.TryGetValue(hash,out item)?item:null;}
}
public class ZNetScene:MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs=new List<GameObject>();
    Dictionary<int,GameObject> m_namedPrefabs=new Dictionary<int,GameObject>();
    // The first prefab of a name is kept, so that a later one of the same name is a visible collision.
    void Awake(){instance=this;foreach(var p in m_prefabs)m_namedPrefabs.TryAdd(p.name.GetStableHashCode(),p);}
    public GameObject GetPrefab(string name){GameObject prefab;return m_namedPrefabs.TryGetValue(name.GetStableHashCode(),out prefab)?prefab:null;}
}
