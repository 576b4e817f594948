/*
 * Provides small ADO.NET helpers. Two of them run SQL text on a SQL Server connection. Three
 * inspect or change a SQLite table by reading the columns of a one-row SELECT or issuing ALTER
 * TABLE, with names wrapped by QuoteIdentifier. None of them opens or closes the connection, so
 * the caller must pass an open one.
 */
using System;
using System.Data.SqlClient;
using System.Data.SQLite;

namespace XPlan
{
    public static class DataHelper
    {
        /// <summary>
        /// The caller passes a full SQL statement. The reader is closed before returning so the
        /// same connection can run its next command.
        /// </summary>
        public static bool HasRows(string sqlCommand, SqlConnection conn)
        {
            SqlCommand command = new SqlCommand(sqlCommand, conn);
            SqlDataReader reader = command.ExecuteReader();
            bool hasRows = reader.HasRows;
            reader.Close();

            return hasRows;
        }

        public static int ExecuteNonQuery(string sqlCommand, SqlConnection conn)
        {
            SqlCommand command = new SqlCommand(sqlCommand, conn);
            return command.ExecuteNonQuery();
        }


        /// <summary>
        /// Columns come from the result schema, and names are compared ignoring case.
        /// </summary>
        public static bool HasColumn(string tableName, string columnName, SQLiteConnection conn)
        {
            using SQLiteCommand command = new SQLiteCommand($"SELECT * FROM {QuoteIdentifier(tableName)} LIMIT 1", conn);
            using SQLiteDataReader reader = command.ExecuteReader();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (String.Compare(reader.GetName(i), columnName, ignoreCase: true) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when a column matches the name, ignoring case, and also reports Int64
        /// as its field type.
        /// </summary>
        public static bool IsColumnInteger(string tableName, string columnName, SQLiteConnection conn)
        {
            using SQLiteCommand command = new SQLiteCommand($"SELECT * FROM {QuoteIdentifier(tableName)} LIMIT 1", conn);
            using SQLiteDataReader reader = command.ExecuteReader();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                Type type = reader.GetFieldType(i);
                
                if ((String.Compare(reader.GetName(i), columnName, ignoreCase: true) == 0) && (type == typeof(Int64)))
                    return true;
            }
            return false;
        }

        public static void RenameColumn(string tableName, string columnName, string newColumnName, SQLiteConnection conn)
        {
            SQLiteCommand command = new SQLiteCommand($"ALTER TABLE {QuoteIdentifier(tableName)} RENAME COLUMN {QuoteIdentifier(columnName)} TO {QuoteIdentifier(newColumnName)}", conn);
            command.ExecuteNonQuery(); 
        }

        /// <summary>
        /// Doubles any embedded double quote and wraps the whole name in double quotes. For
        /// example, a"b becomes "a""b", and null becomes "".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? "").Replace("\"", "\"\"") + "\"";
        }

    }
}
