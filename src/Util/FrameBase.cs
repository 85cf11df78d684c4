/*
 * Pairs a frame's file path with an integer delay and carries data only.
 */
namespace GifClient.Util
{
    public class FrameBase
    {
        public string FileName { get; set; }
        public int Delay { get; set; }
    }
}
