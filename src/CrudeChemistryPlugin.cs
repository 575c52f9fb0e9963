/*
 * Clones the game's ooze bomb item, along with its projectile and explosion prefabs, into the bomb
 * variants listed in BombSpec.All. Each variant gets its own damage, radius, tint, status effect,
 * artwork and recipe. Building happens lazily, once, from the first ObjectDB that contains the
 * ooze bomb, and the clones live under an inactive root that survives scene loads. Harmony patches
 * on ObjectDB and ZNetScene add the items, recipes, status effect and network prefabs to every
 * database and scene as they are created. If registration throws, everything built is destroyed
 * and later attempts stop. Two more patches let these blasts hit their thrower and show a message
 * when a bomb is equipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;

namespace CrudeChemistry
{
    /// <summary>
    /// Marker added to every cloned explosion prefab, so the ShouldHit postfix changes self-hit
    /// behaviour only for this mod's blasts.
    /// </summary>
    public sealed class ChemistryBlast : MonoBehaviour {}

    [BepInPlugin(Id,"Crude Chemistry",Version)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Id="au.quarazo.crudechemistry", Version="0.1.4";
        /// <summary>
        /// Static so the static Harmony patch classes can reach the plugin's state and methods.
        /// </summary>
        internal static Plugin Instance;
        /// <summary>
        /// leech is registered in ObjectDB and referenced by its name "CC_LeechSlow" from the leech
        /// flask's Aoe, not by reference.
        /// </summary>
        GameObject root; SE_Stats leech;
        readonly List<GameObject> prefabs=new List<GameObject>();
        readonly List<Recipe> recipes=new List<Recipe>();
        /// <summary>
        /// built means prefabs and recipes exist; failed means registration threw and was torn
        /// down. Either flag makes Build return at once, so building is attempted to completion at
        /// most once.
        /// </summary>
        bool built,failed;
        ConfigEntry<float> damageScale,throwSpeed,throwGravity,throwLoft;
        ConfigEntry<int> stackSize; ConfigEntry<bool> craftable,useNativeThrow;
        /// <summary>
        /// MemberwiseClone is protected, so it is reached by reflection; it gives a shallow copy,
        /// which is why nested attacks and the icon array are copied separately.
        /// </summary>
        static readonly MethodInfo Memberwise=AccessTools.Method(typeof(object),"MemberwiseClone");

        void Awake()
        {
            Instance=this;
            damageScale=Config.Bind("Balance","DamageMultiplier",1f,new ConfigDescription("Restart required. Use the same value on every client and server.",new AcceptableValueRange<float>(.1f,3f)));
            stackSize=Config.Bind("Balance","MaximumStackSize",10,new ConfigDescription("Restart required. Keep identical across the session.",new AcceptableValueRange<int>(1,50)));
            craftable=Config.Bind("Crafting","EnableRecipes",true,"Restart required. Disabling recipes keeps existing items registered.");
            useNativeThrow=Config.Bind("Throwing","UseNativeThrow",true,"Use the installed game's native Ooze Bomb throwing behaviour, including speed, gravity, aim spread and launch angle. Ignores the custom throwing values below, including saved 0.1.1 values. Restart required.");
            throwSpeed=Config.Bind("Throwing","Speed",22f,new ConfigDescription("Custom mode only (UseNativeThrow=false): launch speed in metres/second. Restart required.",new AcceptableValueRange<float>(10f,35f)));
            throwGravity=Config.Bind("Throwing","Gravity",9f,new ConfigDescription("Custom mode only: downward acceleration. Restart required.",new AcceptableValueRange<float>(5f,20f)));
            throwLoft=Config.Bind("Throwing","UpwardAngle",12f,new ConfigDescription("Custom mode only: degrees of upward loft added to aim. Restart required.",new AcceptableValueRange<float>(0f,25f)));
            // Kept inactive so clones parented here stay dormant in the scene while still serving
            // as prefabs.
            root=new GameObject("CrudeChemistry_Prefabs");root.SetActive(false);UnityEngine.Object.DontDestroyOnLoad(root);
	    new Harmony(Id).PatchAll();
            Logger.LogInfo("Crude Chemistry " + Version + " test build. New items require this mod on all clients and servers.");
        }
        GameObject Clone(GameObject source,string name)
        {
	    if(!source)throw new InvalidOperationException("Missing source for "+name);
            // SetActive(true) sets only the clone's own flag, so instances spawned from it start
            // active while the prefab stays dormant under the inactive root. Every clone is
            // tracked for registration and for cleanup on failure.
            var go=Instantiate(source,root.transform,false);go.name=name;go.SetActive(true);prefabs.Add(go);return go;
        }
        void Build(ObjectDB db)
        {
            if(built||failed)return;
            // Returning without setting built lets a later call retry if this database has no ooze
            // bomb yet; the missing vial check instead throws, which Register turns into a
            // permanent failure.
            var bomb=db.m_items.FirstOrDefault(x=>x&&x.name=="BombOoze");if(!bomb)return;
            if(!db.m_items.Any(x=>x&&x.name=="BlobVial"))throw new InvalidOperationException("Corked Vial (BlobVial) is missing. This build targets Valheim 1.0.16.");
            leech=ScriptableObject.CreateInstance<SE_Stats>();leech.name="CC_LeechSlow";leech.m_name="Leech-slick";
            leech.m_tooltip="Movement speed reduced by 25%.";leech.m_ttl=4f;leech.m_speedModifier=-.25f;
            leech.m_icon=Item(db,"Bloodbag").m_itemData.m_shared.m_icons[0];foreach(var spec in BombSpec.All)BuildBomb(db,bomb,spec);
            built=true;Logger.LogInfo("Created four vial recipes and isolated native bomb/item/effect prefabs.");
        }
        /// <summary>
        /// Throws rather than returning null, so any missing ingredient or icon source aborts the
        /// whole build through Register's catch.
        /// </summary>
        static ItemDrop Item(ObjectDB db,string name){var g=db.m_items.FirstOrDefault(x=>x&&x.name==name);if(!g||!g.GetComponent<ItemDrop>())throw new InvalidOperationException("Missing ingredient: "+name);return g.GetComponent<ItemDrop>();}
        void BuildBomb(ObjectDB db,GameObject source,BombSpec spec)
        {
            var originalItem=source.GetComponent<ItemDrop>();var go=Clone(source,spec.Id);var ci=go.GetComponent<ItemDrop>();
            // Both item data and its shared data are copied before editing, so the changes below
            // never reach the native ooze bomb.
            ci.m_itemData=originalItem.m_itemData.Clone();ci.m_itemData.m_shared=(ItemDrop.ItemData.SharedData)Memberwise.Invoke(originalItem.m_itemData.m_shared,null);
            var d=ci.m_itemData.m_shared;d.m_attack=originalItem.m_itemData.m_shared.m_attack.Clone();d.m_secondaryAttack=originalItem.m_itemData.m_shared.m_secondaryAttack.Clone();
            d.m_name=spec.Name;d.m_description=spec.Description+"\nConsumes one corked vial per bomb. No building or terrain damage.";d.m_maxStackSize=stackSize.Value;
            // All direct item damage is cleared; harm comes only from the cloned Aoe.
            d.m_weight=.5f;d.m_maxQuality=1;d.m_damages=new HitData.DamageTypes();d.m_damagesPerLevel=new HitData.DamageTypes();d.m_attackStatusEffect=null;d.m_attackForce=0;d.m_backstabBonus=1;
            // The icon array is copied before its first slot is replaced. This is skipped when
            // there is no graphics device, and on an exception the native icon stays.
            d.m_icons=(Sprite[])originalItem.m_itemData.m_shared.m_icons.Clone();if(SystemInfo.graphicsDeviceType!=GraphicsDeviceType.Null)try{d.m_icons[0]=BombArtwork.Icon(spec.Id)??BombIcons.Create(d.m_icons[0],spec);}catch(Exception e){Logger.LogWarning("Using native grenade icon for "+spec.Name+": "+e.Message);}
            ci.m_itemData.m_dropPrefab=go;ci.m_itemData.m_stack=1;
            // The projectile is cloned before its explosion so the clone's m_spawnOnHit can be
            // repointed to the cloned explosion below.
            var pg=Clone(d.m_attack.m_attackProjectile,spec.Id+"_Projectile");
            var projectile=pg.GetComponent<Projectile>();if(!projectile||!projectile.m_spawnOnHit||!projectile.m_spawnOnHit.GetComponent<Aoe>())throw new InvalidOperationException("Native ooze bomb no longer has the expected projectile/Aoe chain.");
            var eg=Clone(projectile.m_spawnOnHit,spec.Id+"_Explosion");var aoe=eg.GetComponent<Aoe>();
            aoe.m_useAttackSettings=false;aoe.m_damage=spec.Damage(damageScale.Value);aoe.m_damagePerLevel=new HitData.DamageTypes();aoe.m_radius=spec.Radius;
            // Cloud variants linger for 6 s and hit every 1 s; others are a 0.35 s burst with no
            // repeat interval.
            aoe.m_ttl=spec.Cloud?6f:.35f;
            aoe.m_ttlMax=0f;
            aoe.m_hitInterval=spec.Cloud?1f:0f;
            aoe.m_activationDelay=0;aoe.m_hitOnEnable=false;aoe.m_hitAfterTtl=false;
            // m_hitOwner is true, but ShouldHit decides the owner case through the SelfHit patch.
            // Only the shatter bomb pushes targets, with force 20.
            aoe.m_useTriggers=false;aoe.m_useCollider=null;aoe.m_hitOwner=true;eg.AddComponent<ChemistryBlast>();aoe.m_hitFriendly=false;aoe.m_hitEnemy=true;aoe.m_hitCharacters=true;aoe.m_hitProps=false;aoe.m_hitTerrain=false;aoe.m_ignorePVP=true;aoe.m_attackForce=spec.Id=="CC_ShatterBomb"?20f:0f;
            aoe.m_backstabBonus=1;aoe.m_canRaiseSkill=false;aoe.m_statusEffect=spec.Id=="CC_LeechFlask"?"CC_LeechSlow":"";aoe.m_statusEffectIfBoss="";aoe.m_statusEffectIfPlayer="";aoe.m_spawnOnHitTerrain=null;aoe.m_chainObj=null;aoe.m_multiSpawnMin=aoe.m_multiSpawnMax=0;
            // The projectile itself deals no damage or status; its only job is to spawn the
            // explosion once on impact.
            projectile.m_spawnOnHit=eg;projectile.m_spawnOffset=Vector3.zero;projectile.m_damage=new HitData.DamageTypes();projectile.m_statusEffect="";projectile.m_aoe=0;projectile.m_attackForce=0;
            projectile.m_onlySpawnedProjectilesDealDamage=true;projectile.m_hitFriendly=false;projectile.m_noDamageFriendly=true;
            projectile.m_respawnItemOnHit=false;
            projectile.m_randomSpawnOnHit=new List<GameObject>();
            projectile.m_spawnCount=1;projectile.m_spawnOnHitChance=1;
            // Only native entries whose prefab name starts with "sfx_" are kept, as an audio
            // fallback until SyncNetwork can swap in full effect lists.
            projectile.m_hitEffects=new EffectList{m_effectPrefabs=projectile.m_hitEffects.m_effectPrefabs.Where(e=>e.m_prefab&&e.m_prefab.name.StartsWith("sfx_",StringComparison.Ordinal)).ToArray()};
            d.m_attack.m_attackProjectile=pg;d.m_attack.m_consumeItem=true;
            // Custom mode negates the loft, so an UpwardAngle of 12 is stored as a launch angle of
            // -12, and aim spread is set to zero.
            if(!useNativeThrow.Value){projectile.m_gravity=throwGravity.Value;d.m_attack.m_projectileVel=throwSpeed.Value;d.m_attack.m_projectileVelMin=throwSpeed.Value;d.m_attack.m_launchAngle=-throwLoft.Value;d.m_attack.m_projectileAccuracy=0;d.m_attack.m_projectileAccuracyMin=0;}
            d.m_attack.m_attackStamina=10;
            Tint(go,spec.Colour);Tint(pg,spec.Colour);Tint(eg,spec.Colour);
            try{BombArtwork.Model(go,spec.Id);BombArtwork.Model(pg,spec.Id);}catch(Exception e){Logger.LogWarning("Custom artwork unavailable for "+spec.Name+": "+e.Message);}
            // Non-cloud blasts hide the cloned explosion's renderers and particles; their visuals
            // come from the projectile hit effects instead.
            if(!spec.Cloud)foreach(var r in eg.GetComponentsInChildren<Renderer>(true))r.enabled=false;
            if(!spec.Cloud)foreach(var ps in eg.GetComponentsInChildren<ParticleSystem>(true)){var em=ps.emission;em.enabled=false;}
            // The recipe is created even when crafting is disabled, only flagged off, so the items
            // stay registered.
            var recipe=ScriptableObject.CreateInstance<Recipe>();recipe.name="Recipe_"+spec.Id;recipe.m_item=ci;recipe.m_amount=1;recipe.m_enabled=craftable.Value;recipe.m_minStationLevel=1;
            // The crafting station is taken from the native ooze bomb recipe rather than named
            // directly.
            var nativeRecipe=db.m_recipes.FirstOrDefault(r=>r&&r.m_item==originalItem&&r.m_craftingStation);
            if(!nativeRecipe)throw new InvalidOperationException("Missing native ooze bomb crafting station.");
            recipe.m_craftingStation=nativeRecipe.m_craftingStation;
            recipe.m_resources=spec.Ingredients.Select(x=>new Piece.Requirement{m_resItem=Item(db,x.Key),m_amount=x.Value,m_amountPerLevel=0,m_recover=false}).ToArray();
            recipes.Add(recipe);
        }
        static void Tint(GameObject go,Color colour)
        {
            // A new Material per slot keeps the tint off shared native materials. The array is
            // written back because sharedMaterials returns a copy.
            foreach(var r in go.GetComponentsInChildren<Renderer>(true)){var mats=r.sharedMaterials;for(var i=0;i<mats.Length;i++)if(mats[i]){mats[i]=new Material(mats[i]);if(mats[i].HasProperty("_Color"))mats[i].SetColor("_Color",colour);}r.sharedMaterials=mats;}
            foreach(var ps in go.GetComponentsInChildren<ParticleSystem>(true)){var main=ps.main;main.startColor=colour;}
        }
        internal void Register(ObjectDB db)
        {
            // Safe to call repeatedly for the same database, because the Contains checks skip
            // entries already present. Any exception destroys all clones, recipes and the status
            // effect, then sets failed.
            try{Build(db);if(!built)return;
            // Only clones with an ItemDrop, which are the bomb items, go into m_items; projectiles
            // and explosions are registered only with ZNetScene.
            foreach(var p in prefabs.Where(p=>p.GetComponent<ItemDrop>()))if(!db.m_items.Contains(p))db.m_items.Add(p);
            foreach(var r in recipes)if(!db.m_recipes.Contains(r))db.m_recipes.Add(r);
            if(!db.m_StatusEffects.Contains(leech))db.m_StatusEffects.Add(leech);}
            catch(Exception e){failed=true;foreach(var p in prefabs)Destroy(p);prefabs.Clear();foreach(var r in recipes)Destroy(r);recipes.Clear();if(leech)Destroy(leech);Logger.LogError("Registration failed; no new recipes will be exposed: "+e);}
        }
        void SyncNetwork(ZNetScene scene)
        {
            if(!built||!scene)return;
            // ZNetScene's private lookup is keyed by the stable hash of the prefab name, so it is
            // read by reflection and updated directly.
            var named=(Dictionary<int,GameObject>)AccessTools.Field(typeof(ZNetScene),"m_namedPrefabs").GetValue(scene);
            // Throws if a different prefab already owns the same name hash; re-adding this mod's
            // own prefab is allowed.
            foreach(var p in prefabs){var h=p.name.GetStableHashCode();GameObject old;if(named.TryGetValue(h,out old)&&old!=p)throw new InvalidOperationException("Network prefab collision: "+p.name);if(!scene.m_prefabs.Contains(p))scene.m_prefabs.Add(p);named[h]=p;}
            foreach(var spec in BombSpec.All){var p=prefabs.First(x=>x.name==spec.Id+"_Projectile").GetComponent<Projectile>();
                // Impact effect names depend on the bomb id; any id other than the three named
                // falls to the poison pair.
                var names=spec.Id=="CC_ShatterBomb"?new[]{"fx_crystal_destruction","sfx_bomblava_rocks"}:spec.Id=="CC_FrostFlask"?new[]{"vfx_BombBlob_explode_frost","sfx_ice_destroyed"}:spec.Id=="CC_LeechFlask"?new[]{"vfx_BombBlob_explode_tar","sfx_oozebomb_explode"}:new[]{"vfx_BombBlob_explode_poison","sfx_oozebomb_explode"};
                // The hit effects are replaced only when every named prefab resolves, for example
                // 2 of 2. Otherwise the sfx-only list from BuildBomb stays.
                var native=names.Select(scene.GetPrefab).Where(g=>g).Select(g=>new EffectList.EffectData{m_prefab=g,m_enabled=true,m_variant=-1}).ToArray();if(native.Length==names.Length)p.m_hitEffects=new EffectList{m_effectPrefabs=native};else Logger.LogWarning("Some native impact effects unavailable for "+spec.Name+"; retaining native bomb audio fallback.");}
        }

        [HarmonyPatch(typeof(ObjectDB),"Awake")]
        static class DatabaseAwake
        {
            /// <summary>
            /// Registers before ObjectDB.Awake runs its own setup; the postfix then makes sure the
            /// network scene knows the prefabs.
            /// </summary>
            static void Prefix(ObjectDB __instance){Instance.Register(__instance);}
            static void Postfix(){Instance.SyncNetwork(ZNetScene.instance);}
        }
        [HarmonyPatch(typeof(ObjectDB),"CopyOtherDB")]
        static class DatabaseCopy
        {
            static void Postfix(ObjectDB __instance)
            {
                // UpdateRegisters is called by reflection after entries are appended, so ObjectDB
                // rebuilds its lookups to include them.
                Instance.Register(__instance);AccessTools.Method(typeof(ObjectDB),"UpdateRegisters").Invoke(__instance,null);
                Instance.SyncNetwork(ZNetScene.instance);
            }
        }
        [HarmonyPatch(typeof(Aoe),"ShouldHit")]
        static class SelfHit
        {
            static void Postfix(Aoe __instance,Collider __0,Character ___m_owner,ref bool __result)
            {
                if(!___m_owner||!__instance.GetComponent<ChemistryBlast>())return;
                // For the thrower, the blast hits unless it is dodgeable and the owner is
                // currently dodge-invincible. A dodging thrower escapes a dodgeable blast; a
                // non-dodgeable one always hits.
                var hit=Projectile.FindHitObject(__0);if(hit&&hit.GetComponent<Character>()==___m_owner)__result=!__instance.m_dodgeable||!___m_owner.IsDodgeInvincible();
            }
        }
        [HarmonyPatch(typeof(Humanoid),"EquipItem")]
        static class SelectedBombMessage
        {
            /// <summary>
            /// Records whether the item was already equipped, so the message shows only on a new
            /// equip.
            /// </summary>
            static void Prefix(ItemDrop.ItemData __0,out bool __state){__state=__0!=null&&__0.m_equipped;}
            static void Postfix(Humanoid __instance,ItemDrop.ItemData __0,bool __result,bool __state)
            {
                if(!__result||__state||__instance!=Player.m_localPlayer||__0==null||!__0.m_dropPrefab)return;
                // Bombs are recognised by their drop prefab name matching a spec id.
                var spec=BombSpec.All.FirstOrDefault(s=>s.Id==__0.m_dropPrefab.name);if(spec==null)return;
                Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft,"Selected: "+spec.Name,0,__0.GetIcon(),false);
            }
        }
        [HarmonyPatch(typeof(ZNetScene),"Awake")]
        static class NetworkPrefabs
        {
            static void Prefix(ZNetScene __instance)
            {
                // Registering here puts the prefabs into m_prefabs before ZNetScene.Awake builds
                // its name table; the postfix then checks for collisions and fills the named
                // lookup.
                if(ObjectDB.instance)Instance.Register(ObjectDB.instance);
                if(!Instance.built)return;
                foreach(var p in Instance.prefabs)if(!__instance.m_prefabs.Contains(p))__instance.m_prefabs.Add(p);
            }
            static void Postfix(ZNetScene __instance){Instance.SyncNetwork(__instance);}
        }
    }
}
