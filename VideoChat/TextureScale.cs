using UnityEngine;

public static class TextureScale
{
    /// <summary>
    /// Resizes tex in place, each new pixel blended from the four old pixels nearest its centre.
    /// apply uploads the result (the local view, which is shown as it is); without it the
    /// pixels are only read back.
    /// </summary>
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight, bool apply)
    {
        int width = tex.width;
        int height = tex.height;
        Color[] source = tex.GetPixels();
        Color[] target = new Color[newWidth * newHeight];
        for (int y = 0; y < newHeight; y++)
        {
            float sy = Mathf.Clamp((y + 0.5f) * height / newHeight - 0.5f, 0, height - 1);
            int y0 = (int)sy;
            int y1 = Mathf.Min(y0 + 1, height - 1);
            float fy = sy - y0;
            for (int x = 0; x < newWidth; x++)
            {
                float sx = Mathf.Clamp((x + 0.5f) * width / newWidth - 0.5f, 0, width - 1);
                int x0 = (int)sx;
                int x1 = Mathf.Min(x0 + 1, width - 1);
                float fx = sx - x0;
                target[y * newWidth + x] = Mix(Mix(source[y0 * width + x0], source[y0 * width + x1], fx),
                    Mix(source[y1 * width + x0], source[y1 * width + x1], fx), fy);
            }
        }
        tex.Resize(newWidth, newHeight);
        tex.SetPixels(target);
        if (apply)
        {
            tex.Apply();
        }
    }

    private static Color Mix(Color a, Color b, float t)
    {
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}
