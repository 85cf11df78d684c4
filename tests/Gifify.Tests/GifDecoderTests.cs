using GifClient.Util;
using SkiaSharp;

namespace Gifify.Tests;

public class GifDecoderTests
{
    // PzUtil.DecodeCell hands every GIF cell to GifDecoder: each frame must be the whole picture at that moment, with its own delay
    [Fact]
    public void GetFrame_writes_each_whole_frame_and_returns_its_delay()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var gif = Path.Combine(dir, "in.gif");
        // 2x2, colours red, green, blue, white; frame 1 all red for 100 ms, frame 2 one green pixel at (1,1) for 300 ms, kept over frame 1
        File.WriteAllBytes(gif, [.. "GIF89a"u8, 2, 0, 2, 0, 0x91, 0, 0, 255, 0, 0, 0, 255, 0, 0, 0, 255, 255, 255, 255,
            0x21, 0xF9, 4, 0x04, 10, 0, 0, 0, 0x2C, 0, 0, 0, 0, 2, 0, 2, 0, 0, .. Lzw(0, 0, 0, 0),
            0x21, 0xF9, 4, 0x04, 30, 0, 0, 0, 0x2C, 1, 0, 1, 0, 1, 0, 1, 0, 0, .. Lzw(1), 0x3B]);

        var decoder = new GifDecoder(gif);
        Assert.Equal(2, decoder.FrameCount);
        Assert.Equal(100, decoder.GetFrame(0, Path.Combine(dir, "0.png")));
        Assert.Equal(300, decoder.GetFrame(1, Path.Combine(dir, "1.png")));
        // the same frame 2 from a decoder that has not decoded frame 1 before
        Assert.Equal(300, new GifDecoder(gif).GetFrame(1, Path.Combine(dir, "1b.png")));

        using var first = SKBitmap.Decode(Path.Combine(dir, "0.png"));
        Assert.Equal(SKColors.Red, first.GetPixel(1, 1));
        foreach (var png in new[] { "1.png", "1b.png" })
        {
            using var second = SKBitmap.Decode(Path.Combine(dir, png));
            Assert.Equal((2, 2), (second.Width, second.Height));
            Assert.Equal(SKColors.Red, second.GetPixel(0, 0));
            Assert.Equal(SKColors.Red, second.GetPixel(1, 0));
            Assert.Equal(SKColors.Lime, second.GetPixel(1, 1));
        }
    }

    // LZW data with minimum code size 2: a clear code before each pixel keeps every code 3 bits wide
    private static byte[] Lzw(params int[] pixels)
    {
        // With minimum code size 2, the clear code is 4 and the end code is 5. For example,
        // Lzw(0,0,0,0) gives 9 codes, which is 27 bits.
        var codes = pixels.SelectMany(p => new[] { 4, p }).Append(5).ToArray();
        // The bits are packed least-significant first. For example, 27 bits round up to (27+7)/8 =
        // 4 bytes.
        var data = new byte[(codes.Length * 3 + 7) / 8];
        for (int i = 0; i < codes.Length * 3; i++)
        {
            if ((codes[i / 3] >> (i % 3) & 1) != 0) data[i / 8] |= (byte)(1 << (i % 8));
        }
        // The output is the minimum code size, then one sub-block with its length byte, then the 0
        // block terminator.
        return [2, (byte)data.Length, .. data, 0];
    }
}
