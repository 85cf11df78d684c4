using GifClient.Controls;
using System.Runtime.CompilerServices;

namespace GifClient.Model
{
    /// <summary>
    /// 拼图布局：布局类型、格子数和格子的内容（Item0..Item8）
    /// 九个格子都建好（AddAsync 最多填 9 个文件，换布局时把非空格子搬到新布局），布局只用前 ItemCount 个
    /// </summary>
    public class PuzzleItem : BindableBase
    {
        /// <summary>
        /// There are always nine slots, matching Item0..Item8. No layout that PuzzleModel builds
        /// has an ItemCount above nine.
        /// </summary>
        private readonly PzLayItem[] items = Enumerable.Range(0, 9).Select(o => new PzLayItem()).ToArray();

        public bool Vip { get; set; }

        public string LayoutType { get; set; }

        /// <summary>
        /// With ItemCount 0, Filled is true, because All returns true on an empty sequence.
        /// </summary>
        public int ItemCount { get; set; }

        //布局的每个格子都有了图片
        public bool Filled => items.Take(ItemCount).All(o => !o.Empty);

        public PzLayItem Item0 { get => items[0]; set => Set(0, value); }
        public PzLayItem Item1 { get => items[1]; set => Set(1, value); }
        public PzLayItem Item2 { get => items[2]; set => Set(2, value); }
        public PzLayItem Item3 { get => items[3]; set => Set(3, value); }
        public PzLayItem Item4 { get => items[4]; set => Set(4, value); }
        public PzLayItem Item5 { get => items[5]; set => Set(5, value); }
        public PzLayItem Item6 { get => items[6]; set => Set(6, value); }
        public PzLayItem Item7 { get => items[7]; set => Set(7, value); }
        public PzLayItem Item8 { get => items[8]; set => Set(8, value); }

        /// <summary>
        /// CallerMemberName fills in the calling ItemN property name, so the binding for that
        /// property is the one notified.
        /// </summary>
        private void Set(int index, PzLayItem value, [CallerMemberName] string propertyName = null)
        {
            items[index] = value;
            RaisePropertyChanged(propertyName);
        }
    }
}
