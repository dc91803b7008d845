namespace VelveTia.FrameWork.Sys
{
    /// <summary>
    /// 通用模型池接口
    /// </summary>
    public interface IPoolModel
    {
        /// <summary>
        /// 清空状态
        /// </summary>
        void Clear();
    }
}
