using GifClient.Controls;
using System.Runtime.CompilerServices;

namespace GifClient.Model
{
    /// <summary>
    /// 拼图布局：布局类型、格子数和每个格子的内容（Item0..Item8）
    /// </summary>
    public class PuzzleItem : BindableBase
    {
        private readonly PzLayItem[] items = new PzLayItem[9];
        private int itemCount;

        public bool Vip { get; set; }

        public string LayoutType { get; set; }

        public int ItemCount
        {
            get => itemCount;
            set
            {
                itemCount = value;
                for (int i = 0; i < value; i++)
                {
                    items[i] = new PzLayItem();
                }
            }
        }

        public PzLayItem Item0 { get => items[0]; set => Set(0, value); }
        public PzLayItem Item1 { get => items[1]; set => Set(1, value); }
        public PzLayItem Item2 { get => items[2]; set => Set(2, value); }
        public PzLayItem Item3 { get => items[3]; set => Set(3, value); }
        public PzLayItem Item4 { get => items[4]; set => Set(4, value); }
        public PzLayItem Item5 { get => items[5]; set => Set(5, value); }
        public PzLayItem Item6 { get => items[6]; set => Set(6, value); }
        public PzLayItem Item7 { get => items[7]; set => Set(7, value); }
        public PzLayItem Item8 { get => items[8]; set => Set(8, value); }

        private void Set(int index, PzLayItem value, [CallerMemberName] string propertyName = null)
        {
            items[index] = value;
            RaisePropertyChanged(propertyName);
        }
    }
}
