/*
 * Builds tiny PNG files by hand and checks that PngLoader.Decode expands grey, RGB, palette and
 * RGBA pixels to four bytes each, undoing the None, Sub, Up, Average and Paeth row filters, and
 * throws on input it cannot read. Png writes IHDR, any extra chunks, one zlib-compressed IDAT and
 * IEND, with zero in place of each CRC.
 */
namespace LanteFen.Tests;

using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

public class PngLoaderTests {
    // Un PNG écrit à la main : lignes déjà filtrées (octet de filtre en tête).
    internal static byte[] Png(int width, int height, int type, byte[] rows, int depth = 8, params (string name, byte[] data)[] chunks) {
        var png = new MemoryStream();
        png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
        void Int(int value) => png.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        void Chunk(string name, byte[] data) {
            Int(data.Length);
            png.Write(Encoding.ASCII.GetBytes(name));
            png.Write(data);
            Int(0);
        }

        var header = new byte[13];
        // BitConverter writes in host order; on a little-endian host the two reversals give the
        // big-endian width and height that IHDR holds.
        BitConverter.GetBytes(width).CopyTo(header, 0);
        BitConverter.GetBytes(height).CopyTo(header, 4);
        Array.Reverse(header, 0, 4);
        Array.Reverse(header, 4, 4);
        header[8] = (byte)depth;
        header[9] = (byte)type;
        Chunk("IHDR", header);
        foreach (var (name, data) in chunks) {
            Chunk(name, data);
        }

        var compressed = new MemoryStream();
        // leaveOpen keeps compressed readable, and disposing the zlib stream flushes its last
        // block before ToArray.
        using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true)) {
            zlib.Write(rows);
        }

        Chunk("IDAT", compressed.ToArray());
        Chunk("IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    [Fact]
    public void GreyWithoutFilter() {
        var pixels = PngLoader.Decode(Png(2, 1, 0, new byte[] { 0, 10, 200 }), out var width, out var height);
        Assert.Equal((2, 1), (width, height));
        Assert.Equal(new byte[] { 10, 10, 10, 255, 200, 200, 200, 255 }, pixels);
    }

    [Fact]
    public void RgbWithSubAndUpFilters() {
        // Row one uses Sub: 5,5,5 plus the left pixel 10,20,30 gives 15,25,35. Row two uses Up,
        // adding the row above to 1,1,1 and to 0,0,0.
        var rows = new byte[] { 1, 10, 20, 30, 5, 5, 5, 2, 1, 1, 1, 0, 0, 0 };
        Assert.Equal(new byte[] { 10, 20, 30, 255, 15, 25, 35, 255, 11, 21, 31, 255, 15, 25, 35, 255 },
            PngLoader.Decode(Png(2, 2, 2, rows), out _, out _));
    }

    [Fact]
    public void PaletteWithTransparencyAndAverageFilter() {
        var palette = new byte[] { 255, 0, 0, 0, 255, 0, 0, 0, 255 };
        // Average filter: in row one the second index is 1 + 2/2 = 2. In row two the first is 255
        // + 2/2, wrapping to 0, the entry tRNS makes alpha 128; the second is 0 + (0 + 2)/2 = 1,
        // opaque because tRNS lists one entry.
        var rows = new byte[] { 3, 2, 1, 3, 255, 0 };
        var png = Png(2, 2, 3, rows, 8, ("PLTE", palette), ("tRNS", new byte[] { 128 }));
        Assert.Equal(new byte[] { 0, 0, 255, 255, 0, 0, 255, 255, 255, 0, 0, 128, 0, 255, 0, 255 },
            PngLoader.Decode(png, out _, out _));
    }

    [Fact]
    public void RgbaWithPaethFilter() {
        // Paeth for row two's second pixel: left 11, above 50 and upper-left 10 give 51, nearest
        // to above, so 2 + 50 = 52.
        var rows = new byte[] { 0, 10, 20, 30, 40, 50, 60, 70, 80, 4, 1, 1, 1, 1, 2, 2, 2, 2 };
        Assert.Equal(new byte[] { 10, 20, 30, 40, 50, 60, 70, 80, 11, 21, 31, 41, 52, 62, 72, 82 },
            PngLoader.Decode(Png(2, 2, 6, rows), out _, out _));
    }

    [Fact]
    public void RejectsWhatItCannotRead() {
        Assert.Throws<InvalidDataException>(() => PngLoader.Decode(Encoding.ASCII.GetBytes("pas une image"), out _, out _));
        var png = Png(2, 1, 0, new byte[] { 0, 10, 200 });
        // Cutting 20 bytes removes IEND and the tail of IDAT.
        Assert.Throws<InvalidDataException>(() => PngLoader.Decode(png.AsSpan(0, png.Length - 20).ToArray(), out _, out _));
        Assert.Throws<NotSupportedException>(() => PngLoader.Decode(Png(1, 1, 0, new byte[] { 0, 0, 1 }, 16), out _, out _));
    }
}
