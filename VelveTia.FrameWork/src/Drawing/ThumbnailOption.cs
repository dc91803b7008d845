namespace VelveTia.FrameWork.Drawing
{
    /// <summary>
    /// 缩略图生产方式
    /// </summary>
    public enum ThumbnailOption
    {
        /// <summary>
        /// 指定高，宽按比例
        /// </summary>
        SetHeight = 1,
        /// <summary>
        /// 指定宽，高按比例
        /// </summary>
        SetWeight = 2,
        /// <summary>
        /// 指定宽高，比例无效
        /// </summary>
        SetHeightAndWeight = 3,
        /// <summary>
        /// 指定宽高裁减（不变形）
        /// </summary>
        CutHeightAndWeight = 4
    }
}
