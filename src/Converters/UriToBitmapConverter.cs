/*
 * Turns a path string into an image source for binding. Empty paths and missing files give
 * Binding.DoNothing, strings starting with "http" are returned unchanged, and existing local files
 * are read fully into memory and frozen. A numeric ConverterParameter limits the decoded size of
 * the longer side, and any exception gives Binding.DoNothing.
 */
using System;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace GifClient.Converters {
    public class UriToBitmap : System.Windows.Data.IValueConverter {
        public static UriToBitmap Default { get; } = new UriToBitmap();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            try {
                string sourcePath = value as string;
                string strSize = parameter as string;
                if (string.IsNullOrEmpty(sourcePath))
                    return System.Windows.Data.Binding.DoNothing;
                // Web addresses are passed through as the original string without being loaded
                // here.
                if (sourcePath.StartsWith("http"))
                    return sourcePath;

                if (!File.Exists(sourcePath))
                    return System.Windows.Data.Binding.DoNothing;

                // A parameter that is not an integer throws in Convert.ToInt32 and ends in the
                // catch as Binding.DoNothing.
                if (!string.IsNullOrEmpty(strSize))
                    return SourceFrom(sourcePath, System.Convert.ToInt32(strSize));

                return SourceFrom(sourcePath);

            } catch {
                return System.Windows.Data.Binding.DoNothing;
            }
        }

        /// <summary>
        /// Returns null when the file is gone or decoding fails.
        /// </summary>
        private static BitmapSource SourceFrom(string fileSource, int? size = null) {
            if(!System.IO.File.Exists(fileSource))
            {
                return null;
            }
            // FileShare.ReadWrite lets the file be opened while another process has it open for
            // writing.
            using (FileStream fs = new FileStream(fileSource, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                BitmapImage src = new BitmapImage();
                src.BeginInit();
                src.CacheOption = BitmapCacheOption.OnLoad; // 防止流关闭，解决文件打开时候删除
                try {
                    src.StreamSource = fs;

                    if (size != null) {
                        // 压缩图片：按原图较长的一边
                        var frame = BitmapFrame.Create(fs, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                        // The frame read moved the stream, so it is rewound for BitmapImage to
                        // read from the start.
                        fs.Position = 0;
                        // Example: a 3000 by 2000 image with size 200 sets DecodePixelWidth 200;
                        // with only one decode dimension set, the aspect ratio is kept and the
                        // result is about 200 by 133.
                        if (frame.PixelHeight > frame.PixelWidth) {
                            src.DecodePixelHeight = (int)size;
                        } else {
                            src.DecodePixelWidth = (int)size;
                        }
                    }
                    src.EndInit();

                    // Freezing makes the image read-only and usable from any thread.
                    src.Freeze();
                    return src;
                } catch {
                    return null;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Returning Binding.DoNothing means the target never writes back to the source.
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
