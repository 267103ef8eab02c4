/*
 * Turns an 8-bit, non-interlaced PNG byte array into RGBA bytes in top-down row order, then into a
 * point-filtered Unity texture. Decode walks the chunks and gathers the header fields, the
 * palette, the transparency table and the joined IDAT data. It inflates that data, reverses the
 * per-row filters with Paeth as a helper, and expands each color type to four bytes per pixel.
 * LoadTexture calls Decode and flips the rows. Malformed or unsupported input throws instead of
 * returning partial pixels.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace LanteFen;

/// <summary>
/// Lecteur PNG minimal (8 bits, non entrelacé) : zlib via System.IO.Compression,
/// pixels convertis en RGBA puis chargés dans une texture.
/// </summary>
internal static class PngLoader
{
    public static UnityEngine.Texture2D LoadTexture(byte[] png)
    {
        var pixels = Decode(png, out var width, out var height);
        var colors = new UnityEngine.Color[width * height];
        for (var y = 0; y < height; y++)
        {
            // Rows are read bottom-up because PNG stores the top row first while SetPixels expects
            // the bottom row first. For example, with height 4, texture row 0 reads PNG row 3 at
            // offset 3*width*4.
            var src = (height - 1 - y) * width * 4;
            var dst = y * width;
            for (var x = 0; x < width; x++, src += 4)
                colors[dst + x] = new UnityEngine.Color(pixels[src] / 255f,
                    pixels[src + 1] / 255f, pixels[src + 2] / 255f, pixels[src + 3] / 255f);
        }

        // No mipmaps, point filtering and clamped wrapping, so texels are not blended with their
        // neighbors or across edges.
        var texture = new UnityEngine.Texture2D(width, height, UnityEngine.TextureFormat.RGBA32, false)
            { filterMode = UnityEngine.FilterMode.Point, wrapMode = UnityEngine.TextureWrapMode.Clamp };
        texture.SetPixels(colors);
        texture.Apply(false);
        return texture;
    }

    public static byte[] Decode(byte[] png, out int width, out int height)
    {
        // Only the first four signature bytes are compared; starting the chunk walk at 8 skips the
        // rest.
        if (png.Length < 8 || png[0] != 0x89 || png[1] != 'P' || png[2] != 'N' || png[3] != 'G')
            throw new InvalidDataException("pas un PNG");

        height = width = 0;
        var type = -1;
        byte[] palette = null, alphas = null;
        using var stream = new MemoryStream();

        var position = 8;
        // Each chunk is a 4-byte big-endian length, a 4-byte type, the data, then a 4-byte CRC
        // that the position update steps over.
        while (position + 8 <= png.Length)
        {
            var length = ReadInt(png, position);
            var chunk = System.Text.Encoding.ASCII.GetString(png, position + 4, 4);
            var data = position + 8;
            // A length above int.MaxValue reads back negative from ReadInt, so it is rejected
            // along with lengths that run past the end of the array.
            if (length < 0 || data + length > png.Length) throw new InvalidDataException("PNG tronqué");

            if (chunk == "IHDR")
            {
                width = ReadInt(png, data);
                height = ReadInt(png, data + 4);
                type = png[data + 9];
                // Bit depth at offset 8 must be 8 and interlace method at offset 12 must be 0;
                // color type at offset 9 decides the channel count.
                if (png[data + 8] != 8 || png[data + 12] != 0)
                    throw new NotSupportedException("PNG 8 bits non entrelacé attendu");
            }
            else if (chunk == "PLTE") palette = png.AsSpan(data, length).ToArray();
            else if (chunk == "tRNS") alphas = png.AsSpan(data, length).ToArray();
            else if (chunk == "IDAT") stream.Write(png, data, length);
            else if (chunk == "IEND") break;
            position = data + length + 4;
        }

        // A file without IHDR keeps type -1 and therefore fails here, before the size check runs.
        var channels = type switch
        {
            0 => 1,
            2 => 3,
            3 => 1,
            4 => 2,
            6 => 4,
            _ => throw new NotSupportedException($"type de couleur PNG {type}")
        };
        if (width <= 0 || height <= 0) throw new InvalidDataException("PNG sans en-tête");
        if (type == 3 && palette == null) throw new InvalidDataException("PNG sans palette");

        var row = width * channels;
        // Each scanline starts with one filter byte, so a 10-pixel RGB row takes 10*3+1 = 31
        // bytes.
        var raw = new byte[(row + 1) * height];
        stream.Position = 0;
        using (var z = new ZLibStream(stream, CompressionMode.Decompress))
            for (var total = 0; total < raw.Length;)
            {
                // Read can return fewer bytes than requested, so the loop repeats until the buffer
                // is full; a stream that ends early throws.
                var read = z.Read(raw, total, raw.Length - total);
                if (read <= 0) throw new InvalidDataException("données PNG incomplètes");
                total += read;
            }

        var unfiltered = new byte[row * height];
        for (var y = 0; y < height; y++)
        {
            var filter = raw[y * (row + 1)];
            var src = y * (row + 1) + 1;
            var dst = y * row;
            var above = dst - row;
            for (var x = 0; x < row; x++)
            {
                // Neighbors outside the image count as zero: the first pixel of a row has no left
                // neighbor, and the first row has no row above.
                var left = x < channels ? 0 : unfiltered[dst + x - channels];
                var up = y > 0 ? unfiltered[above + x] : 0;
                var upLeft = y > 0 && x >= channels ? unfiltered[above + x - channels] : 0;
                int add = filter switch
                {
                    0 => 0,
                    1 => left,
                    2 => up,
                    3 => (left + up) / 2,
                    4 => Paeth(left, up, upLeft),
                    _ => throw new InvalidDataException($"filtre PNG {filter}")
                };
                // The byte cast wraps modulo 256, as the filter arithmetic requires; for example,
                // raw 250 plus left 10 gives 4.
                unfiltered[dst + x] = (byte)(raw[src + x] + add);
            }
        }

        // Color type 6 already holds RGBA bytes, so the unfiltered buffer is returned unchanged.
        if (type == 6) return unfiltered;

        var pixels = new byte[width * height * 4];
        for (int p = 0, i = 0, o = 0; p < width * height; p++, i += channels, o += 4)
        {
            switch (type)
            {
                case 0:
                    pixels[o] = pixels[o + 1] = pixels[o + 2] = unfiltered[i];
                    pixels[o + 3] = 255;
                    break;
                case 2:
                    pixels[o] = unfiltered[i];
                    pixels[o + 1] = unfiltered[i + 1];
                    pixels[o + 2] = unfiltered[i + 2];
                    pixels[o + 3] = 255;
                    break;
                case 3:
                {
                    var color = unfiltered[i];
                    // Index 5 needs palette bytes 15 to 17, so a palette shorter than 18 bytes
                    // throws.
                    if (color * 3 + 2 >= palette.Length) throw new InvalidDataException("couleur hors palette");
                    pixels[o] = palette[color * 3];
                    pixels[o + 1] = palette[color * 3 + 1];
                    pixels[o + 2] = palette[color * 3 + 2];
                    // Palette entries past the end of the tRNS table stay opaque.
                    pixels[o + 3] = alphas != null && color < alphas.Length ? alphas[color] : (byte)255;
                    break;
                }
                case 4:
                    pixels[o] = pixels[o + 1] = pixels[o + 2] = unfiltered[i];
                    pixels[o + 3] = unfiltered[i + 1];
                    break;
            }
        }

        return pixels;
    }

    /// <summary>
    /// Big-endian 32-bit read, the byte order PNG uses for its integers.
    /// </summary>
    private static int ReadInt(byte[] bytes, int offset) =>
        bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3];

    private static int Paeth(int left, int up, int upLeft)
    {
        var guess = left + up - upLeft;
        var dl = Math.Abs(guess - left);
        var du = Math.Abs(guess - up);
        var dc = Math.Abs(guess - upLeft);
        // On ties, left wins first, then up, then upper-left.
        return dl <= du && dl <= dc ? left : (du <= dc ? up : upLeft);
    }
}
