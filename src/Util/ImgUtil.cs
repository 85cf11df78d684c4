/*
 * Builds an animated GIF from source frame images plus image and text overlay layers. Generate
 * turns each option item into a frame, splits frames into pieces of at most 100 ms when an
 * animated text effect is present, scales every layer by the zoom, and passes the frame list
 * through one handler per layer that appends overlay records to each frame. Handlers for animated
 * effects first repeat the frame list to reach a minimum frame count. Because each handler returns
 * the list the next layer works on, the order of layers matters. Draw then renders every frame
 * with SkiaSharp and hands the raw pixels to the GIF encoder.
 */
using GifClient.Gif.Encoder;
using GifClient.Model;
using SkiaSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace GifClient.Util
{
    /// <summary>
    /// Holds no fields; Generate is the public entry point and every helper it calls is static.
    /// </summary>
    public class ImgUtil
    {
        /// <summary>
        /// Runs the whole pipeline: build frames, optionally split them, apply each layer in list
        /// order, then render and encode to the save path with Draw.
        /// </summary>
        public void Generate(GMOption option, string save, int quality, string dir)
        {
            // Item delays are in seconds and become milliseconds here, so 0.25 becomes 250.
            // Convert.ToInt32 rounds to the nearest integer rather than truncating.
            var frames = option.Items.Select(o => new AFrame
            {
                Angle = o.Angle,
                FlipY = o.FlipY,
                FlipX = o.FlipX,
                Delay = Convert.ToInt32(o.Delay * 1000),
                FileName = o.FileName,
            }).ToList();

            // Splitting is needed only when some text layer has an effect other than None or
            // Shadow. Those effects step through frames, so shorter frames make them move more
            // often without changing the total duration. For example, a 250 ms frame becomes 100,
            // 100 and 50 ms.
            if (option.Layers.Where(o => !o.IsImg && o.Effects != Effects.None
            && o.Effects != Effects.Shadow).Count() > 0)
            {
                frames = SplitFrameBy100(frames);
            }
            // Each branch may replace the frame list; for example, the Zoom and Typing handlers
            // return an expanded list of clones. Every later layer is added to that expanded list.
            foreach (var item in option.Layers)
            {
                // Scales position and size for all layers, and font size for text layers only,
                // before any overlay rectangle is built from them.
                ZoomLay(item, option.Zoom);
                if (item.IsImg)
                {
                    frames = ImgLay(frames, item);
                }
                else
                {
                    // Shadow shares the static path with None; Draw later chooses the shadow
                    // rendering from the stored Effects value.
                    if (item.Effects == Effects.None || item.Effects == Effects.Shadow)
                    {
                        frames = TextLay(frames, item);
                    }
                    else if (item.Effects == Effects.Zoom)
                    {
                        frames = TextLayZoom(frames, item);
                    }
                    else if (item.Effects == Effects.Twinkle)
                    {
                        frames = TextLayTwinkle(frames, item);
                    }
                    else if (item.Effects == Effects.Shake)
                    {
                        frames = TextLayShake(frames, item);
                    }
                    else if (item.Effects == Effects.Gradients)
                    {
                        frames = TextLayGradients(frames, item);
                    }
                    else if (item.Effects == Effects.Fault)
                    {
                        frames = TextLayFault(frames, item);
                    }
                    else if (item.Effects == Effects.Typing)
                    {
                        frames = TextLayTyping(frames, item);
                    }
                }
            }
            // A positive Round value turns on circular clipping of the source picture in every
            // frame.
            Draw(frames, option.OWidth, option.OHeight, option.BgColor, option.Round > 0, save, dir, quality);
        }
        /// <summary>
        /// Multiplies each coordinate by zoom and rounds it. For example, X = 10 with zoom 1.5
        /// gives 15. Math.Round uses banker's rounding, so 2.5 becomes 2.
        /// </summary>
        static GLayer ZoomLay(GLayer item, double zoom)
        {
            if (!item.IsImg)
                item.FontSize = Convert.ToInt32(Math.Round(item.FontSize * zoom));
            item.X = Convert.ToInt32(Math.Round(item.X * zoom));
            item.Y = Convert.ToInt32(Math.Round(item.Y * zoom));
            item.W = Convert.ToInt32(Math.Round(item.W * zoom));
            item.H = Convert.ToInt32(Math.Round(item.H * zoom));
            return item;
        }
        /// <summary>
        /// Gives every frame the same image overlay: the layer's encoded logo bytes, its angle and
        /// z-index, and a rectangle built from X, Y, W and H. The frame count is left unchanged.
        /// </summary>
        static List<AFrame> ImgLay(List<AFrame> frames, GLayer layer)
        {
            foreach (var item in frames)
            {
                item.Alays.Add(new Alay
                {
                    IsImg = true,
                    Angle = layer.Angle,
                    ZIndex = layer.ZIndex,
                    Img = layer.Logo,
                    Rect = new SKRect((float)layer.X, (float)layer.Y, (float)(layer.X + layer.W), (float)(layer.Y + layer.H))
                });
            }
            return frames;
        }
        /// <summary>
        /// Adds one static text overlay per frame. The font family is the first entry of
        /// FamilyNames, the weight is converted to its OpenType number, and the colour is stored as
        /// a string that SKColor.Parse reads back at draw time.
        /// </summary>
        static List<AFrame> TextLay(List<AFrame> frames, GLayer layer)
        {
            foreach (var item in frames)
            {
                Alay text = new Alay
                {
                    IsImg = layer.IsImg,
                    Angle = layer.Angle,
                    ZIndex = layer.ZIndex,
                    FontFamily = layer.FontFamily.FamilyNames.First().Value,
                    FontSize = layer.FontSize,
                    Text = layer.Text,
                    FontWeight = layer.FontWeight.ToOpenTypeWeight(),
                    Rect = new SKRect((float)layer.X, (float)layer.Y, (float)(layer.X + layer.W), (float)(layer.Y + layer.H)),
                    Effects = layer.Effects,
                    Color=layer.Color.ToString()
                };
                item.Alays.Add(text);
            }
            return frames;
        }
        /// <summary>
        /// Guarantees at least four frames, then scales the font by a four-step cycle of 1, 1.15,
        /// 1.3 and 1.15, so the text grows and shrinks on consecutive frames. Frame 6, for example,
        /// uses factor 1.3.
        /// </summary>
        static List<AFrame> TextLayZoom(List<AFrame> frames, GLayer lay)
        {
            frames = CountMinFrames(frames, 4, false);
            float[] zf = new float[] { 1f, 1.15f, 1.3f,1.15F };
            SKRect rect = new SKRect((float)lay.X, (float)lay.Y, (float)(lay.X + lay.W), (float)(lay.Y + lay.H));
            for (int i = 0; i < frames.Count; i++)
            {
                Alay text = new Alay
                {
                    IsImg = false,
                    Angle = lay.Angle,
                    ZIndex = lay.ZIndex,
                    FontFamily = lay.FontFamily.FamilyNames.First().Value,
                    FontSize = lay.FontSize,
                    Text = lay.Text,
                    FontWeight = lay.FontWeight.ToOpenTypeWeight(),
                    Color = lay.Color.ToString(),
                    Rect = rect,
                };
                text.FontSize *= zf[i % 4];
                text.Rect.Inflate(Convert.ToInt32(lay.W * zf[i % 4]), Convert.ToInt32(lay.H * zf[i % 4]));
                frames[i].Alays.Add(text);
            }
            return frames;
        }

        /// <summary>
        /// Moves the text by a small offset on some frames. The amplitude is a fifth of the font
        /// size with a floor of 3: size 24 gives 4, and size 10 gives 2, which is raised to 3.
        /// </summary>
        static List<AFrame> TextLayShake(List<AFrame> frames, GLayer lay)
        {
            int shake = lay.FontSize / 5;
            if (shake < 3) shake = 3;
            // Frames 0 to 3 read the first half of the table (0, 0, -s, 0). Every later frame
            // cycles through the second half (s, 0, -s, 0), so after the opening the text swings
            // both ways.
            int[] shakes = new int[] { 0, 0, -shake, 0, shake, 0, -shake, 0 };
            frames = CountMinFrames(frames, 4, false);
            SKRect rect = new SKRect((float)lay.X, (float)lay.Y, (float)(lay.X + lay.W), (float)(lay.Y + lay.H));
            for (int i = 0; i < frames.Count; i++)
            {
                int shk;
                if (i < 4)
                {
                    shk = shakes[i % 4];
                }
                else
                {
                    int j = (i - 4) % 4;
                    shk = shakes[j + 4];
                }
                float ox = 0;
                float oy = 0;
                // Splits the signed amplitude into x and y parts from the layer angle. At angle 30
                // the angle lies in (0, 90], so oy = sin 30° · shk and ox = cos 30° · shk, about
                // 0.87 · shk. At angle 0 the else branch gives ox = 0 and oy = shk. DrawText
                // applies OX and OY after rotating the canvas.
                if (shk != 0)
                {
                    int ag = lay.Angle % 90;
                    int ag2 = lay.Angle % 360;
                    if ((ag2 > 0 && ag2 <= 90) || (ag2 > 180 && ag2 <= 270))
                    {
                        oy = Convert.ToSingle(Math.Sin(ag * Math.PI / 180) * shk);
                        ox = Convert.ToSingle(Math.Cos(ag * Math.PI / 180) * shk);
                    }
                    else
                    {
                        ox = Convert.ToSingle(Math.Sin(ag * Math.PI / 180) * shk);
                        oy = Convert.ToSingle(Math.Cos(ag * Math.PI / 180) * shk);
                    }
                }

                Alay text = new Alay
                {
                    IsImg = false,
                    Angle = lay.Angle,
                    ZIndex = lay.ZIndex,
                    FontFamily = lay.FontFamily.FamilyNames.First().Value,
                    FontSize = lay.FontSize,
                    Text = lay.Text,
                    FontWeight = lay.FontWeight.ToOpenTypeWeight(),
                    Color = lay.Color.ToString(),
                    Rect = rect,
                    OX = ox,
                    OY = oy,
                };
                frames[i].Alays.Add(text);
            }
            return frames;
        }

        /// <summary>
        /// Uses a five-step blink cycle. The text is drawn on steps 0 and 4 and replaced by an
        /// empty string on steps 1 to 3, so each 5-frame run shows, hides three times, then shows
        /// again.
        /// </summary>
        static List<AFrame> TextLayTwinkle(List<AFrame> frames, GLayer lay)
        {
            bool[] isTwinkle = new bool[] { false, true, true, true, false };
            frames = CountMinFrames(frames, 5, false);
            SKRect rect = new SKRect((float)lay.X, (float)lay.Y, (float)(lay.X + lay.W), (float)(lay.Y + lay.H));
            for (int i = 0; i < frames.Count; i++)
            {
                Alay text = new Alay
                {
                    IsImg = false,
                    Angle = lay.Angle,
                    ZIndex = lay.ZIndex,
                    FontFamily = lay.FontFamily.FamilyNames.First().Value,
                    FontSize = lay.FontSize,
                    Text = isTwinkle[i % 5] ? "" : lay.Text,
                    FontWeight = lay.FontWeight.ToOpenTypeWeight(),
                    Color = lay.Color.ToString(),
                    Rect = rect
                };
                frames[i].Alays.Add(text);
            }
            return frames;
        }
        /// <summary>
        /// Needs at least four frames and stores the frame position in Index. DrawTextGradients
        /// uses Index to shift its texture sideways.
        /// </summary>
        static List<AFrame> TextLayGradients(List<AFrame> frames, GLayer lay)
        {
            frames = CountMinFrames(frames, 4, false);
            SKRect rect = new SKRect((float)lay.X, (float)lay.Y, (float)(lay.X + lay.W), (float)(lay.Y + lay.H));
            for (int i = 0; i < frames.Count; i++)
            {
                Alay text = new Alay
                {
                    IsImg = false,
                    Angle = lay.Angle,
                    ZIndex = lay.ZIndex,
                    FontFamily = lay.FontFamily.FamilyNames.First().Value,
                    FontSize = lay.FontSize,
                    Text = lay.Text,
                    FontWeight = lay.FontWeight.ToOpenTypeWeight(),
                    Color = lay.Color.ToString(),
                    Rect = rect,
                    Effects = lay.Effects,
                    Index = i,
                };
                frames[i].Alays.Add(text);
            }
            return frames;
        }

        /// <summary>
        /// Requires at least Length·2 + 2 frames, for example 8 for "abc". Each loop pass fills a
        /// pair of frames, i and i+1, with one shared overlay object. That makes each typing step
        /// last two frames.
        /// </summary>
        static List<AFrame> TextLayTyping(List<AFrame> frames, GLayer lay)
        {
            frames = CountMinFrames(frames, lay.Text.Length* 2+2, false);

            SKRect rect = new SKRect((float)lay.X, (float)lay.Y, (float)(lay.X + lay.W), (float)(lay.Y + lay.H));
            for (int i = 0; i < frames.Count; i += 2)
            {
                Alay txt = new Alay
                {
                    IsImg = false,
                    Angle = lay.Angle,
                    ZIndex = lay.ZIndex,
                    FontFamily = lay.FontFamily.FamilyNames.First().Value,
                    FontSize = lay.FontSize,
                    FontWeight = lay.FontWeight.ToOpenTypeWeight(),
                    Color = lay.Color.ToString(),
                    Rect = rect,
                    Effects = lay.Effects,
                    Index = i,
                };
                // k is the number of characters revealed minus one, and it wraps every Length + 1
                // pairs. For "abc": i=0 gives k=0 and "a|", because 0 % 3 == 0. i=2 gives "ab"
                // with no bar. i=4 gives k=2, which is at least Length − 1, so the full "abc". i=6
                // gives k=3 and also the full text, which holds the finished word for an extra
                // pair.
                var k = i / 2 % (lay.Text.Length + 1);
                if (k >= lay.Text.Length - 1)
                    txt.Text = lay.Text;
                else
                    txt.Text = lay.Text.Substring(0, k + 1) + (i % 3 == 0 ? "|" : "");
                frames[i].Alays.Add(txt);
                // With an odd frame count the last frame has no partner, so the pairing stops at
                // the list end.
                if (i + 1 < frames.Count) frames[i + 1].Alays.Add(txt);

            }
            return frames;
        }

        /// <summary>
        /// Requires at least as many frames as the text has characters and records Index, which
        /// DrawTextFault reads to choose one of its six glitch steps.
        /// </summary>
        static List<AFrame> TextLayFault(List<AFrame> frames, GLayer lay)
        {

            frames = CountMinFrames(frames, lay.Text.Length, false);
            SKRect rect = new SKRect((float)lay.X, (float)lay.Y, (float)(lay.X + lay.W), (float)(lay.Y + lay.H));
            for (int i = 0; i < frames.Count; i++)
            {
                Alay text = new Alay
                {
                    IsImg = false,
                    Angle = lay.Angle,
                    ZIndex = lay.ZIndex,
                    FontFamily = lay.FontFamily.FamilyNames.First().Value,
                    FontSize = lay.FontSize,
                    Text = lay.Text,
                    FontWeight = lay.FontWeight.ToOpenTypeWeight(),
                    Color = lay.Color.ToString(),
                    Rect = rect,
                    Effects = lay.Effects,
                    Index = i,
                };
                frames[i].Alays.Add(text);
            }
            return frames;
        }


        /// <summary>
        /// Renders each frame on a w×h RGBA canvas and appends it to a GIF written at saveFile. The
        /// parent folder of saveFile is created if it is missing.
        /// </summary>
        static void Draw(List<AFrame> frames, int w, int h, string bgColor, bool isRound, string saveFile, string dir, int quality)
        {
            FileInfo fileInfo = new FileInfo(saveFile);
            if (!fileInfo.Directory.Exists) fileInfo.Directory.Create();
            // Path.GetTempFileName creates an empty file in the system temp folder. Only its name,
            // with ".tmp" removed, is reused for a new folder under dir, and the temp file is
            // deleted right after.
            DirectoryInfo tmpd = new DirectoryInfo(Path.GetTempFileName());
            var tmpdir = Path.Combine(dir, tmpd.Name.Replace(".tmp", ""));
            if (!Directory.Exists(tmpdir)) Directory.CreateDirectory(tmpdir);
            File.Delete(tmpd.FullName);
            using (var ms = File.Create(saveFile))
            {
                // A local colour table per frame with at most 256 colours and full transparency.
                // The encoder options are passed exactly as set here.
                var gfile = new GifFile(ms)
                {
                    UseGlobalColorTable = false,
                    TransparentColor = Colors.Transparent,
                    MaximumNumberColor = 256,
                    UseFullTransparency = true,
                    SamplingFactor = 15,
                };
                using (gfile)
                {

                    int channel = 0;
                    // Every frame is added as a full-size rectangle anchored at the origin.
                    var rect = new System.Windows.Int32Rect(0, 0, w, h);
                    SKImageInfo spec = new SKImageInfo(w, h, SKColorType.Rgba8888);
                    foreach (var item in frames)
                    {
                        using (SKBitmap bitmap = new SKBitmap(spec))
                        {
                            using (SKCanvas canvas = new SKCanvas(bitmap))
                            {
                                // Paint order is background, then the fitted source picture, then
                                // overlays in ascending ZIndex. LINQ OrderBy is stable, so
                                // overlays with equal ZIndex keep the order their layers were
                                // applied.
                                Background(canvas, bgColor, spec.Rect);
                                DrawFrameBitmap(canvas, item.FileName, spec.Width, spec.Height, item.Angle, item.FlipX, item.FlipY, isRound);
                                var alays = item.Alays.OrderBy(o => o.ZIndex).ToArray();

                                foreach (var lay in alays)
                                {
                                    if (lay.IsImg)
                                    {
                                        // The logo bytes are decoded again for each frame. Save
                                        // and Restore keep the rotation about the rectangle centre
                                        // from leaking into the next overlay.
                                        using var image = SKImage.FromEncodedData(lay.Img);
                                        canvas.Save();
                                        canvas.RotateDegrees(lay.Angle, lay.Rect.MidX, lay.Rect.MidY);
                                        canvas.DrawImage(image, lay.Rect, null);
                                        canvas.Restore();

                                    }
                                    else
                                    {
                                        // Shadow, Gradients, Fault and Typing have their own
                                        // drawing methods. None, Zoom, Twinkle and Shake all use
                                        // DrawText, which reads the font size, text and OX/OY
                                        // values those handlers prepared.
                                        if (lay.Effects == Effects.Shadow)
                                        {
                                            DrawTextShadow(canvas, lay);
                                        }
                                        else if (lay.Effects == Effects.Gradients)
                                        {
                                            DrawTextGradients(canvas, lay);
                                        }
                                        else if (lay.Effects == Effects.Fault)
                                        {
                                            DrawTextFault(canvas, lay);
                                        }
                                        else if (lay.Effects == Effects.Typing)
                                        {
                                            DrawTextTyping(canvas, lay);
                                        }
                                        else
                                        {
                                            DrawText(canvas, lay);
                                        }
                                    }
                                }
                                // Converts the Skia bitmap to raw bytes by encoding it to PNG in
                                // memory and decoding that with System.Drawing. The quality
                                // argument goes to the PNG encode.
                                using (MemoryStream ns = new MemoryStream())
                                {
                                    using (SKData encoded = bitmap.Encode(SKEncodedImageFormat.Png, quality)) encoded.SaveTo(ns);
                                    using (Bitmap image = new Bitmap(ns))
                                    {
                                        // channel is 4 for 32-bit ARGB and 3 for 24-bit RGB, so a
                                        // 100×50 ARGB frame copies 100·50·4 = 20,000 bytes from
                                        // Scan0.
                                        if (image.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb) channel = 4;
                                        else if (image.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb) channel = 3;
                                        var data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, image.PixelFormat);
                                        var bytes = new byte[image.Width * image.Height * channel];
                                        Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
                                        // The delay is passed in the milliseconds set by Generate
                                        // or by the splitting step.
                                        gfile.AddFrame(bytes, rect, item.Delay, false);
                                        image.UnlockBits(data);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Removes the folder created from the temp file name at the start.
            Directory.Delete(tmpdir);
        }

        /// <summary>
        /// Splits each frame into pieces of at most 100 ms while keeping its total time. For a 250
        /// ms frame: l = 2, there is a remainder, and j = 3, giving 100, 100 and 50. A 300 ms frame
        /// gives three 100 ms pieces, and an 80 ms frame stays as one piece. Every new frame copies
        /// position, angle and flips but starts with an empty overlay list.
        /// </summary>
        static List<AFrame> SplitFrameBy100(List<AFrame> items)
        {
            List<AFrame> fs = new List<AFrame>();
            foreach (var item in items)
            {
                if (item.Delay < 100)
                {
                    fs.Add(new AFrame
                    {
                        FileName = item.FileName,
                        Delay = item.Delay,
                        X = item.X,
                        Y = item.Y,
                        H = item.H,
                        W = item.W,
                        Angle = item.Angle,
                        FlipX = item.FlipX,
                        FlipY = item.FlipY,
                        Alays = new List<Alay>()
                    });
                    continue;
                }
                var l = item.Delay / 100;
                var mod = item.Delay % 100 > 0;
                var j = l + (mod ? 1 : 0);
                for (int i = 0; i < j; i++)
                {
                    if (mod && i == j - 1)
                    {
                        fs.Add(new AFrame
                        {
                            FileName = item.FileName,
                            Delay = item.Delay % 100,
                            X = item.X,
                            Y = item.Y,
                            H = item.H,
                            W = item.W,
                            Angle = item.Angle,
                            FlipX = item.FlipX,
                            FlipY = item.FlipY,
                            Alays = new List<Alay>()
                        });
                    }
                    else
                        fs.Add(new AFrame
                        {
                            FileName = item.FileName,
                            Delay = 100,
                            X = item.X,
                            Y = item.Y,
                            H = item.H,
                            W = item.W,
                            Angle = item.Angle,
                            FlipX = item.FlipX,
                            FlipY = item.FlipY,
                            Alays = new List<Alay>()
                        });
                }
            }
            return fs;
        }

        /// <summary>
        ///  补齐最少帧
        /// </summary>
        static List<AFrame> CountMinFrames(List<AFrame> items, int ml, bool multiple = false)
        {
            // When there are more frames than ml, each frame is cloned once. Otherwise the whole
            // list is repeated ceil(ml / count) times. With 3 frames and ml = 4, l = 1 + 1 = 2,
            // giving 6 clones. With 4 frames and ml = 4, l = 1, giving 4 clones in the same order.
            List<AFrame> fs = new List<AFrame>();
            int k = items.Count;
            if (k > ml)
            {
                foreach (var item in items)
                {
                    fs.Add(item.Clone());
                }
                return fs;
            }
            int l = ml / k + (ml % k > 0 ? 1 : 0);
            for (int t = 0; t < l; t++)
            {
                foreach (var item in items)
                {
                    fs.Add(item.Clone());
                }
            }
            return fs;
        }
        /// <summary>
        /// Draws text rotated about the overlay's centre and centred on it. The measured bounds are
        /// relative to the baseline origin, so the origin is the rectangle centre minus the bounds
        /// centre. For a centre of (100, 50) and bounds centre of (40, −8), the origin is (60, 58)
        /// before OX and OY are added.
        /// </summary>
        static void DrawText(SKCanvas canvas, Alay lay)
        {
            using (SKTypeface typeface = SKTypeface.FromFamilyName(lay.FontFamily, lay.FontWeight, 0, SKFontStyleSlant.Upright))
            {
                using (SKFont font = new SKFont(typeface: typeface, size: lay.FontSize, scaleX: 1.0f, skewX: 0.0f))
                {
                    using (SKPaint paint = new SKPaint(font: font))
                    {
                        canvas.Save();
                        SKRect textSize = default;
                        // Text that starts with this prefix draws nothing.
                        if (!lay.Text.StartsWith("#-#-|"))
                        {
                            paint.Color = SKColor.Parse(lay.Color);
                            paint.TextAlign = SKTextAlign.Left;

                            canvas.RotateDegrees(lay.Angle, lay.Rect.MidX, lay.Rect.MidY);

                            paint.MeasureText(lay.Text, ref textSize);
                            canvas.DrawText(lay.Text, lay.OX + (lay.Rect.MidX - textSize.MidX), lay.OY + (lay.Rect.MidY - textSize.MidY), paint);
                        }
                        canvas.Restore();
                    }
                }
            }
        }
        /// <summary>
        /// Draws the text twice at the same spot: first in black through a blur mask of sigma 2.5,
        /// then sharp in the layer colour on top. The text is anchored at the rectangle's left edge
        /// with its baseline one font size below the top. No rotation or OX/OY offset is applied.
        /// </summary>
        static void DrawTextShadow(SKCanvas canvas, Alay lay)
        {
            using (SKTypeface typeface = SKTypeface.FromFamilyName(lay.FontFamily, lay.FontWeight, 0, SKFontStyleSlant.Upright))
            {
                using (SKFont font = new SKFont(typeface: typeface, size: lay.FontSize, scaleX: 1.0f, skewX: 0.0f))
                {
                    using (SKPaint paint = new SKPaint(font: font)
                    {
                        Color = SKColors.Black,
                    })
                    {
                        paint.MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 2.5f);
                        canvas.DrawText(lay.Text, lay.Rect.Left, lay.Rect.Top + paint.TextSize, paint);
                        paint.Color = SKColor.Parse(lay.Color);
                        paint.MaskFilter = null;
                        canvas.DrawText(lay.Text, lay.Rect.Left, lay.Rect.Top + paint.TextSize, paint);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the centred text with a tiled image from the application resources instead of a
        /// flat colour, clipped to the overlay rectangle and rotated when the angle is not a
        /// multiple of 360.
        /// </summary>
        static void DrawTextGradients(SKCanvas canvas, Alay lay)
        {
            using var typeface = SKTypeface.FromFamilyName(lay.FontFamily, lay.FontWeight, 0, SKFontStyleSlant.Upright);
            using var font = new SKFont(typeface: typeface, size: lay.FontSize, scaleX: 1.0f, skewX: 0.0f);
            using var paint = new SKPaint(font: font) { Color = SKColor.Parse(lay.Color) };

            var rc = lay.Rect;
            SKRect s = default;
            paint.MeasureText(lay.Text, ref s);
            var uriSource = new Uri("pack://application:,,,/Resources/img/jb.png", UriKind.Absolute);
            using var stream=Application.GetResourceStream(uriSource).Stream;
            using var bitmap = SKBitmap.Decode(stream);
            // The texture moves 40 px to the right per Index step and repeats every 25 steps.
            // Index 3 gives 120 px, and Index 26 gives 40 px again.
            using var shader = SKShader.CreateBitmap(bitmap,SKShaderTileMode.Repeat, SKShaderTileMode.Repeat)
                .WithLocalMatrix(SKMatrix.CreateTranslation(40 * (lay.Index % 25), 0));
            paint.Shader = shader;
            canvas.Save();
            if (lay.Angle % 360 != 0)
                canvas.RotateDegrees(lay.Angle, rc.MidX, rc.MidY);
            canvas.ClipRect(rc, SKClipOperation.Intersect);

            canvas.DrawText(lay.Text, lay.Rect.MidX-s.MidX, lay.Rect.MidY-s.MidY, paint);
            canvas.Restore();
        }

        /// <summary>
        /// Draws a six-step glitch chosen by Index % 6. cs sets the drop-shadow offset for each
        /// step. On steps 0 and 3, sm cuts out a thin horizontal band that is redrawn shifted, and
        /// ds sets how far that band moves down.
        /// </summary>
        static void DrawTextFault(SKCanvas canvas, Alay lay)
        {
            var cs = new SKPoint[] { new(0, 0), new SKPoint(1, 0), new SKPoint(2, 0), new SKPoint(2, 0), new SKPoint(0, 0), new SKPoint(-4, 0) };
            var ds = new int[] { 2, 1, 0, 3, 0, 0 };
            var sm = new float[] { -0.25f, 0, 0, 0.25f, 0, 0 };

            using (SKTypeface typeface = SKTypeface.FromFamilyName(lay.FontFamily, lay.FontWeight, 0, SKFontStyleSlant.Upright))
            {
                using (SKFont font = new SKFont(typeface: typeface, size: lay.FontSize, scaleX: 1.0f, skewX: 0.0f))
                {
                    using SKPaint paint = new SKPaint(font: font) { Color = SKColor.Parse(lay.Color), };
                    var r = lay.Rect;
                    SKRect s = default;
                    paint.MeasureText(lay.Text, ref s);
                    int k = lay.Index % 6;
                    canvas.Save();

                    if (lay.Angle % 360 != 0)
                        canvas.RotateDegrees(lay.Angle, r.MidX, r.MidY);

                    canvas.ClipRect(r, SKClipOperation.Intersect);

                    // The outer rectangle is clockwise and the band counter-clockwise. Under the
                    // default winding fill they cancel inside the band, so clipping to this path
                    // leaves a gap where the slice will be drawn.
                    SKPath path = new SKPath();
                    path.AddRect(r, SKPathDirection.Clockwise);

                    // The band is 3 px tall at the vertical centre, widened 10 px on each side and
                    // moved by a quarter of the text height. For 40 px tall text, step 0 moves it
                    // up 10 and step 3 moves it down 10.
                    var rs = new SKRect(r.Left, r.MidY, r.Right, r.MidY + 3);

                    if (sm[lay.Index % sm.Length] != 0)
                    {
                        rs.Inflate(10, 0);
                        rs.Offset(0, s.Height * sm[lay.Index % sm.Length]);
                        path.AddRect(rs, SKPathDirection.CounterClockwise);
                    }
                    canvas.ClipPath(path, SKClipOperation.Intersect);

                    paint.ImageFilter = SKImageFilter.CreateDropShadow(cs[k].X, cs[k].Y, 0.5f, 0.5f, new SKColor(0, 230, 204, 150));
                    paint.Color = SKColor.Parse(lay.Color);

                    canvas.DrawText(lay.Text, r.MidX-s.MidX, r.MidY- s.MidY, paint);
                    // Step 5 draws the text again with a second shadow at x offset −8 (−4 from cs
                    // minus 4 more) in another translucent colour.
                    if (k == 5)
                    {
                        paint.ImageFilter = SKImageFilter.CreateDropShadow(cs[k].X -4, cs[k].Y, 0.5f, 0.5f, new SKColor(230, 70, 182, 100));
                        canvas.DrawText(lay.Text, r.MidX-s.MidX, r.MidY-s.MidY, paint);
                    }
                    canvas.Restore();

                    // Restore has removed the rotation and both clips, so the slice is drawn
                    // unrotated. It is clipped to the band, moved 7 px right and ds px down (2 on
                    // step 0, 3 on step 3), and drawn 2 px left with no shadow.
                    if (sm[lay.Index % sm.Length] != 0)
                    {
                        canvas.Save();
                        canvas.ClipRect(rs, SKClipOperation.Intersect);
                        canvas.Translate(7, ds[lay.Index % ds.Length]);
                        paint.ImageFilter = null;
                        canvas.DrawText(lay.Text, r.MidX - s.MidX-2, r.MidY -s.MidY, paint);
                        canvas.Restore();
                    }
                }
            }
        }
        /// <summary>
        /// 文本绘制打字机
        /// </summary>
        static void DrawTextTyping(SKCanvas canvas, Alay lay)
        {
            // Blank text, including the empty final strings a Typing layer can produce, draws
            // nothing.
            if(string.IsNullOrWhiteSpace(lay.Text))
            {
                return;
            }
            using (SKTypeface typeface = SKTypeface.FromFamilyName(lay.FontFamily, lay.FontWeight, 0, SKFontStyleSlant.Upright))
            {
                using (SKFont font = new SKFont(typeface: typeface, size: lay.FontSize, scaleX: 1.0f, skewX: 0.0f))
                {
                    using SKPaint paint = new SKPaint(font: font) { Color = SKColor.Parse(lay.Color), TextAlign = SKTextAlign.Center };
                    SKRect s = default;
                    paint.MeasureText(lay.Text, ref s);
                    canvas.Save();
                    // Rotates only for a positive remainder; an angle whose remainder is zero or
                    // negative is drawn unrotated.
                    if (lay.Angle % 360> 0)
                    {
                        canvas.RotateDegrees(lay.Angle, lay.Rect.MidX, lay.Rect.MidY);
                    }
                    int t = Convert.ToInt32(lay.Rect.MidY - s.MidY);
                    canvas.DrawText(lay.Text, lay.Rect.MidX, t, paint);
                    canvas.Restore();
                }
            }
        }
        /// <summary>
        /// A value starting with '#' is parsed as a colour, for example "#FF0000" gives red, and an
        /// unparsable one such as "#zz" gives black. Any other value leaves the frame transparent.
        /// </summary>
        static void Background(SKCanvas canvas, string background, SKRect rect)
        {
            canvas.Clear();
            if (background.StartsWith("#"))
            {
                if (SKColor.TryParse(background, out SKColor color))
                {
                    canvas.Clear(color);
                }
                else
                    canvas.Clear(SKColors.Black);

            }
            else
            {
                canvas.Clear(SKColors.Transparent);
            }
        }
        /// <summary>
        /// Decodes the source file for each frame and fits it inside w×h keeping its aspect ratio,
        /// centred. A 200×100 source in a 100×100 frame becomes 100×50 placed at (0, 25).
        /// </summary>
        static void DrawFrameBitmap(SKCanvas canvas, string fileName,
            int w, int h, float angle = 0, bool flipx = false, bool flipy = false, bool isRound = false)
        {
            using SKBitmap source = SKBitmap.Decode(fileName);
            var t = SKRectI.Create(w, h).AspectFit(source.Info.Size);
            using var resizedBitmap = new SKBitmap(t.Width, t.Height,false);
            source.ScalePixels(resizedBitmap, SKFilterQuality.High);
            canvas.Save();
            // Clips to a centred circle whose diameter is the shorter side. For w=200 and h=100,
            // a=100, b=50 and c=0, giving rectangle (50, 0, 150, 100) with radius 50.
            if (isRound)
            {
                float a = Math.Min(w, h);
                var b = (w - a) / 2;
                var c = (h - a) / 2;
                canvas.ClipRoundRect(new SKRoundRect(new SKRect(b, c, a + b, a + c), a / 2), SKClipOperation.Intersect);
            }
            if (angle % 360 != 0)
                canvas.RotateDegrees(angle, t.MidX, t.MidY);
            // A negative scale about the fitted centre mirrors the picture in place. Flips are
            // applied after the rotation in the transform.
            canvas.Scale(flipx ? -1 : 1, flipy ? -1 : 1, t.MidX, t.MidY);
            canvas.DrawBitmap(resizedBitmap, t);
            canvas.Restore();
        }

    }
}
