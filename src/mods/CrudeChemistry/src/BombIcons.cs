/*
 * Cuts the base sprite's region out through a temporary render texture and paints a black-framed
 * badge in the bomb's colour near the right edge. It then draws a white glyph from Glyph on the
 * badge and wraps the texture in a new sprite. Whether it succeeds or throws, RenderTexture.active
 * is restored and the temporary texture is released. On an exception the partly built texture is
 * destroyed before the exception is rethrown.
 */
using UnityEngine;

namespace CrudeChemistry
{
    // Creates each bomb's icon by stamping a lettered badge onto a real Valheim item icon.
    internal static class BombIcons
    {
        public static Sprite Create(Sprite original, BombSpec spec)
        {
            Texture2D source = original.texture;
            Rect sourceRect = original.textureRect;
            RenderTexture previous = RenderTexture.active;
            RenderTexture readableSource = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32);
            Texture2D icon = null;

            try
            {
                // Valheim's sprite sheet is not readable; copy it through a temporary render texture.
                Graphics.Blit(source, readableSource);
                RenderTexture.active = readableSource;

                icon = new Texture2D((int)sourceRect.width, (int)sourceRect.height, TextureFormat.RGBA32, false);
                // ReadPixels reads from the active render texture, so only the sprite's rect is
                // copied, into a texture of its own size.
                icon.ReadPixels(sourceRect, 0, 0);

                // Scale the badge with the icon size so it stays legible.
                int pixel = Mathf.Max(1, (Mathf.Min(icon.width, icon.height) / 24));
                // The badge is 7 units wide, so this leaves a 2-unit right margin; Texture2D y
                // counts upward, so top sits 2 units above the bottom row.
                int left = icon.width - (9 * pixel);
                int top = 2 * pixel;
                string[] glyph = Glyph(spec.Id);

                for (int y = 0; y < (9 * pixel); y++)
                {
                    for (int x = 0; x < (7 * pixel); x++)
                    {
                        // Draw a black-bordered badge filled with the bomb's colour.
                        bool border = (x < pixel) || (y < pixel) || (x >= (6 * pixel)) || (y >= (8 * pixel));
                        icon.SetPixel(left + x, top + y, border ? Color.black : spec.Colour);
                    }
                }

                for (int row = 0; row < 7; row++)
                {
                    for (int column = 0; column < 5; column++)
                    {
                        if (glyph[row][column] != '#') continue;
                        for (int y = 0; y < pixel; y++)
                            for (int x = 0; x < pixel; x++)
                                icon.SetPixel(left + ((column + 1) * pixel) + x, top + ((7 - row) * pixel) + y, Color.white);
                    }
                }

                icon.name = spec.Id + "_IconTexture";
                // Uploads the pixels and makes the texture non-readable, freeing its CPU copy.
                icon.Apply(false, true);
                // Keeps the base sprite's pixels per unit, so the icon displays at the same size.
                var result = Sprite.Create(icon, new Rect(0f, 0f, icon.width, icon.height), new Vector2(0.5f, 0.5f), original.pixelsPerUnit);
                result.name = spec.Id + "_Icon";
                return result;
            }
            catch
            {
                // Destroys the half-built texture when reading or drawing throws, so it is not
                // leaked.
                if (icon) Object.Destroy(icon);
                throw;
            }
            finally
            {
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(readableSource);
            }
        }

        /// <summary>
        /// Any id other than the three matched below, CC_RotBomb included, gets the last glyph;
        /// each row is indexed up to column 4.
        /// </summary>
        internal static string[] Glyph(string id)
        {
            // Seven-row, five-column letter glyphs.
            if (id == "CC_ShatterBomb") return new[] { ".###.", "#....", "#....", ".###.", "....#", "....#", "####." };
            if (id == "CC_FrostFlask") return new[] { "#####", "#....", "#....", "####.", "#....", "#....", "#...." };
            if (id == "CC_LeechFlask") return new[] { "#....", "#....", "#....", "#....", "#....", "#....", "#####" };
            return new[] { "####.", "#...#", "#...#", "####.", "#.#..", "#..#.", "#...#" };
        }
    }
}
