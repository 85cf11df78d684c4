using GifClient.Model;
using SkiaSharp;

namespace GifClient.Util
{
    /// <summary>
    /// 画在一帧上的图层（图片或文字），坐标为输出像素
    /// </summary>
    public class Alay
    {
        public bool IsImg { get; set; }
        /// <summary>
        /// A file path, which Draw loads with SKImage.FromEncodedData.
        /// </summary>
        public string Img { get; set; }
        public int Angle { get; set; }
        /// <summary>
        /// ZIndex sets the draw order, lowest first. Rect below must stay a field: SKRect is a
        /// struct, so Inflate through a property would change only a copy.
        /// </summary>
        public int ZIndex { get; set; }
        //字段：特效会直接 Inflate
        public SKRect Rect;
        public string Text { get; set; }
        public string FontFamily { get; set; }
        public float FontSize { get; set; }
        public int FontWeight { get; set; }
        public string Color { get; set; }
        public Effects Effects { get; set; }
        //特效的帧序号
        public int Index { get; set; }
        //抖动偏移
        public float OX { get; set; }
        public float OY { get; set; }
    }
}
