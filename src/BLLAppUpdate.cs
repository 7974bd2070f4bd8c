/*
 * Defines InstallApp, which pairs an app's display details with the source that asked for its
 * install. BLLAppUpdate has only an empty constructor.
 */
using Entity;

namespace SymeVel
{
    public class BLLAppUpdate
    {
        public BLLAppUpdate()
        {
        }
    }

    public class InstallApp
    {
        public InstallAppInfo downDetail;
        public Entity.DownLoadNote.InstallSource installSource;

        /// <summary>
        /// Equal when appId, downloadUrl and installSource all match. The force-push list's
        /// Contains and Remove rely on this.
        /// </summary>
        public override bool Equals(object obj)
        {
            InstallApp inapp = obj as InstallApp;
            if (inapp == null)
                return false;
            if (inapp.downDetail.appId == this.downDetail.appId && inapp.downDetail.downloadUrl == this.downDetail.downloadUrl && inapp.installSource == this.installSource)
                return true;
            else
                return false;
        }
    }
}
