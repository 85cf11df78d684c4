namespace GifClient.Model
{
    /// <summary>
    /// 画布宽高比
    /// </summary>
    public enum WidthHeightRatio
    {
        Original,
        D169,
        D11,
        /// <summary>
        /// ComputeOutputSize gives D916 no reshaping of its own and keeps the canvas size.
        /// </summary>
        D916,
        Round
    }
}
