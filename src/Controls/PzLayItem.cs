/*
 * Holds one puzzle cell: the image file in it, flags derived from that file name, and where the
 * image sits in the cell, how it is scaled and how it is turned.
 */
using System.IO;

namespace GifClient.Controls
{
    /// <summary>
    /// 拼图的一个格子：文件和图片在格子里的位置、缩放、角度
    /// </summary>
    public class PzLayItem : BindableBase
    {
        private string fileName;
        public string FileName
        {
            get => fileName;
            set
            {
                // Empty and IsGif are computed from FileName, so their change notices are raised
                // by hand, even when SetProperty finds the value unchanged.
                SetProperty(ref fileName, value);
                RaisePropertyChanged(nameof(Empty));
                RaisePropertyChanged(nameof(IsGif));
            }
        }

        public bool Empty => string.IsNullOrEmpty(FileName);

        /// <summary>
        /// For "a.GIF" this is true because the extension check ignores case; a null or empty name
        /// stops at Empty.
        /// </summary>
        public bool IsGif => !Empty && Path.GetExtension(FileName).Equals(".gif", StringComparison.OrdinalIgnoreCase);

        //图片在格子里的左上角、格子尺寸、缩放
        public double ImgX { get; set; }
        /// <summary>
        /// These plain properties raise no change notice, so bindings will not see later sets.
        /// </summary>
        public double ImgY { get; set; }
        public double ImgW { get; set; }
        public double ImgH { get; set; }
        /// <summary>
        /// A default of 1 shows the image at its own size.
        /// </summary>
        public double ImgScale { get; set; } = 1;

        private double angle;
        public double Angle
        {
            get => angle;
            set => SetProperty(ref angle, value);
        }
    }
}
