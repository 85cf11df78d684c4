using System.Collections.Generic;

namespace GifClient.Util
{
    /// <summary>
    /// 合成时的一帧：底图、延时、变换和它上面的图层
    /// </summary>
    public class AFrame
    {
        public string FileName { get; set; }
        //毫秒
        public int Delay { get; set; }
        public float Angle { get; set; }
        public bool FlipX { get; set; }
        public bool FlipY { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float W { get; set; }
        public float H { get; set; }
        public List<Alay> Alays { get; set; } = new List<Alay>();

        /// <summary>
        /// MemberwiseClone would share the Alays list, so a new list is made. Layers added to the
        /// copy don't reach the original, but the Alay objects themselves stay shared.
        /// </summary>
        public AFrame Clone()
        {
            var frame = (AFrame)MemberwiseClone();
            frame.Alays = new List<Alay>(Alays);
            return frame;
        }
    }
}
