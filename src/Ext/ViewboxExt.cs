using System.Windows.Controls;
using System.Windows.Media;

namespace GifClient.Ext
{
    public static class ViewboxExt
    {
        /// <summary>
        /// Viewbox 当前对内容的缩放比例（尚未布局时为 NaN）
        /// </summary>
        public static double GetScaleFactor(this Viewbox viewbox)
        {
            if (VisualTreeHelper.GetChildrenCount(viewbox) == 0 || VisualTreeHelper.GetChild(viewbox, 0) is not ContainerVisual container)
            {
                return double.NaN;
            }
            return container.Transform is ScaleTransform scale ? scale.ScaleX : double.NaN;
        }
    }
}
