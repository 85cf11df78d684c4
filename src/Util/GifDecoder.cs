using SkiaSharp;

namespace GifClient.Util
{
    /// <summary>
    /// GIF 解码：每一帧写成当时完整的画面（png），并给出该帧的延时
    /// </summary>
    public class GifDecoder : IDisposable
    {
        private readonly string fileName;
        private readonly SKCodecFrameInfo[] frames;
        private readonly SKImageInfo info;
        //上一次解出的画面，后一帧常以它为底
        private SKBitmap last;
        /// <summary>
        /// -1 means nothing is cached yet, so last is null.
        /// </summary>
        private int lastIndex = -1;

        public GifDecoder(string fileName)
        {
            this.fileName = fileName;
            using var codec = SKCodec.Create(fileName);
            frames = codec.FrameInfo;
            info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
        }

        /// <summary>
        /// A still image has no frame info, so it counts as one frame and GetFrame returns a delay
        /// of 0.
        /// </summary>
        public int FrameCount => Math.Max(frames.Length, 1);

        /// <summary>
        /// 把第 index 帧的完整画面写到 png，返回该帧延时（毫秒）
        /// </summary>
        public int GetFrame(int index, string png)
        {
            // Each call opens its own codec. Only the last decoded bitmap carries over between
            // calls.
            using var codec = SKCodec.Create(fileName);
            var bitmap = new SKBitmap(info);
            Decode(codec, index, bitmap);
            last?.Dispose();
            last = bitmap;
            lastIndex = index;
            using (var image = SKImage.FromBitmap(bitmap))
            using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
            using (var file = File.Create(png))
            {
                data.SaveTo(file);
            }
            return frames.Length == 0 ? 0 : frames[index].Duration;
        }

        public void Dispose() => last?.Dispose();

        /// <summary>
        /// Builds the full picture in target. A frame that stands alone starts from transparent. If
        /// the required frame is the cached one, that bitmap is reused. Otherwise the required
        /// frame is decoded first, recursively. The -1 test must come first because lastIndex also
        /// starts at -1.
        /// </summary>
        private void Decode(SKCodec codec, int index, SKBitmap target)
        {
            int required = frames.Length == 0 ? -1 : frames[index].RequiredFrame;
            if (required == -1)
            {
                target.Erase(SKColors.Transparent);
            }
            else if (required == lastIndex)
            {
                last.CopyTo(target);
            }
            else
            {
                Decode(codec, required, target);
            }
            codec.GetPixels(info, target.GetPixels(), new SKCodecOptions(index, required));
        }
    }
}
