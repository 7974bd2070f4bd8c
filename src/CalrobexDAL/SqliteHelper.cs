using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Windows.Forms;
using Common;
using Mono.Data.Sqlite;

namespace CalrobexDAL
{
    /// <summary>
    /// SQLite 访问，新库时按 Config\Schema.sql 建表；tran 为空时每次调用开关一个连接；参数名 @p0、@p1…
    /// </summary>
    internal static class SqliteHelper
    {
        private static readonly object m_Lock = new object();
        private static bool m_Checked;

        /// <summary>
        /// m_Checked makes the schema step possible only on the first Open in the process, when the
        /// file is absent; later opens never run Schema.sql.
        /// </summary>
        private static SqliteConnection Open()
        {
            string path = string.Format("{0}\\{1}", Application.StartupPath, Config.GetObj.DataBase);
            // The lock serialises opening and the schema step, not the commands later run on the
            // returned connection.
            lock (m_Lock)
            {
                bool isNew = !m_Checked && !File.Exists(path);
                SqliteConnection conn = new SqliteConnection(string.Format("Data Source={0};Version=3;", path));
                conn.Open();
                if (isNew)
                {
                    string schema = File.ReadAllText(string.Format("{0}\\Config\\Schema.sql", Application.StartupPath));
                    using (SqliteCommand cmd = new SqliteCommand(schema, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                m_Checked = true;
                return conn;
            }
        }

        private static T Run<T>(DbTransaction tran, string sql, object[] values, Func<SqliteCommand, T> action)
        {
            // With a transaction, its connection is reused and left open for the caller; without
            // one, a fresh connection is opened and then disposed in finally.
            SqliteConnection conn = tran == null ? Open() : (SqliteConnection)tran.Connection;
            try
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, conn, (SqliteTransaction)tran))
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        // Values bind by position: values[0] becomes @p0, values[1] becomes @p1,
                        // and so on.
                        cmd.Parameters.AddWithValue("@p" + i, values[i]);
                    }
                    return action(cmd);
                }
            }
            finally
            {
                if (tran == null)
                {
                    conn.Dispose();
                }
            }
        }

        public static int ExecuteNonQuery(DbTransaction tran, string sql, params object[] values)
        {
            return Run(tran, sql, values, cmd => cmd.ExecuteNonQuery());
        }

        // 无结果或 DBNull 时返回 null
        public static object ExecuteScalar(DbTransaction tran, string sql, params object[] values)
        {
            object result = Run(tran, sql, values, cmd => cmd.ExecuteScalar());
            // ExecuteScalar gives null when no row comes back, and DBNull is turned into null too,
            // so callers need only a null test.
            return result is DBNull ? null : result;
        }

        // 无记录时返回 null
        public static DataSet Query(string sql, params object[] values)
        {
            DataSet ds = new DataSet();
            // Fill returns the number of rows added. Zero gives null, so a non-null result always
            // has Tables[0].Rows[0]. Query takes no transaction and always uses its own
            // connection.
            int rows = Run(null, sql, values, cmd => new SqliteDataAdapter(cmd).Fill(ds));
            return rows == 0 ? null : ds;
        }
    }
}
