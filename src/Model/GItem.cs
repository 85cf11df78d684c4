/*
 * Holds one animation frame as bindable state: the image path, its place in the sequence, its
 * delay, its original pixel size (OW, OH) and its current fitted size and offset (W, H, X, Y) on a
 * canvas. The fields with backing storage notify through SetProperty. EndTime, StartTime, Angle
 * and the flip flags are plain auto-properties with no notification. ZoomAuto needs OW and OH set
 * first, because it derives the fitted size from their ratio.
 */
using GifClient.ViewModels;
using System.IO;

namespace GifClient.Model
{

    public class GItem: BindableBase
    {
        private string fileName;
        public string FileName
        {
            get { return fileName; }
            set { SetProperty(ref fileName, value); }
        }

        /// <summary>
        /// Name has no backing field and is derived from FileName on each read, so nothing here
        /// raises a change notice for it by itself; RaiseProperty can force one.
        /// </summary>
        public string Name
        {
            get { return Path.GetFileName(FileName); }
        }
        private int index;

        public int Index
        {
            get { return index; }
            set { SetProperty(ref index, value); }
        }

        private double delay;
        public double Delay
        {
            get { return delay; }
            set { 
                SetProperty(ref delay, value);
            }
        }

        //原始尺寸
        private int ow;

        public int OW
        {
            get { return ow; }
            set { SetProperty(ref ow, value); }
        }

        private int oh;

        public int OH
        {
            get { return oh; }
            set { SetProperty(ref oh, value); }
        }

        //目前尺寸
        private int w;
        public int W
        {
            get { return w; }
            set { 
                SetProperty(ref w, value);
            }
        }

        private int h;
        public int H
        {
            get { return h; }
            set {
                SetProperty(ref h, value);
            }
        }

        private int x;
        public int X
        {
            get { return x; }
            set
            {
                SetProperty(ref x, value);
            }
        }

        private int y;
        public int Y
        {
            get { return y; }
            set
            {
                SetProperty(ref y, value);
            }
        }


        /// <summary>
        /// 自動縮放
        /// </summary>
        /// <param name="cWidth"></param>
        /// <param name="cHeight"></param>
        public void ZoomAuto(int cWidth, int cHeight)
        {
            // The height-to-width ratio keeps the aspect when fitting. Example: OW=200, OH=100 on
            // a 300x300 canvas gives a ratio of 0.5, H=300 and W=600. 600 is wider than 300, so
            // W=300 and H=150, then X=0 and Y=75. Offsets use integer division, so an odd gap
            // loses half a pixel.
            double imgWratio = OH / Convert.ToDouble(OW);
            H = cHeight;
            W = Convert.ToInt32(H / imgWratio);
            //若算出的w比canvaWith還寬 則以寬為主做縮放
            if (W > cWidth)
            {
                W = cWidth;
                H = Convert.ToInt32(W * imgWratio);
            }
            //計算左上Margin
            X = (cWidth - W) / 2;
            Y = (cHeight - H) / 2;
        }

        /// <summary>
        /// 主動觸發進度
        /// </summary>
        /// <param name="propertyName"></param>
        public void RaiseProperty(string propertyName)
        {
            // Lets code outside the class raise a change notice for any property name, including
            // derived ones such as Name.
            this.RaisePropertyChanged(propertyName);
        }

        public int EndTime { get; set; }

        public int StartTime { get; set; }

        public float Angle { get; set; }

        public bool FlipX { get; set; }

        public bool FlipY { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy that keeps the same Index, sizes, offsets and
        /// timing values; the FileName string is shared.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
