using static Entity.DownLoadNote;

namespace SymeVel
{
    /// <summary>
    /// 当下载缓存应用完成之后的委托类
    /// </summary>
    /// <param name="isDownSucsess">判断是否下载成功</param>
    /// <param name="appDetail">安装应用信息</param>
    public delegate void DownLoadCacheAppCompleted(bool isDownSucsess, Entity.InstallAppInfo appDetail,InstallSource installSource);
    public delegate void DownErrorDo(string path);
    /// <summary>
    /// 存储安装成功的应用
    /// </summary>
    /// <param name="appId">应用Id</param>
    /// <param name="packName">包名</param>
    /// <param name="InstallStatus">安装状态</param>
    public delegate void InstallScuessApp(string appId, string packName, bool InstallStatus);
}
