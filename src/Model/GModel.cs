/*
 * Holds one editing project: the ordered frame list, the overlay layers, the initial and current
 * canvas sizes, a background colour string and a Round value. Constructing it ensures that the
 * temp folder under the user's Documents exists, so later code can write files there without
 * checking first. Layers is created once in the constructor and exposed without a setter, so its
 * contents change but the collection instance does not.
 */
using GifClient.ViewModels;
using Reactive.Bindings;
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace GifClient.Model
{
    public class GModel : ViewModelBase
    {
        public ObservableCollection<GItem> Items { get; } = new ObservableCollection<GItem>();

        private int round;
        /// <summary>
        /// ProjectPath is static and shared by all instances; its value is resolved once, when the
        /// type is first used.
        /// </summary>
        public static String ProjectPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Gifify", "temp");

        private int initWidth;
        private int initHeight;
        private int cwidth;
        private int cheight;
        /// <summary>
        /// The background starts as white in "#RRGGBB" form and is stored as a string, not a Color.
        /// </summary>
        private string bgColor = "#FFFFFF";

        public GModel() {
            // CreateDirectory also creates missing parent folders, so the "Gifify" folder need not
            // exist beforehand.
            if (!Directory.Exists(ProjectPath))
            {
                Directory.CreateDirectory(ProjectPath);
            }
            Layers = new ReactiveCollection<GLayer>();

        }

        public int Round
        {
            get => round;
            set => SetProperty(ref round, value);
        }

        public int InitWidth
        { 
            get { return initWidth; }
            set { SetProperty(ref initWidth, value); }
        }

        public int InitHeight
        {
            get { return initHeight; }
            set { SetProperty(ref initHeight, value); }
        }

        public int CWidth
        {
            get { return cwidth; }
            set { SetProperty(ref cwidth, value); }
        }

        public int CHeight
        {
            get { return cheight; }
            set { SetProperty(ref cheight, value); }
        }

        public string BgColor
        {
            get { return bgColor; }
            set { SetProperty(ref bgColor, value); }
        }

        public ReactiveCollection<GLayer> Layers { get; }
    }
}
