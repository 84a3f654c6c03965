/*
 * Runs single MySQL commands, each on a connection opened for that call. ExecuteScalar,
 * ExecuteNonQuery and ExecuteDataTable all go through Execute, which attaches the connection and
 * optional transaction, runs a delegate and then clears the parameters. ExecuteReader stands apart
 * because its connection must stay open as long as the caller reads.
 */
using System;
using System.Configuration;
using System.Data;
using MySql.Data.MySqlClient;

namespace IxriRa.CMS.Kernel.DataAccess
{
    /// <summary>
    /// MySQL 存取。每次呼叫使用自己的連線；Reader 擁有自己的連線，Dispose 時關閉。
    /// trans 為 true 時，該次呼叫的語法在交易中執行：成功時 Commit，例外時 Rollback。
    /// </summary>
    public static class SqlHelper
    {
        public static MySqlDataReader ExecuteReader(string sql, bool trans = false, params MySqlParameter[] parameters)
        {
            // A reader only reads, so it needs no transaction; the connection closes with the reader.
            MySqlConnection connection = new Utility().GetConnection(true);
            // If building or executing the command throws, no reader exists to close the
            // connection, so it is closed here before rethrowing. On success the caller must
            // dispose the reader to release it.
            try
            {
                MySqlCommand command = new MySqlCommand(sql, connection);
                AddParameters(command, parameters);
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        public static object ExecuteScalar(string sql, bool trans = false, params MySqlParameter[] parameters)
        {
            MySqlCommand command = new MySqlCommand(sql);
            AddParameters(command, parameters);
            return ExecuteScalar(command, trans);
        }

        /// <summary>
        /// A caller-built command is accepted as is, but Execute replaces its Connection and
        /// Transaction.
        /// </summary>
        public static object ExecuteScalar(MySqlCommand command, bool trans = false)
        {
            return Execute(command, trans, c => c.ExecuteScalar());
        }

        public static int ExecuteNonQuery(string sql, bool trans = false, params MySqlParameter[] parameters)
        {
            MySqlCommand command = new MySqlCommand(sql);
            AddParameters(command, parameters);
            return Execute(command, trans, c => c.ExecuteNonQuery());
        }

        /// <summary>
        /// Takes no parameters, so any values must already be in the SQL text.
        /// </summary>
        public static DataTable ExecuteDataTable(string sql, bool trans = false)
        {
            return Execute(new MySqlCommand(sql), trans, c =>
            {
                DataTable table = new DataTable();
                new MySqlDataAdapter(c).Fill(table);
                return table;
            });
        }

        private static T Execute<T>(MySqlCommand command, bool trans, Func<MySqlCommand, T> run)
        {
            using (MySqlConnection connection = new Utility().GetConnection(true))
            {
                command.Connection = connection;
                // A transaction covers only this one command, and separate calls never share one.
                MySqlTransaction transaction = trans ? connection.BeginTransaction() : null;
                command.Transaction = transaction;
                try
                {
                    T result = run(command);
                    if (transaction != null)
                        transaction.Commit();
                    return result;
                }
                catch
                {
                    // The rollback happens before the exception is rethrown, so the caller sees
                    // the original error with nothing from this command committed.
                    if (transaction != null)
                        transaction.Rollback();
                    throw;
                }
                finally
                {
                    // Callers may reuse their parameter objects in a later command.
                    command.Parameters.Clear();
                }
            }
        }

        /// <summary>
        /// Tolerates a null array, which a caller gets by passing null explicitly to the params
        /// argument.
        /// </summary>
        private static void AddParameters(MySqlCommand command, MySqlParameter[] parameters)
        {
            if (parameters != null)
                command.Parameters.AddRange(parameters);
        }
    }
}
