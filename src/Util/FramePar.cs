/*
 * Carries one frame's placement: index, position, size, scale, angle, source file, start and end
 * values and a static flag, all as plain settable properties with no logic.
 */
namespace GifClient.Util
{
    public class FramePar
    {
        public int Index { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float W { get; set; }
        public float H { get; set; }
        public float Scale { get; set; }
        public int Angle { get; set; }
        public string FileName { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
        public bool IsStatic { get; set; }
    }
}
