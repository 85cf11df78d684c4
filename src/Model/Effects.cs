namespace GifClient.Model
{
    /// <summary>
    /// 文字动画效果
    /// </summary>
    public enum Effects
    {
        None,
        Shadow,
        Zoom,
        Twinkle,
        Shake,
        Gradients,
        Fault,
        Typing
    }
}
