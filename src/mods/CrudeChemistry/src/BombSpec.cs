/*
 * Holds the four bombs as data and turns each bomb's base damage into Valheim damage values scaled
 * by a factor. BombSpec.All is the shared list that other code searches by Id. The Harmony postfix
 * matches the item an item stand displays against those Ids by stable hash. It then finds the
 * child named Id_Artwork, as BombArtwork.Model names it, and stands it upright with its base on
 * the stand's attach point.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CrudeChemistry
{
    internal sealed class BombSpec
    {
        /// <summary>
        /// Matched by name in the icon and artwork code, and by its stable hash on item stands.
        /// </summary>
        public string Id;
        public string Name;
        public string Description;
        public string Icon;
        /// <summary>
        /// In metres, as the descriptions state.
        /// </summary>
        public float Radius;
        public float Pierce;
        public float Blunt;
        public float Frost;
        public float Poison;
        /// <summary>
        /// Set only for the rot bomb.
        /// </summary>
        public bool Cloud;
        public Color Colour;
        /// <summary>
        /// Item name to the count needed per craft; every bomb takes one BlobVial.
        /// </summary>
        public Dictionary<string, int> Ingredients;

        /// <summary>
        /// Damage figures are base values that Damage multiplies; types left unset stay 0, so the
        /// frost flask deals only frost.
        /// </summary>
        public static readonly BombSpec[] All = {
            new BombSpec { Id = "CC_ShatterBomb", Name = "Crystal Shatter Bomb", Icon = "Crystal",
                Description = "A corked vial packed with crystal splinters. A single burst deals 45 pierce and 15 blunt base damage within 4 metres.",
                Pierce = 45f, Blunt = 15f, Radius = 4f, Colour = new Color(0.7f, 0.95f, 1f),
                Ingredients = new Dictionary<string, int> { {"BlobVial",1}, {"Crystal",2}, {"Stone",2}, {"IronScrap",1}}},
            new BombSpec { Id = "CC_FrostFlask", Name = "Frost Flask", Icon = "FreezeGland",
                Description = "Shatters in a brief freezing burst. Deals 25 base frost damage within 4 metres; Valheim determines the resulting frost slow and resistance.",
                Frost = 25f, Radius = 4f, Colour = new Color(0.2f, 0.55f, 1f),
                Ingredients = new Dictionary<string, int> { {"BlobVial",1}, {"FreezeGland",2}, {"Crystal",1}, {"Resin",2}}},
            new BombSpec { Id = "CC_LeechFlask", Name = "Leech Flask", Icon = "Bloodbag",
                Description = "A sticky swamp concoction. Deals 5 base blunt damage within 4 metres and reduces movement by 25% for 4 seconds. Repeated hits refresh the slow; they do not stack it.",
                Blunt = 5f, Radius = 4f, Colour = new Color(0.6f, 0.12f, 0.2f),
                Ingredients = new Dictionary<string, int> { {"BlobVial",1}, {"Bloodbag",2}, {"ElderBark",1}, {"Ooze",1}}},
            new BombSpec { Id = "CC_RotBomb", Name = "Rot Bomb", Icon = "Ooze",
                Description = "Concentrated rot in a glass vial. Leaves a smaller, six-second poison cloud with 50 base poison damage per exposure. Uses native poison rules, not additive damage every second.",
                Poison = 50f, Radius = 3.5f, Cloud = true, Colour = new Color(0.45f, 0.65f, 0.12f),
                Ingredients = new Dictionary<string, int> { {"BlobVial",1}, {"Ooze",2}, {"Entrails",2}, {"Resin",2}}}
        };

        /// <summary>
        /// Multiplies each of the four base damage types by scale: with scale 2 the shatter bomb
        /// gives 90 pierce and 30 blunt. Other damage fields keep their defaults.
        /// </summary>
        public HitData.DamageTypes Damage(float scale)
        {
            return new HitData.DamageTypes
            {
                m_pierce = Pierce * scale,
                m_blunt = Blunt * scale,
                m_frost = Frost * scale,
                m_poison = Poison * scale
            };
        }
    }

    // After an item stand sets its visual item, stand the bomb artwork upright
    // with its base resting on the stand's attach point.
    [HarmonyPatch(typeof(ItemStand), "SetVisualItem")]
    internal static class BombStandArtwork
    {
        private static void Postfix(ItemStand __instance, int __0, GameObject ___m_visualItem)
        {
            // Returns early for an empty stand or any orientation other than Standing, leaving
            // Valheim's own placement.
            if (!___m_visualItem || __instance.m_orientationType != ItemStand.Orientation.Standing) return;
            // __0 is the item hash passed to SetVisualItem; the stable hash of each bomb Id is
            // compared with it.
            var spec = System.Linq.Enumerable.FirstOrDefault(BombSpec.All, s => s.Id.GetStableHashCode() == __0);
            if (spec == null) return;
            // Searches inactive children too, because the artwork is nested under the placeholder
            // rather than at the visual item's root.
            var art = System.Linq.Enumerable.FirstOrDefault(___m_visualItem.GetComponentsInChildren<Transform>(true), t => t.name == spec.Id + "_Artwork");
            if (!art) return;
            var filter = art.GetComponentInChildren<MeshFilter>();
            if (!filter) return;
            Quaternion rotation = __instance.transform.rotation;
            // The stand's world rotation replaces whatever tilt the artwork inherits, so the
            // artwork stands upright.
            art.rotation = rotation;
            Transform parent = ___m_visualItem.transform.parent;
            // Bottom centre of the mesh in local space: the x and z of the bounds centre with the
            // lowest y.
            Vector3 modelBottom = new Vector3(filter.sharedMesh.bounds.center.x, filter.sharedMesh.bounds.min.y, filter.sharedMesh.bounds.center.z);
            // Puts that scaled point on the parent's position. With a lossy scale of 0.5 and a
            // mesh bottom at y -1, the offset is -0.5 along up, so the art is raised 0.5 along the
            // stand's up axis.
            art.position = parent.position - rotation * Vector3.Scale(modelBottom, art.lossyScale);
        }
    }
}
