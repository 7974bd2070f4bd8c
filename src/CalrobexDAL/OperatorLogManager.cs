/*
 * Appends operator log rows to the OperatorLog table through one shared instance; the private
 * constructor keeps Instance the only one.
 */
using Entity.ShareMemoryModel;

namespace CalrobexDAL
{
    /// <summary>
    /// 操作日志
    /// </summary>
    public class OperatorLogManager
    {
        public static readonly OperatorLogManager Instance = new OperatorLogManager();

        private OperatorLogManager()
        {
        }

        public bool SaveOperatorLog(OperatorLog log)
        {
            // Fifteen values bind by position to @p0…@p14, so their order must follow the column
            // list; returns true when a row is inserted.
            return SqliteHelper.ExecuteNonQuery(null,
                "INSERT INTO OperatorLog(Status, PhoneUa, IMEI, IMIS, IntallTime, TimeTicks, Time, SectionId, AppId, AppName, PackageName, VersionCode, VersionName, UserId, ErrorCode) " +
                "VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14)",
                log.Status, log.PhoneUa, log.IMEI, log.IMIS, log.IntallTime, log.TimeTicks, log.Time, log.SectionId,
                log.AppId, log.AppName, log.PackageName, log.VersionCode, log.VersionName, log.UserId, log.ErrorCode) > 0;
        }
    }
}
