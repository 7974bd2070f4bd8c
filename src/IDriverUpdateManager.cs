/*
 * Contract for checking driver updates and downloading drivers. The three CheckDriverHasUpdate
 * overloads differ only in how the update list is returned. CloseHttp and CancelHttp use the same
 * CloseHttpRequest delegate that SurfingHttpWebClient.SetClose accepts. BeginDownLoad reports
 * per-item progress and final success through the Common.IO delegates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Common;
using Common.IO;
using Entity;

namespace SymeVel
{
    /// <summary>
    /// 驱动更新管理
    /// </summary>
    public interface IDriverUpdateManager
    {
        bool CheckDriverHasUpdate(out DataSet UpdateList);
        bool CheckDriverHasUpdate(out List<PhoneDeviceDriver> PhoneDriverUpdateList);
        bool CheckDriverHasUpdate();
        event CloseHttpRequest CloseHttp;
        void CancelHttp();
        void BeginDownLoad(List<PhoneDeviceDriver> downLoadList, String mainPath, DownDriverProgressChanaged dataReceive, DownDriverCompleted finishDataReceive);
    }
}
