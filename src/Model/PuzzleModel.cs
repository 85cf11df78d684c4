/*
 * Holds collage settings and the catalogue of layout choices. Border width starts at zero, the
 * initial and current canvas sizes all start at 480, and the background starts white. The
 * constructor fills Items with fourteen fixed entries. Each entry names a two-digit LayoutType,
 * the number of pictures the layout takes and whether it is VIP-only. Consumers tell layouts apart
 * by the LayoutType string, not by object identity.
 */
using GifClient.ViewModels;
using System.Collections.ObjectModel;

namespace GifClient.Model
{
    public class PuzzleModel : ViewModelBase
    {
        private int borderWidth;
		public int BorderWidth { 
            get => borderWidth; 
            set => SetProperty(ref borderWidth, value); 
        }

		/// <summary>
		/// The initial and current sizes begin equal, so nothing has been resized until CWidth or
		/// CHeight is changed.
		/// </summary>
		private int initWidth = 480;
        public int InitWidth
        {
            get { return initWidth; }
            set { SetProperty(ref initWidth, value); }
        }

        private int initHeight = 480;
        public int InitHeight
        {
            get { return initHeight; }
            set { SetProperty(ref initHeight, value); }
        }

        private int cwidth = 480;

        public int CWidth
        {
            get { return cwidth; }
            set { SetProperty(ref cwidth, value); }
        }


        private int cheight = 480;

        public int CHeight
        {
            get { return cheight; }
            set { SetProperty(ref cheight, value); }
        }

        private string bgColor = "#FFFFFF";

        public string BgColor
        {
            get { return bgColor; }
            set { SetProperty(ref bgColor, value); }
        }

        /// <summary>
        /// Items has no setter; the catalogue is filled once in the constructor and later changes
        /// happen on this same collection.
        /// </summary>
        public ObservableCollection<PuzzleItem> Items { get; } = new ObservableCollection<PuzzleItem>();

        /// <summary>
        /// Entries are added in LayoutType order, so each entry's index in Items equals the number
        /// in its LayoutType. Layouts 00 to 05 are free and take 2 or 3 pictures. Layouts 06 to 13
        /// are VIP and take 3, 4, 6 or 9 pictures.
        /// </summary>
        public PuzzleModel()
        {
            //0,1
            Items.Add(new PuzzleItem
            {
                Vip = false,
                LayoutType = "00",
                ItemCount = 2
            });

            // Layouts 00 and 01 both take two pictures; only LayoutType distinguishes them.
            Items.Add(new PuzzleItem
            {
                Vip = false,
                LayoutType = "01",
                ItemCount = 2
            });

			//2,3,4,5
			Items.Add(new PuzzleItem
			{
				Vip = false,
				LayoutType = "02",
				ItemCount = 3
			});

			Items.Add(new PuzzleItem
			{
				Vip = false,
				LayoutType = "03",
				ItemCount = 3
			});

            Items.Add(new PuzzleItem
            {
                Vip = false,
                LayoutType = "04",
                ItemCount = 3
            });

			Items.Add(new PuzzleItem
			{
				Vip = false,
				LayoutType = "05",
				ItemCount = 3
			});

			//06
			Items.Add(new PuzzleItem
            {
                Vip = true,  //真
                LayoutType = "06",
                ItemCount = 4
            });

            //07
            Items.Add(new PuzzleItem
            {
                Vip = true,  //真
                LayoutType = "07",
                ItemCount = 3
            });

            //08
            Items.Add(new PuzzleItem
            {
                Vip = true,  //真
                LayoutType = "08",
                ItemCount = 3
            });

            //09
            Items.Add(new PuzzleItem
            {
                Vip = true,  //真
                LayoutType = "09",
                ItemCount = 4
            });

            //10
            Items.Add(new PuzzleItem
            {
                Vip = true,  //真
                LayoutType = "10",
                ItemCount = 4
            });

            //11
            Items.Add(new PuzzleItem
            {
                Vip = true,  //真
                LayoutType = "11",
                ItemCount = 4
            });


            //12
            Items.Add(new PuzzleItem
            {
                Vip = true,  //真
                LayoutType = "12",
                ItemCount = 6
            });

            //13
            Items.Add(new PuzzleItem
            {
                Vip = true,  //真
                LayoutType = "13",
                ItemCount = 9
            });
        }
    }
}
