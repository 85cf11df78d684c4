using System.Collections.Generic;

namespace GifClient.Model
{
    /// <summary>
    /// 合成参数：帧、图层、画布与输出尺寸
    /// </summary>
    public class GMOption
    {
        public List<GItem> Items { get; } = new List<GItem>();

        public List<GLayer> Layers { get; } = new List<GLayer>();

        public string BgColor { get; set; }

        //画布尺寸（画布单位，图层坐标以它为准）
        public int Width { get; set; }
        public int Height { get; set; }

        //输出尺寸（像素）
        public int OWidth { get; set; }
        public int OHeight { get; set; }

        //画布单位到输出像素的比例
        public float Zoom { get; set; } = 1;

        //圆形输出的半径，0 为非圆形
        public int Round { get; set; }

        /// <summary>
        /// 按宽高比和最长边算出输出尺寸、缩放比例和圆形半径
        /// </summary>
        public void ComputeOutputSize(WidthHeightRatio ratio, int maxSide)
        {
            //该宽高比下的画布（与 GenerateViewModel 切换比例时的画布一致）
            double cw = Width;
            double ch = Height;
            if (ratio == WidthHeightRatio.D169)
            {
                cw = Height / 9d * 16d;
            }
            else if (ratio == WidthHeightRatio.D11)
            {
                cw = ch = Math.Max(Width, Height);
            }
            // The longest canvas side maps to maxSide. Example: a 400×300 canvas at D169 gives cw
            // 533.3 and ch 300, so with maxSide 480 Zoom is 0.9 and the output is 480×270.
            Zoom = Convert.ToSingle(maxSide / Math.Max(cw, ch));
            OWidth = Convert.ToInt32(cw * Zoom);
            OHeight = Convert.ToInt32(ch * Zoom);
            // Original, D916 and Round keep the canvas as it is. Round takes half the shorter
            // output side.
            Round = ratio == WidthHeightRatio.Round ? Math.Min(OWidth, OHeight) / 2 : 0;
        }
    }
}
