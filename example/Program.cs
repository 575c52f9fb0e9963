// The start: the host's part. As BepInEx's chainloader does, it adds the plug-in to a manager GameObject; then the game
// starts up (stubs/Valheim) and this prints what a player finds in the world's ObjectDB. Run with -nographics for a headless server.
using System;
using System.Linq;
using UnityEngine;

new GameObject("BepInEx_Manager").AddComponent<CrudeChemistry.Plugin>();
var db=NativeGame.StartUp();
foreach(var item in db.m_items.Where(g=>g.name.StartsWith("CC_")))
{
    var d=item.GetComponent<ItemDrop>().m_itemData.m_shared;var aoe=d.m_attack.m_attackProjectile.GetComponent<Projectile>().m_spawnOnHit.GetComponent<Aoe>();
    var damage=new[]{("pierce",aoe.m_damage.m_pierce),("blunt",aoe.m_damage.m_blunt),("frost",aoe.m_damage.m_frost),("poison",aoe.m_damage.m_poison)}.Where(x=>x.Item2>0).Select(x=>x.Item2+" "+x.Item1);
    var icon=d.m_icons[0].texture;var recipe=db.m_recipes.First(r=>r.m_item.gameObject==item);
    Console.WriteLine($"{d.m_name} ({item.name}): stacks to {d.m_maxStackSize}, {string.Join(" + ",damage)} within {aoe.m_radius} m, {(aoe.m_hitInterval>0?$"a {aoe.m_ttl} s cloud hitting every {aoe.m_hitInterval} s":"a single burst")}; icon {icon.name} {icon.width}x{icon.height}");
    Console.WriteLine($"  recipe {(recipe.m_enabled?"enabled":"disabled")} at {recipe.m_craftingStation.m_name}: {string.Join(", ",recipe.m_resources.Select(r=>r.m_amount+" "+r.m_resItem.name))}");
}
foreach(var effect in db.m_StatusEffects.OfType<SE_Stats>())Console.WriteLine($"{effect.m_name} ({effect.name}): {effect.m_tooltip} {effect.m_ttl} s, speed {effect.m_speedModifier:+0%;-0%}");
