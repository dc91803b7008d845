namespace VelveTia.FrameWork.Sys
{
    /// <summary>
    /// 模型池对象创建代理
    /// </summary>
    /// <typeparam name="TModel"></typeparam>
    /// <returns></returns>
    public delegate TModel PoolModelCreater<TModel>()
        where TModel : IPoolModel;
}
