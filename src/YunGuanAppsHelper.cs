/*
 * Extracts the pushed application list from the login attribute JSON and collapses every unusable
 * case to null. Callers therefore only receive a list with at least one app.
 */
using Entity;
using Newtonsoft.Json;

namespace SymeVel
{
    /// <summary>
    /// 登录属性中的云管应用
    /// </summary>
    public static class YunGuanAppsHelper
    {
        /// <summary>
        /// 没有云管应用时返回 null
        /// </summary>
        public static YunGuanApps GetYunGuanApps(string loginAttributeInfo)
        {
            try
            {
                YunGuanApps apps = JsonConvert.DeserializeObject<YunGuanApps>(loginAttributeInfo ?? "");
                // A null input parses as empty, so null input, malformed JSON, a missing Apps list
                // and an empty list all return null.
                return apps != null && apps.Apps != null && apps.Apps.Count > 0 ? apps : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
