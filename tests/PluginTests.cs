/*
 * These xUnit tests run the plug-in the way the chainloader does: Start optionally writes a config
 * file, adds Plugin to a manager GameObject and boots the stub game. They then inspect the main
 * menu's or the world's ObjectDB, the ZNetScene, the captured console log and the generated
 * textures. Small helpers walk from an item prefab to its shared data, then its projectile, then
 * the Aoe that the projectile spawns on hit. The tests share statics: the config path, ObjectDB
 * and ZNetScene instances, NativeGame.MainMenu, MessageHud and SystemInfo. Parallel runs are
 * therefore turned off, and Dispose undoes the Harmony patches and the graphics setting.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization=true)]
namespace CrudeChemistry.Tests
{
    // Each test loads the plug-in as BepInEx does, with its own config file, starts the game of stubs/Valheim, and removes the patches after.
    public sealed class PluginTests:IDisposable
    {
        /// <summary>
        /// One fixed path under the test output folder. Start deletes it each time, so a config
        /// edited by one test never reaches the next.
        /// </summary>
        static readonly string ConfigPath=Path.Combine(AppContext.BaseDirectory,"BepInEx","config",Plugin.Id+".cfg");
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test reads only its own log.
        /// </summary>
        readonly StringWriter log=new StringWriter();
        ObjectDB Start(string config=null,string without=null,GameObject extra=null)
        {
            // All console output goes to log from here on. That includes the plug-in's tagged
            // lines and any exception StartUp prints. With config left null no file exists, so the
            // plug-in writes its defaults.
            Console.SetOut(log);Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));File.Delete(ConfigPath);if(config!=null)File.WriteAllText(ConfigPath,config);
            // The component is added before StartUp, so whatever it does on load happens before
            // the ObjectDBs and ZNetScene wake.
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            return NativeGame.StartUp(without,extra);
        }
        /// <summary>
        /// Sets the device type back to Vulkan, because the headless test sets this static to Null.
        /// </summary>
        public void Dispose(){new Harmony(Plugin.Id).UnpatchAll(Plugin.Id);SystemInfo.graphicsDeviceType=GraphicsDeviceType.Vulkan;}
        /// <summary>
        /// Looks the prefab up by the stable hash of its name, the same key the game's ObjectDB
        /// uses.
        /// </summary>
        static GameObject Item(ObjectDB db,string name){return db.GetItemPrefab(name.GetStableHashCode());}
        static ItemDrop.ItemData.SharedData Shared(ObjectDB db,string name){return Item(db,name).GetComponent<ItemDrop>().m_itemData.m_shared;}
        static Projectile Projectile(ObjectDB db,string name){return Shared(db,name).m_attack.m_attackProjectile.GetComponent<Projectile>();}
        /// <summary>
        /// Each step of the chain dereferences the previous one, so a missing projectile or Aoe
        /// fails the test with a NullReferenceException rather than an assertion.
        /// </summary>
        static Aoe Blast(ObjectDB db,string name){return Projectile(db,name).m_spawnOnHit.GetComponent<Aoe>();}
        /// <summary>
        /// Reaches a non-public instance method by name. A missing name makes GetMethod return
        /// null, and an exception thrown inside arrives wrapped in a TargetInvocationException.
        /// </summary>
        static object Call(object target,string method,params object[] args){return target.GetType().GetMethod(method,BindingFlags.Instance|BindingFlags.NonPublic).Invoke(target,args);}
        /// <summary>
        /// Compares each axis rounded to 3 decimal places, which absorbs float error from the
        /// rotation products.
        /// </summary>
        static void Near(Vector3 expected,Vector3 actual){Assert.Equal(expected.x,actual.x,3);Assert.Equal(expected.y,actual.y,3);Assert.Equal(expected.z,actual.z,3);}

        // Load.
        [Fact]
        public void FreshConfigIsWrittenWithEveryDefaultAndStartIsLogged()
        {
            Start();var config=File.ReadAllText(ConfigPath);
            // These are the defaults every other test runs under unless its config text overrides
            // one.
            foreach(var line in new[]{"DamageMultiplier = 1","MaximumStackSize = 10","EnableRecipes = True","UseNativeThrow = True","Speed = 22","Gravity = 9","UpwardAngle = 12"})Assert.Contains(line,config);
            Assert.Contains("[Info   :Crude Chemistry] Crude Chemistry 0.1.4 test build.",log.ToString());
        }
        [Fact]
        public void ValueEditedOutOfRangeReachesTheItemsClamped()
        {
            // 80 lies above the allowed range, so every bomb must end up at the upper limit of 50.
            var db=Start("[Balance]\nMaximumStackSize = 80\n");
            Assert.All(BombSpec.All,s=>Assert.Equal(50,Shared(db,s.Id).m_maxStackSize));
        }

        // Registration in the main menu's ObjectDB, as BombSpec and the defaults say, the game's own prefabs unchanged.
        [Fact]
        public void BombsRecipesAndEffectAreRegisteredAsBombSpecSays()
        {
            // Reads the station from the native recipe; each mod recipe must reuse that same
            // object, not a copy.
            Start();var db=NativeGame.MainMenu;var station=db.m_recipes.Single(r=>r.name=="Recipe_BombOoze").m_craftingStation;
            foreach(var spec in BombSpec.All)
            {
                var blast=Blast(db,spec.Id);var recipe=db.m_recipes.Single(r=>r.name=="Recipe_"+spec.Id);
                Assert.Equal(spec.Name,Shared(db,spec.Id).m_name);Assert.Equal(spec.Damage(1),blast.m_damage);Assert.Equal(spec.Radius,blast.m_radius);
                // Cloud bombs linger for 6 s and hit every 1 s. The rest make a 0.35 s burst with
                // interval 0, which Program.cs reports as a single burst. Only the Leech Flask
                // carries a status effect.
                Assert.Equal(spec.Cloud?(6f,1f):(.35f,0f),(blast.m_ttl,blast.m_hitInterval));Assert.Equal(spec.Id=="CC_LeechFlask"?"CC_LeechSlow":"",blast.m_statusEffect);
                // The inactive children are included. Renderers and particle emission stay on only
                // for cloud bombs, so a burst explosion shows nothing lingering.
                Assert.All(blast.GetComponentsInChildren<Renderer>(true),r=>Assert.Equal(spec.Cloud,r.enabled));Assert.All(blast.GetComponentsInChildren<ParticleSystem>(true),p=>Assert.Equal(spec.Cloud,p.emission.enabled));
                // ToDictionary throws if a recipe lists the same ingredient twice.
                Assert.True(recipe.m_enabled);Assert.Same(station,recipe.m_craftingStation);Assert.Equal(spec.Ingredients,recipe.m_resources.ToDictionary(r=>r.m_resItem.name,r=>r.m_amount));
            }
            // -0.25 is a 25% slowdown, which Program.cs prints as -25%.
            var leech=(SE_Stats)db.m_StatusEffects.Single(s=>s.name=="CC_LeechSlow");Assert.Equal((-.25f,4f),(leech.m_speedModifier,leech.m_ttl));
            // With UseNativeThrow on, the Rot Bomb keeps the Ooze Bomb's gravity 5 and velocity 30
            // that NativeGame sets.
            Assert.Equal((5f,30f),(Projectile(db,"CC_RotBomb").m_gravity,Shared(db,"CC_RotBomb").m_attack.m_projectileVel));
            // These lines check that the native Ooze Bomb keeps its blunt 10, poison 40 and two
            // hit effects after the mod copied from it.
            var projectile=Projectile(db,"BombOoze");var ooze=Blast(db,"BombOoze");Assert.Equal((10f,40f,2),(projectile.m_damage.m_blunt,ooze.m_damage.m_poison,projectile.m_hitEffects.m_effectPrefabs.Length));
            Assert.All(Item(db,"BombOoze").GetComponentsInChildren<Renderer>(true).Concat(projectile.GetComponentsInChildren<Renderer>(true)).Concat(ooze.GetComponentsInChildren<Renderer>(true)),r=>Assert.Equal(NativeGame.OozeGreen,r.sharedMaterials[0].color));
            Assert.Equal(NativeGame.OozeGreen,ooze.GetComponent<ParticleSystem>().main.startColor);Assert.True(ooze.GetComponent<ParticleSystem>().emission.enabled);
        }
        [Fact]
        public void ConfigScalesDamageDisablesRecipesAndSetsCustomThrow()
        {
            // The text holds one setting from each section: it doubles damage, turns recipes off
            // and turns the native throw off.
            Start("[Balance]\nDamageMultiplier = 2\n[Crafting]\nEnableRecipes = false\n[Throwing]\nUseNativeThrow = false\n");var db=NativeGame.MainMenu;
            var shatter=Blast(db,"CC_ShatterBomb").m_damage;Assert.Equal(90f,shatter.m_pierce);Assert.Equal(30f,shatter.m_blunt);
            Assert.All(db.m_recipes.Where(r=>r.name.StartsWith("Recipe_CC_")),r=>Assert.False(r.m_enabled));
            // The custom throw takes its values from the default Speed 22, Gravity 9 and
            // UpwardAngle 12. The angle is stored negated, so 12 becomes -12, and accuracy becomes
            // 0.
            var attack=Shared(db,"CC_FrostFlask").m_attack;Assert.Equal((9f,22f,-12f,0f),(Projectile(db,"CC_FrostFlask").m_gravity,attack.m_projectileVel,attack.m_launchAngle,attack.m_projectileAccuracy));
        }

        // The world's ObjectDB, also when it copies a database that never woke, as a prefab's.
        [Fact]
        public void WorldDatabaseHoldsEachPartOnceAndFindsItByNameHash()
        {
            // The inactive GameObject never activates, so the ObjectDB added to it never wakes,
            // like one on a prefab.
            var db=Start();var prefab=new GameObject("ObjectDB");prefab.SetActive(false);
            // Copying the world database into itself, then copying the empty un-woken one, must
            // leave each mod part exactly once both times.
            foreach(var source in new[]{db,prefab.AddComponent<ObjectDB>()})
            {
                db.CopyOtherDB(source);Assert.Single(db.m_StatusEffects,s=>s.name=="CC_LeechSlow");
                Assert.All(BombSpec.All,s=>{Assert.Single(db.m_items,g=>g.name==s.Id);Assert.Single(db.m_recipes,r=>r.name=="Recipe_"+s.Id);Assert.Equal(s.Id,Item(db,s.Id).name);});
            }
        }

        // Refusal.
        [Theory, InlineData("BlobVial"), InlineData("IronScrap")]
        public void GameLackingWhatTheModNeedsEndsWithNothingRegisteredAndNoRetry(string missing)
        {
            // The second StartUp has nothing removed and loads no new Plugin. The mod must still
            // stay out, which shows it does not retry.
            var db=Start(without:missing);var again=NativeGame.StartUp();
            foreach(var world in new[]{db,again})
            {
                Assert.DoesNotContain(world.m_items,g=>g.name.StartsWith("CC_"));Assert.DoesNotContain(world.m_recipes,r=>r.name.StartsWith("Recipe_CC_"));Assert.Empty(world.m_StatusEffects);
            }
            // Splitting on line breaks lets Single demand exactly one error line naming the
            // missing prefab.
            Assert.Single(log.ToString().Split('\n'),l=>l.StartsWith("[Error  :Crude Chemistry] Registration failed; no new recipes will be exposed:")&&l.Contains(missing));
        }

        // Network prefabs, in a ZNetScene that wakes after the game's start, as when a world loads.
        [Fact]
        public void NetworkSceneFindsEveryPrefabAndProjectilesGetNativeEffects()
        {
            // The scene is filled by whatever its wake does, because no list is set before
            // activation, as on a world load.
            var db=Start();var loaded=new GameObject("_ZNetScene");loaded.SetActive(false);var scene=loaded.AddComponent<ZNetScene>();loaded.SetActive(true);
            // Each bomb contributes three network prefabs: the item, the projectile and the
            // explosion, each with the suffix shown.
            Assert.All(BombSpec.All.SelectMany(s=>new[]{s.Id,s.Id+"_Projectile",s.Id+"_Explosion"}),n=>{Assert.Equal(n,scene.GetPrefab(n).name);Assert.Contains(scene.GetPrefab(n),scene.m_prefabs);});
            // The scene must hold the very object the ObjectDB holds, not a second copy.
            Assert.Same(Item(db,"CC_FrostFlask"),scene.GetPrefab("CC_FrostFlask"));
            Assert.Equal(new[]{"vfx_BombBlob_explode_frost","sfx_ice_destroyed"},Projectile(db,"CC_FrostFlask").m_hitEffects.m_effectPrefabs.Select(e=>e.m_prefab.name));
        }
        [Fact]
        public void MissingNativeEffectKeepsBombAudioWithWarning()
        {
            var db=Start(without:"sfx_ice_destroyed");
            // One missing native effect drops the flask's whole frost set. Only the Ooze Bomb's
            // explosion sound is kept.
            Assert.Equal(new[]{"sfx_oozebomb_explode"},Projectile(db,"CC_FrostFlask").m_hitEffects.m_effectPrefabs.Select(e=>e.m_prefab.name));
            Assert.Contains("[Warning:Crude Chemistry] Some native impact effects unavailable for Frost Flask",log.ToString());
        }
        [Fact]
        public void PrefabNameCollisionIsRefused()
        {
            // A network prefab already named CC_FrostFlask is logged as a collision, and the
            // native object stays the one the scene finds.
            var native=new GameObject("CC_FrostFlask");Start(extra:native);
            Assert.Contains("Network prefab collision: CC_FrostFlask",log.ToString());Assert.Same(native,ZNetScene.instance.GetPrefab("CC_FrostFlask"));
        }

        // Self-hit.
        [Fact]
        public void ModBlastHitsItsThrowerUnlessHeDodgesAndNativeBlastSparesHim()
        {
            Start();var thrower=new GameObject("Player");var body=thrower.AddComponent<Collider>();var player=thrower.AddComponent<Player>();
            // Instantiates a fresh blast from the scene and makes the player its owner through
            // Setup. It then asks the non-public ShouldHit whether the thrower's collider would be
            // hit.
            bool Hits(string blast){var aoe=UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(blast),null,false).GetComponent<Aoe>();aoe.Setup(player);return (bool)Call(aoe,"ShouldHit",body);}
            Assert.True(Hits("CC_RotBomb_Explosion"));Assert.False(Hits("oozebomb_explosion"));
            // Dodge invincibility spares the thrower from the mod blast as well.
            player.m_dodgeInvincible=true;Assert.False(Hits("CC_RotBomb_Explosion"));
        }

        // The "Selected:" message.
        [Fact]
        public void LocalPlayerEquippingABombIsToldOnce()
        {
            // The static local player marks which Player counts as local for the message.
            var db=Start();var player=new GameObject("Player").AddComponent<Player>();Player.m_localPlayer=player;
            // Clones the prefab's item data, so the equipped items are separate ItemData objects.
            ItemDrop.ItemData Data(string name){return Item(db,name).GetComponent<ItemDrop>().m_itemData.Clone();}
            var flask=Data("CC_FrostFlask");player.EquipItem(flask);Assert.Equal("Selected: Frost Flask",MessageHud.m_lastMessage);Assert.Same(flask.GetIcon(),MessageHud.m_lastIcon);
            // The message is cleared first, so a null afterwards proves that none of these equips
            // posted one. They are a repeat of the same flask, a native bomb, and a mod bomb
            // equipped by a Humanoid that is not the local player.
            MessageHud.m_lastMessage=null;player.EquipItem(flask);player.EquipItem(Data("BombOoze"));new GameObject("Other").AddComponent<Humanoid>().EquipItem(Data("CC_RotBomb"));
            Assert.Null(MessageHud.m_lastMessage);
        }

        // Icons.
        [Fact]
        public void IconsCarryLetteredBadgesOrTheShippedPng()
        {
            var db=Start();var native=Shared(db,"BombOoze").m_icons[0];var icon=Shared(db,"CC_ShatterBomb").m_icons[0].texture;
            Assert.Equal(Color.black,icon.GetPixel(83,10));Assert.Equal(BombSpec.All[0].Colour,icon.GetPixel(108,15));Assert.Equal(Color.white,icon.GetPixel(88,15));
            // The badge is drawn over a copy of the native icon. The copy's pixel (0,0) matches
            // the native sheet at (128,128), because NativeGame cuts the Ooze Bomb's sprite rect
            // from x 128, y 128.
            Assert.Equal(native.texture.GetPixel(128,128),icon.GetPixel(0,0));
            // The Rot Bomb loads its icon from a shipped PNG instead, checked by its name and two
            // of its pixels.
            var png=Shared(db,"CC_RotBomb").m_icons[0].texture;Assert.Equal("CC_RotBomb_Icon",png.name);Assert.Equal(new Color(0,0,1),png.GetPixel(0,0));Assert.Equal(new Color(1,0,0),png.GetPixel(0,1));
        }
        [Fact]
        public void HeadlessKeepsNativeIconsAndModels()
        {
            // A Null graphics device stands in for a -nographics server. The bombs then share the
            // native sprite object and get no _Artwork child.
            SystemInfo.graphicsDeviceType=GraphicsDeviceType.Null;var db=Start();
            Assert.All(BombSpec.All,s=>{Assert.Same(Shared(db,"BombOoze").m_icons[0],Shared(db,s.Id).m_icons[0]);Assert.DoesNotContain(Item(db,s.Id).GetComponentsInChildren<Transform>(true),t=>t.name.EndsWith("_Artwork"));});
        }

        // Artwork.
        [Fact]
        public void ArtworkReplacesThePlaceholderAndStandsUprightOnAStand()
        {
            var db=Start();var renderers=Item(db,"CC_FrostFlask").GetComponentsInChildren<MeshRenderer>(true);
            // The placeholder model stays present but is switched off. It still gets the bomb's
            // colour.
            Assert.False(renderers[0].enabled);Assert.Equal(BombSpec.All[1].Colour,renderers[0].sharedMaterials[0].color);
            // The artwork renderer is a second child, moved down 0.15 in local space.
            var art=renderers[1];Assert.Equal("CC_FrostFlask_Artwork",art.name);Near(new Vector3(0,-.15f,0),art.transform.localPosition);
            var material=art.sharedMaterials[0];Assert.Equal("CC_FrostFlask_NativeMaterial_0",material.name);Assert.Equal("cc_frostflask",material.mainTexture.name);Assert.Equal(Color.white,material.color);
            var stand=new GameObject("ItemStand").AddComponent<ItemStand>();stand.m_orientationType=ItemStand.Orientation.Standing;stand.transform.localPosition=new Vector3(1,2,3);stand.transform.localRotation=new Quaternion(0,.7071068f,0,.7071068f);
            stand.m_attach=new GameObject("attach").transform;stand.m_attach.parent=stand.transform;stand.m_attach.localPosition=new Vector3(0,.5f,0);stand.m_attach.localRotation=new Quaternion(.7071068f,0,0,.7071068f);
            // The stand is told to show the item through the hash of its name, as the game's stand
            // would be.
            Call(stand,"SetVisualItem","CC_FrostFlask".GetStableHashCode());
            var shown=stand.m_attach.GetComponentsInChildren<Transform>(true).Single(t=>t.name=="CC_FrostFlask_Artwork");
            // The artwork must point up in world space despite the stand's and the attach point's
            // rotations. The attach point must also sit one scaled unit above the artwork's origin
            // along its own up axis.
            Near(new Vector3(0,1,0),shown.rotation*new Vector3(0,1,0));Near(stand.m_attach.position,shown.position+shown.rotation*new Vector3(0,shown.lossyScale.y,0));
        }
    }
}
