// Part of the engine stand-in (a plain replacement of the engine for the project's scripts).
// What the item shop (003) asks of textures: image bytes read into a texture (its size from a PNG
// header; nothing is decoded) and textures packed into an atlas.
namespace UnityEngine;

public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

public partial class Texture2D
{
    public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

    /// <summary>Takes the size of a PNG image; false (the texture unchanged) for other data.</summary>
    public bool LoadImage(byte[] data)
    {
        byte[] png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A };
        if (data == null || data.Length < 24) return false;
        for (int i = 0; i < png.Length; i++) if (data[i] != png[i]) return false;
        width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
        height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
        return true;
    }

    /// <summary>
    /// Packs the textures in rows, padding apart, rows at most maximumAtlasSize wide; this texture
    /// becomes the atlas (scaled down to maximumAtlasSize when larger). One rect per texture, in UV
    /// space (0..1).
    /// </summary>
    public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
    {
        Rect[] rects = new Rect[textures.Length];
        float x = 0, y = 0, row = 0, w = 1, h = 1;
        for (int i = 0; i < textures.Length; i++)
        {
            if (x > 0 && x + textures[i].width > maximumAtlasSize) { x = 0; y += row + padding; row = 0; }
            rects[i] = new Rect(x, y, textures[i].width, textures[i].height);
            x += textures[i].width + padding;
            row = Mathf.Max(row, textures[i].height);
            w = Mathf.Max(w, rects[i].xMax);
            h = Mathf.Max(h, rects[i].yMax);
        }
        width = (int)Mathf.Min(w, maximumAtlasSize);
        height = (int)Mathf.Min(h, maximumAtlasSize);
        for (int i = 0; i < rects.Length; i++)
            rects[i] = new Rect(rects[i].x / w, rects[i].y / h, rects[i].width / w, rects[i].height / h);
        return rects;
    }
}
