using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Processing.Processors.Quantization;
using System.Windows;

namespace GifClient.Gif.Encoder
{
    /// <summary>
    /// 动画 GIF：逐帧加入，释放时由 ImageSharp 的 GIF 编码器写入流（无限循环）
    /// </summary>
    public class GifFile : IDisposable
    {
        private readonly Stream stream;
        private Image<Bgra32> gif;
        private bool dither;

        public GifFile(Stream stream)
        {
            this.stream = stream;
        }

        //所有帧共用一个调色板
        public bool UseGlobalColorTable { get; set; }

        //调色板最多颜色数
        public int MaximumNumberColor { get; set; } = 256;

        //以下为旧编码器（NeuQuant）的设置；ImageSharp 的量化器自己保留透明度
        public System.Windows.Media.Color TransparentColor { get; set; }
        public bool UseFullTransparency { get; set; }
        public int SamplingFactor { get; set; }

        /// <summary>
        /// 加入一帧
        /// </summary>
        /// <param name="pixels">按行紧排的 BGRA（4 通道）或 BGR（3 通道）像素</param>
        /// <param name="rect">帧的尺寸</param>
        /// <param name="delay">延时，毫秒</param>
        /// <param name="dither">量化时是否抖动</param>
        public void AddFrame(byte[] pixels, Int32Rect rect, int delay, bool dither)
        {
            using Image<Bgra32> image = pixels.Length >= rect.Width * rect.Height * 4
                ? Image.LoadPixelData<Bgra32>(pixels, rect.Width, rect.Height)
                : ToBgra32(Image.LoadPixelData<Bgr24>(pixels, rect.Width, rect.Height));
            ImageFrame<Bgra32> frame;
            if (gif == null)
            {
                gif = image.Clone();
                gif.Metadata.GetGifMetadata().RepeatCount = 0;
                frame = gif.Frames.RootFrame;
            }
            else
            {
                frame = gif.Frames.AddFrame(image.Frames.RootFrame);
            }
            frame.Metadata.GetGifMetadata().FrameDelay = (int)Math.Round(delay / 10d);
            this.dither |= dither;
        }

        private static Image<Bgra32> ToBgra32(Image<Bgr24> image)
        {
            using (image)
            {
                return image.CloneAs<Bgra32>();
            }
        }

        public void Dispose()
        {
            if (gif == null) return;
            gif.SaveAsGif(stream, new GifEncoder
            {
                ColorTableMode = UseGlobalColorTable ? GifColorTableMode.Global : GifColorTableMode.Local,
                Quantizer = new WuQuantizer(new QuantizerOptions
                {
                    MaxColors = MaximumNumberColor,
                    Dither = dither ? KnownDitherings.FloydSteinberg : null
                })
            });
            gif.Dispose();
            gif = null;
        }
    }
}
