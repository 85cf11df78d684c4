/*
 * Describes one overlay layer on the canvas, either an image (IsImg, Logo) or text with font
 * family, size, weight, colour and an Effects value. Position, size, stacking order and rotation
 * complete its placement. Properties with backing fields notify through SetProperty for binding.
 * Id, IsImg, Logo and IsVip are plain auto-properties that raise no change notice. Clone returns a
 * shallow copy.
 */
using GifClient.ViewModels;
using System.Windows;
using System.Windows.Media;

namespace GifClient.Model
{
    public class GLayer : BindableBase
    {
        /// <summary>
        /// Id is assigned by callers; nothing here generates it or checks that it is unique.
        /// </summary>
        public string Id { get; set; }

        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value); }
        }


        //widht
        private double w;
        public double W
        {
            get { return w; }
            set { SetProperty(ref w, value); }
        }

        //height
        private double h;
        public double H
        {
            get { return h; }
            set { SetProperty(ref h, value); }
        }

        private double x;
        public double X
        {
            get { return x; }
            set { SetProperty(ref x, value); }
        }

        private double y;

        public double Y
        {
            get { return y; }
            set { SetProperty(ref y, value); }
        }

        /// <summary>
        /// ZIndex orders layers when they overlap; nothing here keeps the values distinct across
        /// layers.
        /// </summary>
        private int zIndex;
        public int ZIndex
        {
            get { return zIndex; }
            set { SetProperty(ref zIndex, value); }
        }

        private int angle;
        public int Angle
        {
            get { return angle; }
            set { SetProperty(ref angle, value); }
        }

        //圖片屬性
        public bool IsImg { get; set; }
        public string Logo { get; set; }

        //文本屬性
        private string text;

        public string Text
        {
            get { return text; }
            set { SetProperty(ref text, value); }
        }

        /// <summary>
        /// FontFamily is a WPF reference type, so a clone made with Clone shares the same instance.
        /// </summary>
        private FontFamily fontFamily;

        public FontFamily FontFamily
        {
            get { return fontFamily; }
            set { SetProperty(ref fontFamily, value); }
        }

        private int fontSize;
        public int FontSize
        {
            get { return fontSize; }
            set { SetProperty(ref fontSize, value); }
        }

        /// <summary>
        /// Color and FontWeight are WPF structs, so Clone copies them by value.
        /// </summary>
        private Color color;
        public Color Color
        {
            get { return color; }
            set { SetProperty(ref color, value); }
        }

        private FontWeight fontWeight;
        public FontWeight FontWeight
        {
            get { return fontWeight; }
            set { SetProperty(ref fontWeight, value); }
        }

        private Effects effects;

        public Effects Effects
        {
            get { return effects; }
            set { SetProperty(ref effects, value); }
        }
        public bool IsVip { get; set; }

        /// <summary>
        /// MemberwiseClone copies every field shallowly: value types are duplicated and
        /// reference-typed fields point to the same objects as the source.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
