namespace GifClient.ViewModels
{
    /// <summary>
    /// 当前打开的工具
    /// </summary>
    public enum DoType
    {
        /// <summary>
        /// Members take the values 0 to 5 in declaration order, so reordering them changes their
        /// numbers.
        /// </summary>
        Generate,
        Video2Gif,
        GifPuzzle,
        GifEditor,
        GifCrop,
        GifCompression
    }
}
