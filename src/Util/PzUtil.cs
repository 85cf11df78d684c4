/*
 * Builds an animated GIF that tiles several pictures, still images or GIFs, into a bordered grid
 * chosen by a two-character layout code. Generate first turns each cell's source into timed
 * pieces: DecodeCell splits the source, and DecodeLayout pads every cell out to the longest cell's
 * end. GetFrameByDelay then walks that shared timeline and cuts a new output frame wherever any
 * cell's piece ends. For each cut, DrawImg passes the active pieces to the matching DrawLayout
 * method. That method draws each piece's cropped, scaled and optionally rotated picture into its
 * cell rectangle, fills everything outside the cells with the border colour, and saves the canvas
 * as a PNG in the temp directory. Generate finally reads those PNGs back in order, copies their
 * raw pixel bytes and appends them to the GIF encoder with each frame's delay.
 */
using GifClient.Controls;
using Serilog;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace GifClient.Util
{
    /// <summary>
    /// Holds only the output path and the temp directory, so Generate can run more than once on the
    /// same instance. Each run writes its composed frames into temp as pz0.png, pz1.png and so on,
    /// replacing files of the same name from an earlier run. Decoded GIF frames go into the same
    /// directory under fresh GUID names.
    /// </summary>
    public class PzUtil
    {
        /// <summary>
        /// Directory for every intermediate file: the PNGs that DecodeCell extracts from GIF
        /// sources and the composed frames that GetFrameByDelay writes.
        /// </summary>
        private string temp;
        /// <summary>
        /// Path of the output GIF. Generate opens it with File.Create, so an existing file at this
        /// path is truncated and overwritten.
        /// </summary>
        private string saveFile;

        /// <summary>
        /// Only stores the two paths; no file is read or written until Generate runs.
        /// </summary>
        public PzUtil(string save, int quality, string temp)
        {
            this.temp = temp;
            saveFile = save;
        }

        /// <summary>
        /// w and h are the unscaled canvas size, and layoutType picks both the cell count and the
        /// geometry. items supplies one PzLayItem per cell, in cell order. scale multiplies the
        /// canvas size, the border width and every cell's crop rectangle. items must have at least
        /// as many entries as the layout has cells, or DecodeLayout throws on the index. The output
        /// file is opened only after all frame PNGs exist, so an exception while decoding or
        /// drawing leaves no new GIF behind.
        /// </summary>
        public void Generate(int w, int h, string layoutType, List<PzLayItem> items, int borderWidth, string borderColor, float scale)
        {
            //画布的尺寸
            var imgW = System.Convert.ToInt32(w * scale);
            // Convert.ToInt32 rounds to the nearest integer instead of truncating, with halves
            // going to the even neighbour. For example, w = 333 and scale = 1.5 give 499.5, which
            // becomes 500; the border width below is rounded the same way.
            var imgH = System.Convert.ToInt32(h * scale);

            //根据画图类型和分割框尺寸解析每个分割框涉及的帧
            var pairs = DecodeLayout(layoutType, items);
            //根据每个时刻内组成的画面
            var frames = GetFrameByDelay(imgW, imgH, pairs, layoutType, System.Convert.ToInt32(borderWidth * scale), borderColor, scale);
            // The nested using disposes the encoder before the stream, so anything the encoder
            // writes on dispose still reaches the open file.
            using (FileStream stream = File.Create(saveFile))
            {
                using (var gif = new Gif.Encoder.GifFile(stream)
                {
                    UseGlobalColorTable = false,
                    TransparentColor = System.Windows.Media.Colors.Transparent,
                    MaximumNumberColor = 256,
                    UseFullTransparency = true,
                    SamplingFactor = 1
                })
                {
                    // Bytes per pixel, chosen below from each frame's pixel format: 4 for 32-bit
                    // ARGB, 3 for 24-bit RGB.
                    int numChannel = 0;
                    // One rectangle serves every frame, because each composed PNG is exactly imgW
                    // by imgH pixels and covers the whole canvas.
                    Int32Rect rect = new Int32Rect(0, 0, imgW, imgH);
                    // frames is already in playback order, so the GIF frames follow the timeline
                    // built by GetFrameByDelay.
                    foreach (var fr in frames)
                    {
                        // Each composed PNG is reopened through System.Drawing to reach its raw
                        // pixels; the using block releases the file before the next frame is
                        // loaded.
                        using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(fr.FileName))
                        {
                            if (bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                            {
                                numChannel = 4;
                            }
                            else if (bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
                            {
                                numChannel = 3;
                            }
                            //BitmapData 是System.Drawing.Imaging命名空间下的BitmapData 
                            System.Drawing.Imaging.BitmapData data = bitmap.LockBits(
                                new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                                bitmap.PixelFormat
                            );
                            //image 就是转换后的数组了
                            byte[] image = new byte[bitmap.Width * bitmap.Height * numChannel];

                            // Copies image.Length bytes from the locked bitmap's first scan line
                            // into the managed array. For example, a 450 by 300 frame at 4
                            // channels is 540,000 bytes.
                            System.Runtime.InteropServices.Marshal.Copy(data.Scan0, image, 0, image.Length);

                            // fr.Delay is the length of this frame's segment on the timeline, in
                            // the same units as the delays read from the GIF sources.
                            gif.AddFrame(image, rect, fr.Delay, false);
                            // The pixels were already copied into image, so the lock is only
                            // needed for the Marshal.Copy above.
                            bitmap.UnlockBits(data);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cuts the shared timeline into segments, one output frame per segment. Each pass starts
        /// one past the previous cut, gathers the active piece of each cell, moves the cut to the
        /// earliest End among them, draws those pieces into pz{n}.png and records the segment
        /// length as the delay. Example: cell 0 is a GIF with pieces [0,100] and [101,200], and
        /// cell 1 is a still padded to [0,200]. At t = 1 the minimum End is 100, so frame 0 lasts
        /// 100. At t = 101 the minimum End is 200, so frame 1 lasts 100. The cut now equals maxEnd
        /// and the loop ends.
        /// </summary>
        private List<FrameBase> GetFrameByDelay(int w, int h, List<FramePar> pairs, string layoutType, int bWidth, string bColor, float scale)
        {
            var baseFrames = new List<FrameBase>();
            // Current cut position on the timeline, in the delay units of the sources; it only
            // grows.
            var allDelay = 0;//总时间
            // End of the previous segment, subtracted to turn the absolute cut position into a
            // per-frame delay.
            var lastMaxDelay = 0;  //前一次累积时间
            // Numbers the composed PNG files and the output frames together.
            int fileNameIndex = 0;
            // Loop bound. Max throws InvalidOperationException when pairs is empty, which is what
            // DecodeLayout returns for a layout code it has no case for.
            int maxEnd = pairs.Max(o => o.End);
            do
            {
                // Stepping one past the last cut reaches the next pieces, because ranges are
                // inclusive integers and a follow-on piece starts at the previous End + 1. The
                // Where keeps pieces with Start <= t <= End. Sorting by Start descending before
                // grouping by Index puts the latest-starting active piece first within each cell,
                // and that is the piece DrawColRow's Find picks. The Min then moves the cut to the
                // first End among them, so no cell changes picture inside a segment.
                allDelay += 1; //时间累加 
                //allDelay时间内组成图片的素材
                var list = pairs.Where(o => o.Start <= allDelay && allDelay <= o.End).OrderByDescending(o => o.Start).GroupBy(o => o.Index)
                    .SelectMany(x => x).ToList();
                //重新计算allDelay allDelay取allDelay时内各个图形素材中持续最小的值（即保证每个画面正确）
                allDelay = list.Min(o => o.End);

                // Composed frames are named by their position in the output, so frame n always
                // reads from pz{n}.png.
                var fileName = System.IO.Path.Combine(temp, $"pz{fileNameIndex}.png"); //前缀：同一目录里 GenerateViewModel 导入的图片叫 1.png、2.png…
                //获取每一秒内的图片
                DrawImg(list, w, h, bWidth, bColor, layoutType, scale, fileName);  //几个分割框,象限点位置初始化
                                                                                   //计算delay
                var currDelay = fileNameIndex == 0 ? allDelay : allDelay - lastMaxDelay;
                // The delay is the segment length: this cut minus the previous cut. On the first
                // pass lastMaxDelay is still 0, so both branches of the choice give allDelay. In
                // the example above the delays are 100 and 100, summing to maxEnd.
                baseFrames.Add(new FrameBase()
                {
                    FileName = fileName,
                    Delay = currDelay
                });
                fileNameIndex = fileNameIndex + 1;
                // Remember this cut so that the next segment's delay is measured from it.
                lastMaxDelay = allDelay;
            } while (allDelay < maxEnd);
            // One FrameBase per segment, in time order. Their delays add up to the last cut, which
            // is the first cut at or beyond maxEnd.
            return baseFrames;
        }

        /// <summary>
        /// Expands each cell's source into timed FramePar pieces tagged with the cell's Index, then
        /// pads the cells so that all of them last as long as the longest one. The layout code
        /// fixes how many items are read. Codes 00 and 01 read 2. Codes 02 to 05, 07 and 08 read 3.
        /// Codes 06, 09, 10 and 11 read 4. Code 12 reads 6, and 13 reads 9. Any other code matches
        /// no case and yields an empty list.
        /// </summary>
        private List<FramePar> DecodeLayout(string layoutType, List<PzLayItem> items)
        {
            List<FramePar> list = new List<FramePar>();
            switch (layoutType)
            {
                case "00":
                case "01":
                    {
                        list.AddRange(DecodeCell(items[0], 0));
                        list.AddRange(DecodeCell(items[1], 1));
                    }
                    break;
                case "02":
                case "03":
                case "04":
                case "05":
                case "07":
                case "08":
                    {
                        list.AddRange(DecodeCell(items[0], 0));
                        list.AddRange(DecodeCell(items[1], 1));
                        list.AddRange(DecodeCell(items[2], 2));
                    }
                    break;

                // 06 and 09 share this four-cell branch with 10 and 11, since their drawing
                // methods place four cells.
                case "10":
                case "11":
                case "06":
                case "09":
                    {
                        list.AddRange(DecodeCell(items[0], 0));
                        list.AddRange(DecodeCell(items[1], 1));
                        list.AddRange(DecodeCell(items[2], 2));
                        list.AddRange(DecodeCell(items[3], 3));
                    }
                    break;
                case "12":
                    {
                        list.AddRange(DecodeCell(items[0], 0));
                        list.AddRange(DecodeCell(items[1], 1));
                        list.AddRange(DecodeCell(items[2], 2));
                        list.AddRange(DecodeCell(items[3], 3));
                        list.AddRange(DecodeCell(items[4], 4));
                        list.AddRange(DecodeCell(items[5], 5));
                    }
                    break;
                case "13":
                    {
                        list.AddRange(DecodeCell(items[0], 0));
                        list.AddRange(DecodeCell(items[1], 1));
                        list.AddRange(DecodeCell(items[2], 2));
                        list.AddRange(DecodeCell(items[3], 3));
                        list.AddRange(DecodeCell(items[4], 4));
                        list.AddRange(DecodeCell(items[5], 5));
                        list.AddRange(DecodeCell(items[6], 6));
                        list.AddRange(DecodeCell(items[7], 7));
                        list.AddRange(DecodeCell(items[8], 8));
                    }
                    break;
            }
            //重新计算End值
            FramePar max = list.OrderByDescending(o => o.End).FirstOrDefault();
            //修正非最大item 最大结束时间不足的问题
            foreach (var item in list.GroupBy(o => o.Index).ToList())
            {
                // max is the piece with the largest End. OrderByDescending is stable and the list
                // is in cell order, so on a tie max comes from the lowest cell index. The cell
                // that owns max is skipped here because it already reaches max.End.
                if (item.Key != max.Index)
                {
                    // The grouping was materialised with ToList before the loop, so the list.Add
                    // below does not disturb the enumeration, and the added pieces are not
                    // revisited.
                    var f = item.ToList();
                    // A cell with a single piece, either a still image or a one-frame GIF, is
                    // stretched in place by setting its End to max.End. For example, a still's
                    // [0,1] becomes [0,200]. The assignment reaches the object held in list,
                    // because f holds the same FramePar references.
                    if (f.Count == 1)
                    {
                        f[0].End = max.End;
                    }
                    else
                    {
                        // A cell with several pieces keeps its own sequence and gets one extra
                        // piece running from its last End + 1 to max.End. That piece repeats its
                        // first piece's picture and placement. Example: pieces [0,50] and [51,100]
                        // against max.End 200 gain [101,200], which shows frame 0 again. If this
                        // cell already ends at max.End, the added Start lies past max.End and the
                        // piece is never active.
                        var lastEnd = f.Max(o => o.End);
                        list.Add(new FramePar()
                        {
                            Index = f[0].Index,
                            Angle = f[0].Angle,
                            FileName = f[0].FileName,
                            X = f[0].X,
                            Y = f[0].Y,
                            H = f[0].H,
                            W = f[0].W,
                            Scale = f[0].Scale,
                            IsStatic = f[0].IsStatic,
                            End = max.End,
                            Start = lastEnd + 1
                        });
                    }
                }
            }
            // Pieces come out in cell order with padding pieces last; GetFrameByDelay re-sorts
            // them at each cut.
            return list;
        }

        /// <summary>
        /// 解析gif中序列帧缓存的目录 每个帧的时间
        /// </summary>
        private List<FramePar> DecodeCell(PzLayItem item, int index)
        {
            // Turns one cell's source into a list of timed pieces. A GIF gives one piece per
            // frame, each saved to a GUID-named PNG in temp. Its inclusive ranges are laid end to
            // end: frame 0 starts at 0, and each later frame starts at the previous End + 1.
            // Example: delays 80, 0 and 120 become [0,80], [81,180] and [181,300], because the 0
            // is replaced by 100. A still image gives one piece that points at the original file,
            // with a range that DecodeLayout later stretches.
            List<FramePar> list = new List<FramePar>();
            if (item.IsGif)
            {
                // Running total of the delays of frames already added; each piece's End is this
                // total after its own delay.
                int elapsed = 0;
                using GifDecoder decoder = new GifDecoder(item.FileName);
                // The decoder declared with using is disposed at the end of this if block, after
                // every frame has been fetched.
                for (int i = 0; i < decoder.FrameCount; i++)
                {
                    // A fresh GUID name for each frame keeps pieces from different cells and
                    // different runs apart in the shared temp directory.
                    var file = System.IO.Path.Combine(temp, Guid.NewGuid().ToString() + ".png");
                    // The returned value is used as this frame's delay, and file is used as its
                    // picture path.
                    var gifDelay = decoder.GetFrame(i, file);
                    // Without this step, a 0 delay would make a piece whose Start is past its End,
                    // or [0,0] for frame 0, and the timeline in GetFrameByDelay, which starts at t
                    // = 1, would never show it.
                    if (gifDelay == 0) gifDelay = 100;
                    // Every piece carries the item's crop rectangle, scale and angle unchanged, so
                    // all frames of one GIF are placed identically in the cell.
                    list.Add(new FramePar()
                    {
                        Index = index,
                        X = (float)item.ImgX,
                        Y = (float)item.ImgY,
                        W = (float)item.ImgW,
                        H = (float)item.ImgH,
                        Scale = (float)item.ImgScale,
                        Angle = (int)item.Angle,
                        FileName = file,
                        Start = elapsed + (i == 0 ? 0 : 1),
                        End = elapsed + gifDelay
                    });
                    // Advance the total so that the next frame starts one past this End.
                    elapsed += gifDelay;
                }
            }
            else
            {
                // A still uses its original file directly, with no copy in temp, and is flagged
                // IsStatic.
                list.Add(new FramePar()
                {
                    Index = index,
                    IsStatic = true,
                    X = (float)item.ImgX,
                    Y = (float)item.ImgY,
                    W = (float)item.ImgW,
                    H = (float)item.ImgH,
                    Scale = (float)item.ImgScale,
                    Angle = (int)item.Angle,
                    FileName = item.FileName,
                    Start = 0,
                    End = 1 //此值后续需要重新计算
                });
            }

            return list;
        }


        #region 生成帧图片

        /// <summary>
        /// Resolves the border colour and hands one cut's active pieces to the layout method for
        /// layoutType. Each layout method draws the full imgw by imgh canvas and writes it to save.
        /// A code with no case draws nothing and writes no file.
        /// </summary>
        private void DrawImg(List<FramePar> list, int imgw, int imgh, int border, string color, string layoutType, float scale, string save)
        {
            // SKColor.TryParse reads hex colour strings such as #RRGGBB or #AARRGGBB; a string it
            // cannot parse falls back to black.
            if (!SKColor.TryParse(color, out SKColor skColor))
            {
                skColor = SKColors.Black;
            }
            switch (layoutType)
            {
                case "00":
                    DrawLayout00(list, imgw, imgh, border, skColor, scale, save);
                    break;
                case "01":
                    DrawLayout01(list, imgw, imgh, border, skColor, scale, save);
                    break;
                case "02":
                    DrawLayout02(list, imgw, imgh, border, skColor, scale, save);
                    break;
                case "03":
                    DrawLayout03(list, imgw, imgh, border, skColor, scale, save);
                    break;
                case "04":
                    DrawLayout04(list, imgw, imgh, border, skColor, scale, save);
                    break;
                case "05":
                    DrawLayout05(list, imgw, imgh, border, skColor, scale, save);
                    break;
                case "06":
                    DrawLayout06(list, imgw, imgh, border, skColor, scale, save);
                    break;
                case "07":
                    DrawLayout07(list, imgw, imgh, border, skColor, scale, save);
                    break;
                case "08":
                    DrawLayout08(list, imgw, imgh, border, skColor, scale, save);
                    break;
                case "09":
                    DrawLayout09(list, imgw, imgh, border, skColor, scale, save);
                    break;
                case "10":
                    DrawLayout10(list, imgw, imgh, border, skColor, scale, save);
                    break;
                case "11":
                    DrawLayout11(list, imgw, imgh, border, skColor, scale, save);
                    break;
                case "12":
                    DrawLayout12(list, imgw, imgh, border, skColor, scale, save);
                    break;
                case "13":
                    DrawLayout13(list, imgw, imgh, border, skColor, scale, save);
                    break;
            }

        }

        /// <summary>
        /// Draws the picture for cell index, using the first piece in list with that Index, which
        /// GetFrameByDelay has arranged to be the latest-starting active piece. The picture is
        /// rotated if needed and resized by its own Scale times the global scale. The rectangle at
        /// (|X|, |Y|) of size W by H, all times scale, is then cut from the resized bitmap and
        /// stretched onto the cell's bounds. Example: a 400 by 300 image with Scale 0.5 at scale 2
        /// stays 400 by 300, and X = -20, Y = 10, W = 150, H = 100 take the 300 by 200 region at
        /// (40, 20).
        /// </summary>
        private void DrawColRow(List<FramePar> list, int index, SKCanvas canvas, SKPath path, float scale)
        {
            var item = list.Find(o => o.Index == index);
            // A cell with no active piece is left undrawn; the border fill that follows does not
            // reach inside cell rectangles.
            if (item == null) return;

            // Angles that are whole multiples of 360, such as 0, -360 or 720, skip Rotate and
            // decode the file as is. Either way the bitmap is disposed at the end of the block.
            using (var bitmap = item.Angle % 360 == 0 ? SKBitmap.Decode(item.FileName) : Rotate(item.FileName, item.Angle))
            {
                // Target sizes round to the nearest integer; for example, a 301-pixel width at
                // Scale 0.5 and scale 1.5 gives 225.75, which becomes 226.
                using (var resizebitmap = bitmap.Resize(new SKImageInfo(System.Convert.ToInt32(bitmap.Width * item.Scale * scale), System.Convert.ToInt32(bitmap.Height * item.Scale * scale)), SKFilterQuality.Medium))
                {
                    // Math.Abs makes negative crop offsets positive before scaling is applied. The
                    // source rectangle is mapped onto path.Bounds, so the cell shows exactly the
                    // cropped region, stretched if the two aspect ratios differ.
                    canvas.DrawBitmap(resizebitmap, SKRect.Create(System.Math.Abs(item.X * scale), System.Math.Abs(item.Y * scale), item.W * scale, item.H * scale), path.Bounds);

                }
            }
        }

        /// <summary>
        /// Returns a new bitmap holding the image from fileName turned by angle degrees about its
        /// centre, sized to the rotated image's bounding box. The caller owns and disposes the
        /// result, as DrawColRow does with using. The decoded source is disposed before returning.
        /// </summary>
        public static SKBitmap Rotate(string fileName, double angle)
        { //数学计算这个自己算吧。。。
            using (var source = SKBitmap.Decode(fileName))
            {
                //旋转角度的数学计算
                var radians = angle * Math.PI / 180;
                // Absolute values keep the bounding box positive in every quadrant; for example,
                // 120° and 60° both give |sin| 0.866 and |cos| 0.5, so the box size is the same.
                var sin = (float)Math.Abs(Math.Sin(radians));
                var cos = (float)Math.Abs(Math.Cos(radians));
                int wpic = source.Width;
                int hpic = source.Height;
                // This is the bounding box of a wpic by hpic rectangle turned by the angle,
                // truncated toward zero. A 400 by 300 image at 90° gives 300 by 400. A 100 by 100
                // image at 45° gives 141.42…, stored as 141.
                int newWidth = (int)(cos * wpic + sin * hpic);
                int newHeight = (int)(cos * hpic + sin * wpic);

                // Created with isOpaque false, so the target has an alpha channel for the corners
                // that the turned image does not fill.
                var target = new SKBitmap(newWidth, newHeight, false);
                // The canvas is disposed before target is returned, so all drawing is finished by
                // then.
                using (var canvas = new SKCanvas(target))
                {
                    //旋转
                    canvas.Translate(newWidth / 2, newHeight / 2);
                    // The transforms compose right to left on each point: shift the source's
                    // centre to the origin, rotate, then move it to the centre of the new box. The
                    // halves use integer division, so for odd sizes the centre sits half a pixel
                    // off; for example, -301 / 2 is -150.
                    canvas.RotateDegrees((float)angle);
                    canvas.Translate(-wpic / 2, -hpic / 2);

                    //绘图
                    canvas.DrawBitmap(source,new SKPoint());
                }
                return target;
            }
        }

        /// <summary>
        /// Layout 00 places two cells side by side at full height. With border b, each cell is
        /// (imgw − 3b) / 2 wide and imgh − 2b tall, leaving a b-wide band around the outside and
        /// between the cells. Example: for 600 by 400 with b = 10, the cells are 285 by 380 at x =
        /// 10 and x = 305. The cells are drawn first, then the canvas minus the cell rectangles is
        /// filled with the border colour and written as a PNG. The other layout methods follow the
        /// same steps with their own geometry.
        /// </summary>
        private void DrawLayout00(List<FramePar> list, int imgw, int imgh, int border, SKColor color, float scale, string saveFrameImge)
        {
            var paint = new SKPaint { Color = color, IsStroke = false };
            //背景色
            SKPath skPathAll = new SKPath();
            // Starts as the full canvas; cutting each cell out of it below leaves exactly the
            // outer margin and the gutters.
            skPathAll.AddRect(SKRect.Create(0, 0, imgw, imgh), SKPathDirection.Clockwise);

            using (var bitmap = new SKBitmap(imgw, imgh))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    //重新计算分割块宽高(去4个边框 4个中间边框)
                    float cellW = (imgw - border * 3) / 2f;
                    float cellH = imgh - border * 2;
                    var path1 = new SKPath();//左
                    path1.AddRect(SKRect.Create(border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path2 = new SKPath();//右
                    path2.AddRect(SKRect.Create(border + cellW + border, border, cellW, cellH), SKPathDirection.Clockwise);
                    DrawColRow(list, 0, canvas, path1, scale);
                    DrawColRow(list, 1, canvas, path2, scale);
                    // Op returns a new path instead of changing skPathAll, hence the reassignment.
                    skPathAll = skPathAll.Op(path1, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path2, SKPathOp.Difference);
                    path1.Dispose();
                    path2.Dispose();
                    //背景色
                    canvas.DrawPath(skPathAll, paint);
                    skPathAll.Dispose();
                    // FileMode.Create truncates any frame file of the same name left by an earlier
                    // run.
                    using (FileStream s = new FileStream(saveFrameImge, FileMode.Create))
                    {
                        bitmap.Encode(SKEncodedImageFormat.Png, 80).SaveTo(s);
                    }
                }
            }
        }

        /// <summary>
        /// Layout 01 stacks two cells, each imgw − 2b wide and (imgh − 3b) / 2 tall. For example,
        /// 400 by 600 with b = 10 gives 380 by 285 cells at y = 10 and y = 305.
        /// </summary>
        private void DrawLayout01(List<FramePar> list, int imgw, int imgh, int border, SKColor color, float scale, string saveFrameImge)
        {
            var paint = new SKPaint { Color = color, IsStroke = false };
            //背景色
            SKPath skPathAll = new SKPath();
            skPathAll.AddRect(SKRect.Create(0, 0, imgw, imgh), SKPathDirection.Clockwise);
            using (var bitmap = new SKBitmap(imgw, imgh))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    //重新计算分割块宽高(去4个边框 3个中间边框)
                    float cellW = imgw - border * 2;
                    float cellH = (imgh - border * 3) / 2f;
                    var path1 = new SKPath();//上
                    path1.AddRect(SKRect.Create(border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path2 = new SKPath();//下
                    path2.AddRect(SKRect.Create(border, border + cellH + border, cellW, cellH), SKPathDirection.Clockwise);

                    DrawColRow(list, 0, canvas, path1, scale);
                    DrawColRow(list, 1, canvas, path2, scale);
                    skPathAll = skPathAll.Op(path1, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path2, SKPathOp.Difference);
                    path1.Dispose();
                    path2.Dispose();
                    //背景色
                    canvas.DrawPath(skPathAll, paint);
                    skPathAll.Dispose();
                    using (FileStream s = new FileStream(saveFrameImge, FileMode.Create))
                    {
                        bitmap.Encode(SKEncodedImageFormat.Png, 80).SaveTo(s);
                    }
                }
            }
        }

        /// <summary>
        /// Layout 02 has a full-height cell on the left and two stacked cells on the right. Half
        /// width is (imgw − 3b) / 2 and half height is (imgh − 3b) / 2. For example, 600 by 400
        /// with b = 10 gives a 285 by 380 left cell and 285 by 185 right cells at (305, 10) and
        /// (305, 205).
        /// </summary>
        private void DrawLayout02(List<FramePar> list, int imgw, int imgh, int border, SKColor color, float scale, string saveFrameImge)
        {
            var paint = new SKPaint { Color = color, IsStroke = false };
            //背景色
            SKPath skPathAll = new SKPath();
            skPathAll.AddRect(SKRect.Create(0, 0, imgw, imgh), SKPathDirection.Clockwise);
            using (var bitmap = new SKBitmap(imgw, imgh))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    //重新计算分割块宽高(去4个边框 5个中间边框)
                    float cellW = (imgw - border * 3) / 2f;
                    float cellH = (imgh - border * 3) / 2f;
                    float fullH = imgh - border * 2;
                    var path1 = new SKPath();//左
                    path1.AddRect(SKRect.Create(border, border, cellW, fullH), SKPathDirection.Clockwise);
                    var path2 = new SKPath();//右上
                    path2.AddRect(SKRect.Create(border + cellW + border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path3 = new SKPath();//右下
                    path3.AddRect(SKRect.Create(border + cellW + border, border + cellH + border, cellW, cellH), SKPathDirection.Clockwise);
                    DrawColRow(list, 0, canvas, path1, scale);
                    DrawColRow(list, 1, canvas, path2, scale);
                    DrawColRow(list, 2, canvas, path3, scale);
                    skPathAll = skPathAll.Op(path1, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path2, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path3, SKPathOp.Difference);
                    path1.Dispose();
                    path2.Dispose();
                    path3.Dispose();
                    //背景色
                    canvas.DrawPath(skPathAll, paint);
                    skPathAll.Dispose();
                    using (FileStream s = new FileStream(saveFrameImge, FileMode.Create))
                    {
                        bitmap.Encode(SKEncodedImageFormat.Png, 80).SaveTo(s);
                    }
                }
            }
        }
        /// <summary>
        /// Layout 03 mirrors 02: two stacked cells on the left and one full-height cell on the
        /// right. Its numbering runs top-left 0, right 1, bottom-left 2, so the order of items
        /// follows that sequence.
        /// </summary>
        private void DrawLayout03(List<FramePar> list, int imgw, int imgh, int border, SKColor color, float scale, string saveFrameImge)
        {
            var paint = new SKPaint { Color = color, IsStroke = false };
            //背景色
            SKPath skPathAll = new SKPath();
            skPathAll.AddRect(SKRect.Create(0, 0, imgw, imgh), SKPathDirection.Clockwise);
            //重新计算分割块宽高(去4个边框 5个中间边框)
            float cellW = (imgw - border * 3) / 2f;
            float fullH = imgh - border * 2;
            float cellH = (imgh - border * 3) / 2f;
            using (var bitmap = new SKBitmap(imgw, imgh))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    var path1 = new SKPath();//左上
                    path1.AddRect(SKRect.Create(border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path2 = new SKPath();//右
                    path2.AddRect(SKRect.Create(border + cellW + border, border, cellW, fullH), SKPathDirection.Clockwise);
                    var path3 = new SKPath();//左下
                    path3.AddRect(SKRect.Create(border, border + cellH + border, cellW, cellH), SKPathDirection.Clockwise);
                    DrawColRow(list, 0, canvas, path1, scale);
                    DrawColRow(list, 1, canvas, path2, scale);
                    DrawColRow(list, 2, canvas, path3, scale);
                    skPathAll = skPathAll.Op(path1, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path2, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path3, SKPathOp.Difference);
                    path1.Dispose();
                    path2.Dispose();
                    path3.Dispose();
                    //背景色
                    canvas.DrawPath(skPathAll, paint);
                    skPathAll.Dispose();
                    using (FileStream s = new FileStream(saveFrameImge, FileMode.Create))
                    {
                        bitmap.Encode(SKEncodedImageFormat.Png, 80).SaveTo(s);
                    }
                }
            }
        }

        /// <summary>
        /// Layout 04 has one full-width cell on top (index 0) and two side-by-side cells below (1
        /// on the left, 2 on the right). All three are (imgh − 3b) / 2 tall, and the top cell is
        /// imgw − 2b wide.
        /// </summary>
        private void DrawLayout04(List<FramePar> list, int imgw, int imgh, int border, SKColor color, float scale, string saveFrameImge)
        {
            var paint = new SKPaint { Color = color, IsStroke = false };
            //背景色
            SKPath skPathAll = new SKPath();
            skPathAll.AddRect(SKRect.Create(0, 0, imgw, imgh), SKPathDirection.Clockwise);
            //重新计算分割块宽高(去4个边框 5个中间边框)
            float cellW = (imgw - border * 3) / 2f;
            float fullW = imgw - border * 2;
            float cellH = (imgh - border * 3) / 2f;
            using (var bitmap = new SKBitmap(imgw, imgh))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    var path1 = new SKPath();//上
                    path1.AddRect(SKRect.Create(border, border, fullW, cellH), SKPathDirection.Clockwise);
                    var path2 = new SKPath();//左下
                    path2.AddRect(SKRect.Create(border, border + cellH + border, cellW, cellH), SKPathDirection.Clockwise);
                    var path3 = new SKPath();//右下
                    path3.AddRect(SKRect.Create(border + cellW + border, border + cellH + border, cellW, cellH), SKPathDirection.Clockwise);
                    DrawColRow(list, 0, canvas, path1, scale);
                    DrawColRow(list, 1, canvas, path2, scale);
                    DrawColRow(list, 2, canvas, path3, scale);
                    skPathAll = skPathAll.Op(path1, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path2, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path3, SKPathOp.Difference);
                    path1.Dispose();
                    path2.Dispose();
                    path3.Dispose();
                    //背景色
                    canvas.DrawPath(skPathAll, paint);
                    skPathAll.Dispose();
                    using (FileStream s = new FileStream(saveFrameImge, FileMode.Create))
                    {
                        bitmap.Encode(SKEncodedImageFormat.Png, 80).SaveTo(s);
                    }
                }
            }
        }


        /// <summary>
        /// Layout 05 has two cells on top and a full-width cell below. Positions are chained from
        /// path1's bounds: path2 starts b after path1's right edge, and path3 starts b below its
        /// bottom. Because path1's right edge is border + cellW, this gives the same coordinates as
        /// the explicit sums in 02 to 04.
        /// </summary>
        private void DrawLayout05(List<FramePar> list, int imgw, int imgh, int border, SKColor color, float scale, string saveFrameImge)
        {
            var paint = new SKPaint { Color = color, IsStroke = false };
            //背景色
            SKPath skPathAll = new SKPath();
            skPathAll.AddRect(SKRect.Create(0, 0, imgw, imgh), SKPathDirection.Clockwise);
            using (var bitmap = new SKBitmap(imgw, imgh))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    //重新计算分割块宽高(去4个边框 5个中间边框  由于重新计算path取值需核对每次的具体数据)
                    float cellW = (imgw - border * 3) / 2f;
                    float fullW = imgw - border * 2;
                    float cellH = (imgh - border * 3) / 2f;
                    var path1 = new SKPath();//左上
                    path1.AddRect(SKRect.Create(border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path2 = new SKPath();//右上
                    path2.AddRect(SKRect.Create(path1.Bounds.Right + border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path3 = new SKPath();//下
                    path3.AddRect(SKRect.Create(border, path1.Bounds.Bottom + border, fullW, cellH), SKPathDirection.Clockwise);
                    DrawColRow(list, 0, canvas, path1, scale);
                    DrawColRow(list, 1, canvas, path2, scale);
                    DrawColRow(list, 2, canvas, path3, scale);
                    skPathAll = skPathAll.Op(path1, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path2, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path3, SKPathOp.Difference);
                    path1.Dispose();
                    path2.Dispose();
                    path3.Dispose();
                    //背景色
                    canvas.DrawPath(skPathAll, paint);
                    skPathAll.Dispose();
                    using (FileStream s = new FileStream(saveFrameImge, FileMode.Create))
                    {
                        bitmap.Encode(SKEncodedImageFormat.Png, 80).SaveTo(s);
                    }
                }
            }
        }

        /// <summary>
        /// Layout 06 is a 2 by 2 grid numbered row by row, with each cell (imgw − 3b) / 2 by (imgh
        /// − 3b) / 2.
        /// </summary>
        private void DrawLayout06(List<FramePar> list, int imgw, int imgh, int border, SKColor color, float scale, string saveFrameImge)
        {
            var paint = new SKPaint { Color = color, IsStroke = false };
            //背景色
            SKPath skPathAll = new SKPath();
            skPathAll.AddRect(SKRect.Create(0, 0, imgw, imgh), SKPathDirection.Clockwise);
            using (var bitmap = new SKBitmap(imgw, imgh))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    //重新计算分割块宽高(去4个边框 5个中间边框  由于重新计算path取值需核对每次的具体数据)
                    float cellW = (imgw - border * 3) / 2f;
                    float cellH = (imgh - border * 3) / 2f;
                    var path1 = new SKPath();//左上
                    path1.AddRect(SKRect.Create(border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path2 = new SKPath();//右上
                    path2.AddRect(SKRect.Create(border + cellW + border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path3 = new SKPath();//左下
                    path3.AddRect(SKRect.Create(border, border + cellH + border, cellW, cellH), SKPathDirection.Clockwise);
                    var path4 = new SKPath();//右下
                    path4.AddRect(SKRect.Create(border + cellW + border, border + cellH + border, cellW, cellH), SKPathDirection.Clockwise);
                    DrawColRow(list, 0, canvas, path1, scale);
                    DrawColRow(list, 1, canvas, path2, scale);
                    DrawColRow(list, 2, canvas, path3, scale);
                    DrawColRow(list, 3, canvas, path4, scale);
                    skPathAll = skPathAll.Op(path1, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path2, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path3, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path4, SKPathOp.Difference);
                    path1.Dispose();
                    path2.Dispose();
                    path3.Dispose();
                    path4.Dispose();
                    //背景色
                    canvas.DrawPath(skPathAll, paint);
                    skPathAll.Dispose();
                    using (FileStream s = new FileStream(saveFrameImge, FileMode.Create))
                    {
                        bitmap.Encode(SKEncodedImageFormat.Png, 80).SaveTo(s);
                    }
                }
            }
        }

        /// <summary>
        /// Layout 07 has three full-width rows, each (imgh − 4b) / 3 tall and chained below the
        /// previous one. For example, imgh 640 with b = 10 gives 200-pixel rows at y = 10, 220 and
        /// 430.
        /// </summary>
        private void DrawLayout07(List<FramePar> list, int imgw, int imgh, int border, SKColor color, float scale, string saveFrameImge)
        {
            var paint = new SKPaint { Color = color, IsStroke = false };
            //背景色
            SKPath skPathAll = new SKPath();
            skPathAll.AddRect(SKRect.Create(0, 0, imgw, imgh), SKPathDirection.Clockwise);
            using (var bitmap = new SKBitmap(imgw, imgh))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    //重新计算分割块宽高(去4个边框 5个中间边框  由于重新计算path取值需核对每次的具体数据)
                    float cellW = imgw - border * 2;
                    float cellH = (imgh - border * 4) / 3f;
                    var path1 = new SKPath();//上
                    path1.AddRect(SKRect.Create(border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path2 = new SKPath();//中
                    path2.AddRect(SKRect.Create(border, path1.Bounds.Bottom + border, cellW, cellH), SKPathDirection.Clockwise);
                    var path3 = new SKPath();//下
                    path3.AddRect(SKRect.Create(border, path2.Bounds.Bottom + border, cellW, cellH), SKPathDirection.Clockwise);
                    DrawColRow(list, 0, canvas, path1, scale);
                    DrawColRow(list, 1, canvas, path2, scale);
                    DrawColRow(list, 2, canvas, path3, scale);
                    skPathAll = skPathAll.Op(path1, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path2, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path3, SKPathOp.Difference);
                    path1.Dispose();
                    path2.Dispose();
                    path3.Dispose();
                    //背景色
                    canvas.DrawPath(skPathAll, paint);
                    skPathAll.Dispose();
                    using (FileStream s = new FileStream(saveFrameImge, FileMode.Create))
                    {
                        bitmap.Encode(SKEncodedImageFormat.Png, 80).SaveTo(s);
                    }
                }
            }
        }

        /// <summary>
        /// Layout 08 has three full-height columns, each (imgw − 4b) / 3 wide and chained left to
        /// right from the previous column's right edge.
        /// </summary>
        private void DrawLayout08(List<FramePar> list, int imgw, int imgh, int border, SKColor color, float scale, string saveFrameImge)
        {
            var paint = new SKPaint { Color = color, IsStroke = false };
            //背景色
            SKPath skPathAll = new SKPath();
            skPathAll.AddRect(SKRect.Create(0, 0, imgw, imgh), SKPathDirection.Clockwise);
            using (var bitmap = new SKBitmap(imgw, imgh))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    //重新计算分割块宽高(去4个边框 5个中间边框  由于重新计算path取值需核对每次的具体数据)
                    float cellW = (imgw - border * 4) / 3f;
                    float cellH = imgh - border * 2;
                    var path1 = new SKPath();//左
                    path1.AddRect(SKRect.Create(border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path2 = new SKPath();//中
                    path2.AddRect(SKRect.Create(path1.Bounds.Right + border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path3 = new SKPath();//右
                    path3.AddRect(SKRect.Create(path2.Bounds.Right + border, border, cellW, cellH), SKPathDirection.Clockwise);
                    DrawColRow(list, 0, canvas, path1, scale);
                    DrawColRow(list, 1, canvas, path2, scale);
                    DrawColRow(list, 2, canvas, path3, scale);
                    skPathAll = skPathAll.Op(path1, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path2, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path3, SKPathOp.Difference);
                    path1.Dispose();
                    path2.Dispose();
                    path3.Dispose();
                    //背景色
                    canvas.DrawPath(skPathAll, paint);
                    skPathAll.Dispose();
                    using (FileStream s = new FileStream(saveFrameImge, FileMode.Create))
                    {
                        bitmap.Encode(SKEncodedImageFormat.Png, 80).SaveTo(s);
                    }
                }
            }
        }

        /// <summary>
        /// Layout 09 has two rows with unequal splits, where cellW is (imgw − 3b) / 3. The top row
        /// has a cellW cell and then a 2 * cellW cell; the bottom row has the reverse. Each row
        /// therefore spans 3 * cellW + 2b, which is imgw − b, and the two vertical gutters sit at
        /// different x positions. Example: imgw 630 with b = 10 gives cellW 200. The top cells
        /// cover x 10–210 and 220–620, the bottom cells 10–410 and 420–620, and 10 pixels remain as
        /// the right margin.
        /// </summary>
        private void DrawLayout09(List<FramePar> list, int imgw, int imgh, int border, SKColor color, float scale, string saveFrameImge)
        {
            var paint = new SKPaint { Color = color, IsStroke = false };
            //背景色
            SKPath skPathAll = new SKPath();
            skPathAll.AddRect(SKRect.Create(0, 0, imgw, imgh), SKPathDirection.Clockwise);
            using (var bitmap = new SKBitmap(imgw, imgh))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    //重新计算分割块宽高(去4个边框 5个中间边框  由于重新计算path取值需核对每次的具体数据)
                    float cellW = (imgw - border * 3) / 3f;
                    float cellH = (imgh - border * 3) / 2f;
                    var path1 = new SKPath();//左上
                    path1.AddRect(SKRect.Create(border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path2 = new SKPath();//右上
                    path2.AddRect(SKRect.Create(border + cellW + border, border, cellW * 2, cellH), SKPathDirection.Clockwise);
                    var path3 = new SKPath();//左下
                    path3.AddRect(SKRect.Create(border, border + cellH + border, cellW * 2, cellH), SKPathDirection.Clockwise);
                    var path4 = new SKPath();//右下
                    path4.AddRect(SKRect.Create(border + cellW * 2 + border, border + cellH + border, cellW, cellH), SKPathDirection.Clockwise);
                    DrawColRow(list, 0, canvas, path1, scale);
                    DrawColRow(list, 1, canvas, path2, scale);
                    DrawColRow(list, 2, canvas, path3, scale);
                    DrawColRow(list, 3, canvas, path4, scale);
                    skPathAll = skPathAll.Op(path1, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path2, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path3, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path4, SKPathOp.Difference);
                    path1.Dispose();
                    path2.Dispose();
                    path3.Dispose();
                    path4.Dispose();
                    //背景色
                    canvas.DrawPath(skPathAll, paint);
                    skPathAll.Dispose();
                    using (FileStream s = new FileStream(saveFrameImge, FileMode.Create))
                    {
                        bitmap.Encode(SKEncodedImageFormat.Png, 80).SaveTo(s);
                    }
                }
            }
        }

        /// <summary>
        /// Layout 10 has four full-width rows, each (imgh − 5b) / 4 tall and chained downwards from
        /// the previous row's bottom.
        /// </summary>
        private void DrawLayout10(List<FramePar> list, int imgw, int imgh, int border, SKColor color, float scale, string saveFrameImge)
        {
            var paint = new SKPaint { Color = color, IsStroke = false };
            //背景色
            SKPath skPathAll = new SKPath();
            skPathAll.AddRect(SKRect.Create(0, 0, imgw, imgh), SKPathDirection.Clockwise);
            using (var bitmap = new SKBitmap(imgw, imgh))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    //重新计算分割块宽高(去4个边框 5个中间边框  由于重新计算path取值需核对每次的具体数据)
                    float cellW = imgw - border * 2;
                    float cellH = (imgh - border * 5) / 4f;
                    var path1 = new SKPath();//上1
                    path1.AddRect(SKRect.Create(border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path2 = new SKPath();//中2
                    path2.AddRect(SKRect.Create(border, path1.Bounds.Bottom + border, cellW, cellH), SKPathDirection.Clockwise);
                    var path3 = new SKPath();//中3
                    path3.AddRect(SKRect.Create(border, path2.Bounds.Bottom + border, cellW, cellH), SKPathDirection.Clockwise);
                    var path4 = new SKPath();//下4
                    path4.AddRect(SKRect.Create(border, path3.Bounds.Bottom + border, cellW, cellH), SKPathDirection.Clockwise);
                    DrawColRow(list, 0, canvas, path1, scale);
                    DrawColRow(list, 1, canvas, path2, scale);
                    DrawColRow(list, 2, canvas, path3, scale);
                    DrawColRow(list, 3, canvas, path4, scale);
                    skPathAll = skPathAll.Op(path1, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path2, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path3, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path4, SKPathOp.Difference);
                    path1.Dispose();
                    path2.Dispose();
                    path3.Dispose();
                    path4.Dispose();
                    //背景色
                    canvas.DrawPath(skPathAll, paint);
                    skPathAll.Dispose();
                    using (FileStream s = new FileStream(saveFrameImge, FileMode.Create))
                    {
                        bitmap.Encode(SKEncodedImageFormat.Png, 80).SaveTo(s);
                    }
                }
            }
        }

        /// <summary>
        /// Layout 11 has four full-height columns, each (imgw − 5b) / 4 wide and chained rightwards
        /// from the previous column's right edge.
        /// </summary>
        private void DrawLayout11(List<FramePar> list, int imgw, int imgh, int border, SKColor color, float scale, string saveFrameImge)
        {
            var paint = new SKPaint { Color = color, IsStroke = false };
            //背景色
            SKPath skPathAll = new SKPath();
            skPathAll.AddRect(SKRect.Create(0, 0, imgw, imgh), SKPathDirection.Clockwise);
            using (var bitmap = new SKBitmap(imgw, imgh))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    //重新计算分割块宽高(去4个边框 5个中间边框  由于重新计算path取值需核对每次的具体数据)
                    float cellW = (imgw - border * 5) / 4f;
                    float cellH = imgh - border * 2;
                    var path1 = new SKPath();//左1
                    path1.AddRect(SKRect.Create(border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path2 = new SKPath();//中2
                    path2.AddRect(SKRect.Create(path1.Bounds.Right + border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path3 = new SKPath();//中3
                    path3.AddRect(SKRect.Create(path2.Bounds.Right + border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path4 = new SKPath();//右4
                    path4.AddRect(SKRect.Create(path3.Bounds.Right + border, border, cellW, cellH), SKPathDirection.Clockwise);
                    DrawColRow(list, 0, canvas, path1, scale);
                    DrawColRow(list, 1, canvas, path2, scale);
                    DrawColRow(list, 2, canvas, path3, scale);
                    DrawColRow(list, 3, canvas, path4, scale);
                    skPathAll = skPathAll.Op(path1, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path2, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path3, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path4, SKPathOp.Difference);
                    path1.Dispose();
                    path2.Dispose();
                    path3.Dispose();
                    path4.Dispose();
                    //背景色
                    canvas.DrawPath(skPathAll, paint);
                    skPathAll.Dispose();
                    using (FileStream s = new FileStream(saveFrameImge, FileMode.Create))
                    {
                        bitmap.Encode(SKEncodedImageFormat.Png, 80).SaveTo(s);
                    }
                }
            }
        }

        /// <summary>
        /// Layout 12 is two columns by three rows, numbered row by row: 0 and 1 on top, 2 and 3 in
        /// the middle, 4 and 5 at the bottom. Right-column cells take their x from the cell above
        /// them, and each row's right cell takes its y from the left cell of the same row, so the
        /// grid stays aligned.
        /// </summary>
        private void DrawLayout12(List<FramePar> list, int imgw, int imgh, int border, SKColor color, float scale, string saveFrameImge)
        {
            var paint = new SKPaint { Color = color, IsStroke = false };
            //背景色
            SKPath skPathAll = new SKPath();
            skPathAll.AddRect(SKRect.Create(0, 0, imgw, imgh), SKPathDirection.Clockwise);
            using (var bitmap = new SKBitmap(imgw, imgh))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    //重新计算分割块宽高(去4个边框 5个中间边框  由于重新计算path取值需核对每次的具体数据)
                    float cellW = (imgw - border * 3) / 2f;
                    float cellH = (imgh - border * 4) / 3f;
                    var path1 = new SKPath();//左上
                    path1.AddRect(SKRect.Create(border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path2 = new SKPath();//右上
                    path2.AddRect(SKRect.Create(path1.Bounds.Right + border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path3 = new SKPath();//左中
                    path3.AddRect(SKRect.Create(border, path1.Bounds.Bottom + border, cellW, cellH), SKPathDirection.Clockwise);
                    var path4 = new SKPath();//右中
                    path4.AddRect(SKRect.Create(path2.Bounds.Left, path3.Bounds.Top, cellW, cellH), SKPathDirection.Clockwise);
                    var path5 = new SKPath();//左下
                    path5.AddRect(SKRect.Create(border, path3.Bounds.Bottom + border, cellW, cellH), SKPathDirection.Clockwise);
                    var path6 = new SKPath();//右下
                    path6.AddRect(SKRect.Create(path4.Bounds.Left, path5.Bounds.Top, cellW, cellH), SKPathDirection.Clockwise);
                    DrawColRow(list, 0, canvas, path1, scale);
                    DrawColRow(list, 1, canvas, path2, scale);
                    DrawColRow(list, 2, canvas, path3, scale);
                    DrawColRow(list, 3, canvas, path4, scale);
                    DrawColRow(list, 4, canvas, path5, scale);
                    DrawColRow(list, 5, canvas, path6, scale);
                    skPathAll = skPathAll.Op(path1, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path2, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path3, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path4, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path5, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path6, SKPathOp.Difference);
                    path1.Dispose();
                    path2.Dispose();
                    path3.Dispose();
                    path4.Dispose();
                    path5.Dispose();
                    path6.Dispose();
                    //背景色
                    canvas.DrawPath(skPathAll, paint);
                    skPathAll.Dispose();
                    using (FileStream s = new FileStream(saveFrameImge, FileMode.Create))
                    {
                        bitmap.Encode(SKEncodedImageFormat.Png, 80).SaveTo(s);
                    }
                }
            }
        }

        /// <summary>
        /// Layout 13 is a 3 by 3 grid numbered row by row, with cells (imgw − 4b) / 3 by (imgh −
        /// 4b) / 3. The first row is chained left to right. Each later row copies its column x
        /// positions from row one and its y from the row's first cell. For example, 640 by 640 with
        /// b = 10 gives 200-pixel squares at 10, 220 and 430 on both axes.
        /// </summary>
        private void DrawLayout13(List<FramePar> list, int imgw, int imgh, int border, SKColor color, float scale, string saveFrameImge)
        {
            var paint = new SKPaint { Color = color, IsStroke = false };
            //背景色
            SKPath skPathAll = new SKPath();
            skPathAll.AddRect(SKRect.Create(0, 0, imgw, imgh), SKPathDirection.Clockwise);
            using (var bitmap = new SKBitmap(imgw, imgh))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    //重新计算分割块宽高(去4个边框 5个中间边框  由于重新计算path取值需核对每次的具体数据)
                    float cellW = (imgw - border * 4) / 3f;
                    float cellH = (imgh - border * 4) / 3f;
                    var path1 = new SKPath();//1
                    path1.AddRect(SKRect.Create(border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path2 = new SKPath();//2
                    path2.AddRect(SKRect.Create(path1.Bounds.Right + border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path3 = new SKPath();//3
                    path3.AddRect(SKRect.Create(path2.Bounds.Right + border, border, cellW, cellH), SKPathDirection.Clockwise);
                    var path4 = new SKPath();//4
                    path4.AddRect(SKRect.Create(border, path1.Bounds.Bottom + border, cellW, cellH), SKPathDirection.Clockwise);
                    var path5 = new SKPath();//5
                    path5.AddRect(SKRect.Create(path2.Bounds.Left, path4.Bounds.Top, cellW, cellH), SKPathDirection.Clockwise);
                    var path6 = new SKPath();//6
                    path6.AddRect(SKRect.Create(path3.Bounds.Left, path4.Bounds.Top, cellW, cellH), SKPathDirection.Clockwise);
                    var path7 = new SKPath();//7
                    path7.AddRect(SKRect.Create(border, path4.Bounds.Bottom + border, cellW, cellH), SKPathDirection.Clockwise);
                    var path8 = new SKPath();//8
                    path8.AddRect(SKRect.Create(path2.Bounds.Left, path7.Bounds.Top, cellW, cellH), SKPathDirection.Clockwise);
                    var path9 = new SKPath();//9
                    path9.AddRect(SKRect.Create(path3.Bounds.Left, path7.Bounds.Top, cellW, cellH), SKPathDirection.Clockwise);
                    DrawColRow(list, 0, canvas, path1, scale);
                    DrawColRow(list, 1, canvas, path2, scale);
                    DrawColRow(list, 2, canvas, path3, scale);
                    DrawColRow(list, 3, canvas, path4, scale);
                    DrawColRow(list, 4, canvas, path5, scale);
                    DrawColRow(list, 5, canvas, path6, scale);
                    DrawColRow(list, 6, canvas, path7, scale);
                    DrawColRow(list, 7, canvas, path8, scale);
                    DrawColRow(list, 8, canvas, path9, scale);
                    skPathAll = skPathAll.Op(path1, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path2, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path3, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path4, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path5, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path6, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path7, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path8, SKPathOp.Difference);
                    skPathAll = skPathAll.Op(path9, SKPathOp.Difference);
                    path1.Dispose();
                    path2.Dispose();
                    path3.Dispose();
                    path4.Dispose();
                    path5.Dispose();
                    path6.Dispose();
                    path7.Dispose();
                    path8.Dispose();
                    path9.Dispose();
                    //背景色
                    canvas.DrawPath(skPathAll, paint);
                    skPathAll.Dispose();
                    using (FileStream s = new FileStream(saveFrameImge, FileMode.Create))
                    {
                        bitmap.Encode(SKEncodedImageFormat.Png, 80).SaveTo(s);
                    }
                }
            }
        }


        #endregion
    }
}
