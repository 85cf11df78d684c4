// Stand-in for FFMediaToolkit's MediaFile (FFMediaToolkit.Decoding): FFMediaToolkit is not served here.
// It hands on to FFMpegCore: ffprobe reads the frame size and duration, ffmpeg decodes one bgr24 frame.
// ffmpeg and ffprobe must be on the PATH or beside the program (see the README).
using System.Drawing;
using System.Runtime.InteropServices;
using FFMpegCore;
using FFMpegCore.Pipes;

namespace FFMediaToolkit.Decoding
{
    public sealed class MediaFile : IDisposable
    {
        private MediaFile(VideoStream video) => Video = video;

        // holds no open file: each frame is decoded by its own ffmpeg run
        public void Dispose()
        {
        }

        public VideoStream Video { get; }

        public static MediaFile Open(string path)
        {
            var analysis = FFProbe.Analyse(path);
            var stream = analysis.PrimaryVideoStream;
            return new MediaFile(new VideoStream(path, new VideoStreamInfo(new Size(stream.Width, stream.Height), analysis.Duration)));
        }
    }

    public sealed class VideoStreamInfo
    {
        internal VideoStreamInfo(Size frameSize, TimeSpan duration)
        {
            FrameSize = frameSize;
            Duration = duration;
        }

        public Size FrameSize { get; }

        public TimeSpan Duration { get; }
    }

    public sealed class VideoStream
    {
        private readonly string path;

        internal VideoStream(string path, VideoStreamInfo info)
        {
            this.path = path;
            Info = info;
        }

        public VideoStreamInfo Info { get; }

        /// <summary>Writes the bgr24 frame at <paramref name="time"/> into the buffer, row by row with the given stride.</summary>
        public bool TryGetFrame(TimeSpan time, IntPtr buffer, int stride)
        {
            using var frame = new MemoryStream();
            var ok = FFMpegArguments
                .FromFileInput(path, false, options => options.Seek(time))
                .OutputToPipe(new StreamPipeSink(frame), options => options
                    .WithFrameOutputCount(1)
                    .ForceFormat("rawvideo")
                    .ForcePixelFormat("bgr24"))
                .ProcessSynchronously(false);
            int row = Info.FrameSize.Width * 3;
            if (!ok || frame.Length < row * Info.FrameSize.Height) return false;
            var data = frame.GetBuffer();
            for (int y = 0; y < Info.FrameSize.Height; y++)
            {
                Marshal.Copy(data, y * row, buffer + y * stride, row);
            }
            return true;
        }
    }
}
