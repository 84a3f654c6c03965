/*
 * Builds MySQL connections from the configured MySqlConnection string, opening them on request,
 * and records each one handed out so that Dispose can dispose them all together.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using MySql.Data.MySqlClient;

namespace IxriRa.CMS.Kernel.DataAccess
{
    /// <summary>
    /// 取得資料庫連線。連線字串取自設定檔 (網站的 Web.config，或程式的 .config) 的 MySqlConnection。
    /// Dispose 關閉由此取得的連線。
    /// </summary>
    public class Utility : IDisposable
    {
        public const string ConnectionStringName = "MySqlConnection";

        private readonly List<MySqlConnection> connections = new List<MySqlConnection>();

        public MySqlConnection GetConnection()
        {
            return GetConnection(false);
        }

        /// <summary>
        /// open 為 true 時開啟連線，連線字串未設定或資料庫無法連線時丟出例外。
        /// </summary>
        public MySqlConnection GetConnection(bool open)
        {
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings[ConnectionStringName];
            // A missing entry and an empty string fail the same way, before any connection object
            // exists.
            if (setting == null || string.IsNullOrEmpty(setting.ConnectionString))
                throw new ConfigurationErrorsException("The connection string " + ConnectionStringName + " is not set.");

            MySqlConnection connection = new MySqlConnection(setting.ConnectionString);
            if (open)
                connection.Open();
            // Tracking happens after Open, so a connection whose Open throws is neither returned
            // nor disposed by Dispose.
            connections.Add(connection);
            return connection;
        }

        public void Dispose()
        {
            foreach (MySqlConnection connection in connections)
                connection.Dispose();
            // Clearing makes a repeated Dispose a no-op, and later GetConnection calls start a
            // fresh list.
            connections.Clear();
        }
    }
}
