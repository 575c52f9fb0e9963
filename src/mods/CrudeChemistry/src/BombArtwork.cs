/*
 * Loads optional artwork from the folder that holds the plugin assembly. Icon turns a PNG there
 * into a point-filtered sprite, and Model hangs a prefab from an asset bundle under a bomb's
 * placeholder mesh and hides the placeholder. The bundle and attempted fields are shared across
 * calls: the bundle is opened at most once, and a missing or failed bundle is not retried. Each
 * method returns null or nothing whenever a file, asset or mesh is absent.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace CrudeChemistry
{
    internal static class BombArtwork
    {
        private static AssetBundle bundle;
        /// <summary>
        /// Set before the load is tried, so a missing or unloadable bundle leaves bundle null and
        /// every later Model call returns early.
        /// </summary>
        private static bool attempted;

        private static string Folder
        {
            get { return System.IO.Path.GetDirectoryName(typeof(Plugin).Assembly.Location); }
        }

        internal static Sprite Icon(string id)
        {
            // For id CC_FrostFlask this looks for CC_FrostFlask-128.png; without that file the
            // caller gets null.
            string path = System.IO.Path.Combine(Folder, id + "-128.png");
            if (!System.IO.File.Exists(path)) return null;
            // 2x2 is only a starting size; LoadImage resizes the texture to the PNG's dimensions.
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            // The three-argument overload is found by reflection; passing false keeps the texture
            // readable.
            MethodInfo load = typeof(ImageConversion).GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]), typeof(bool) });
            bool loaded = (bool)load.Invoke(null, new object[] { texture, System.IO.File.ReadAllBytes(path), false });
            if (!loaded) { Object.Destroy(texture); return null; }
            texture.name = id + "_Icon";
            texture.filterMode = FilterMode.Point;
            // Centred pivot at 100 pixels per unit, so a 128-pixel image is 1.28 units wide.
            return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
        }

        internal static void Model(GameObject target, string id)
        {
            // No graphics device (headless server): nothing to render.
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null) return;
            if (!attempted)
            {
                attempted = true;
                string path = System.IO.Path.Combine(Folder, "crudechemistry-art");
                if (System.IO.File.Exists(path)) bundle = AssetBundle.LoadFromFile(path);
            }
            if (!bundle) return;
            // Bundle asset paths are stored in lowercase, so the built path is lowercased before
            // lookup.
            var asset = bundle.LoadAsset<GameObject>(("Assets/Collection/" + id + "/" + id + ".prefab").ToLowerInvariant());
            if (!asset) return;
            var renderers = target.GetComponentsInChildren<MeshRenderer>(true);
            // Inactive renderers are included; the first one with a mesh becomes the placeholder
            // whose bounds the artwork is fitted into.
            var placeholder = renderers.FirstOrDefault(r => r.GetComponent<MeshFilter>() && r.GetComponent<MeshFilter>().sharedMesh);
            if (!placeholder) return;
            Bounds box = placeholder.GetComponent<MeshFilter>().sharedMesh.bounds;
            var art = Object.Instantiate(asset, placeholder.transform, false);
            art.name = id + "_Artwork";
            var filter = art.GetComponentInChildren<MeshFilter>();
            if (!filter) { Object.Destroy(art); return; }
            // Matches heights uniformly: a placeholder 0.4 tall and a model 2 tall give a scale of
            // 0.2.
            float scale = box.size.y / filter.sharedMesh.bounds.size.y;
            art.transform.localScale = Vector3.one * scale;
            // Puts the centre of the scaled model's bounds on the centre of the placeholder's
            // bounds.
            art.transform.localPosition = box.center - filter.sharedMesh.bounds.center * scale;
            var native = placeholder.sharedMaterials.FirstOrDefault(m => m);
            if (native)
            {
                // Give the artwork copies of the placeholder's material so it uses the native shader.
                foreach (var artRenderer in art.GetComponentsInChildren<MeshRenderer>())
                {
                    var materials = artRenderer.sharedMaterials;
                    for (int i = 0; i < materials.Length; i++)
                    {
                        // Each copy keeps the artwork's own texture but takes its shader and
                        // settings from the placeholder's first non-null material.
                        Texture texture = materials[i].mainTexture;
                        var copy = new Material(native);
                        copy.name = id + "_NativeMaterial_" + i;
                        copy.mainTexture = texture;
                        // White tint so the placeholder's colour does not tint the artwork
                        // texture.
                        if (copy.HasProperty("_Color")) copy.color = Color.white;
                        materials[i] = copy;
                    }
                    artRenderer.sharedMaterials = materials;
                }
            }
            // Only the renderer is disabled; its object stays as the artwork's parent.
            placeholder.enabled = false;
        }
    }
}
