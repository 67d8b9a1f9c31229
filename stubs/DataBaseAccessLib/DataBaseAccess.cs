// Stand-in for DataBaseAccessLib.DataBaseAccess of the outside DataBaseAccessLib library, which
// can't be had here: only the members the project calls, working for real through SqlClient.
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text.RegularExpressions;

namespace DataBaseAccessLib
{
    /// <summary>
    /// One connection to the database named by the connection string "DataBaseAccess" of the
    /// configuration file. Each @name of a statement is bound from the source object's public
    /// property of that name.
    /// </summary>
    public class DataBaseAccess
    {
        private SqlConnection connection;

        /// <summary>The error of the last call that failed.</summary>
        public string LastMessage { get; private set; }

        public bool open()
        {
            try
            {
                connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DataBaseAccess"].ConnectionString);
                connection.Open();
                return true;
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
                return false;
            }
        }

        public void close()
        {
            if (connection != null)
                connection.Close();
        }

        public DataTable getDataTable(string sql, object source)
        {
            try
            {
                DataTable table = new DataTable();
                using (SqlDataAdapter adapter = new SqlDataAdapter(CreateCommand(sql, source)))
                    adapter.Fill(table);
                return table;
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
                throw;
            }
        }

        public bool executeNonQuery(string sql, object source)
        {
            try
            {
                CreateCommand(sql, source).ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
                return false;
            }
        }

        private SqlCommand CreateCommand(string sql, object source)
        {
            SqlCommand command = new SqlCommand(sql, connection);
            foreach (Match match in Regex.Matches(sql, @"@(\w+)"))
            {
                string name = match.Groups[1].Value;
                PropertyInfo property = source == null ? null : source.GetType().GetProperty(name);
                if (property == null || command.Parameters.Contains("@" + name))
                    continue;
                command.Parameters.AddWithValue("@" + name, property.GetValue(source, null) ?? DBNull.Value);
            }
            return command;
        }
    }
}
