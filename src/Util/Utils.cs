/*
 * Holds two helpers. Scale fits an image inside a canvas while keeping its aspect ratio and
 * returns the fitted size, centring offsets and scale factor. GetName picks the first free
 * "-clone" file name beside a given file by scanning that folder for existing clones and filling
 * the lowest gap in their numbering.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GifClient.Util
{
    public class Utils
    {
        /// <summary>
        /// Returns (width, height, left, top, scale). Example: a canvas of 400x300 and an image of
        /// 800x400 give a ratio of 0.5 and a first scale of 0.375 with width 600. That is wider
        /// than 400, so the width becomes 400, the height 200 and the scale 0.5, with left 0 and
        /// top 50. Unlike GItem.ZoomAuto, the offsets can be fractional.
        /// </summary>
        public static (double, double, double, double, double) Scale(double cWidth, double cHeight, double imgWidth, double imgHeight)
        {
            double imgWratio = imgHeight / imgWidth;
            double autoRatio = cHeight / imgHeight;
            double ch = cHeight;
            // Rounds to whole pixels; Convert.ToInt32 rounds halves to the nearest even number.
            double scaleCw = Convert.ToInt32(ch / imgWratio);
            //若算出的w比canvaWith還寬 則以寬為主做縮放
            if (scaleCw > cWidth)
            {
                scaleCw = cWidth;
                ch = Convert.ToInt32(scaleCw * imgWratio);
                autoRatio = cWidth / imgWidth;
            }
            //計算左上Margin
            double left = (cWidth - scaleCw) / 2;
            double top = (cHeight - ch) / 2;
            return (scaleCw, ch, left, top, autoRatio);
        }

        public static string GetName(string name)
        {
            string ext = System.IO.Path.GetExtension(name);
            string cloneNameBase = string.Format("{0}-clone", System.IO.Path.GetFileNameWithoutExtension(name));
            List<int> existsArr = new List<int>();
            string suffix = string.Empty;
            try
            {
                // The search pattern also matches the original file and unrelated names, so only
                // names containing the clone base are counted below.
                foreach (var item in System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(name), System.IO.Path.GetFileNameWithoutExtension(name) + "*" + ext))
                {
                    string innerName = System.IO.Path.GetFileNameWithoutExtension(item);
                    //檢查是否為clone
                    if (innerName.Contains(cloneNameBase))
                    {
                        //取得檔名末碼 如:  xxxxx-clone(20)
                        string lastPostFix = innerName.Replace(cloneNameBase, string.Empty).Trim(new char[] { '(', ')' });
                        if (lastPostFix.Equals(string.Empty))
                        {
                            existsArr.Add(1);
                            continue;
                        }
                        if (int.TryParse(lastPostFix, out int number))
                        {
                            existsArr.Add(number);
                        }
                    }
                }
                // After sorting, the loop stops at the first gap; without a gap, the suffix
                // becomes one more than the last entry.
                existsArr.Sort();
                for (int i = 0; i < existsArr.Count; i++)
                {
                    int shouldBe = i + 1;
                    if (existsArr[i] != shouldBe)
                    {
                        suffix = shouldBe.Equals(1) ? string.Empty : shouldBe.ToString();
                        break;
                    }
                    int next = shouldBe + 1;
                    suffix = next.ToString();
                }
                if (!suffix.Equals(string.Empty))
                {
                    suffix = "(" + suffix + ")";
                }
            }
            catch
            {
                // On any failure, for example a folder that cannot be listed, a GUID is used as
                // the suffix without parentheses.
                suffix = Guid.NewGuid().ToString();
            }
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(name), string.Format("{0}{1}{2}", cloneNameBase, suffix, ext));
        }
    }
}
