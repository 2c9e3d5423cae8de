// Stands in for Oracle's managed client (Oracle.ManagedDataAccess.Client), with only the members
// FinTransUpgrade calls: each call is handed on to Npgsql, on the PostgreSQL database that the
// connect descriptor names (HOST, PORT, SERVICE_NAME), as the User Id and Password given.
using System.Data;
using System.Text.RegularExpressions;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnection
    {
        readonly NpgsqlConnection connection;

        public OracleConnection(string connectionString)
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder();
            builder.Host = Find(connectionString, @"\(HOST=([^)]*)\)");
            builder.Port = int.Parse(Find(connectionString, @"\(PORT=([^)]*)\)"));
            builder.Database = Find(connectionString, @"\(SERVICE_NAME=([^)]*)\)");
            builder.Username = Find(connectionString, @"User Id=([^;]*)");
            builder.Password = Find(connectionString, @"Password=([^;]*)");
            connection = new NpgsqlConnection(builder.ConnectionString);
        }

        public ConnectionState State
        {
            get { return connection.State; }
        }

        public void Open()
        {
            connection.Open();
        }

        public void Close()
        {
            connection.Close();
        }

        public OracleCommand CreateCommand()
        {
            return new OracleCommand(connection.CreateCommand());
        }

        public OracleTransaction BeginTransaction()
        {
            return new OracleTransaction(connection.BeginTransaction());
        }

        static string Find(string connectionString, string pattern)
        {
            return Regex.Match(connectionString, pattern, RegexOptions.IgnoreCase).Groups[1].Value.Trim();
        }
    }

    public class OracleTransaction
    {
        readonly NpgsqlTransaction transaction;

        internal OracleTransaction(NpgsqlTransaction transaction)
        {
            this.transaction = transaction;
        }

        public void Commit()
        {
            transaction.Commit();
        }
    }

    /// <summary>
    /// ODP.NET binds parameters by position unless BindByName is set to true, whereas this stub
    /// hands them to Npgsql, which matches them to the placeholders by name. The callers here add
    /// them in placeholder order, so both give the same binding.
    /// </summary>
    public class OracleCommand
    {
        internal readonly NpgsqlCommand command;
        readonly OracleParameterCollection parameters;

        internal OracleCommand(NpgsqlCommand command)
        {
            this.command = command;
            parameters = new OracleParameterCollection(command.Parameters);
        }

        public string CommandText
        {
            get { return command.CommandText; }
            set { command.CommandText = value; }
        }

        public OracleParameterCollection Parameters
        {
            get { return parameters; }
        }

        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return command.ExecuteScalar();
        }

        public OracleDataReader ExecuteReader()
        {
            return new OracleDataReader(command.ExecuteReader());
        }
    }

    public class OracleParameter
    {
        internal readonly NpgsqlParameter parameter;

        public OracleParameter(string parameterName, object obj)
        {
            parameter = new NpgsqlParameter(parameterName, obj);
        }
    }

    public class OracleParameterCollection
    {
        readonly NpgsqlParameterCollection parameters;

        internal OracleParameterCollection(NpgsqlParameterCollection parameters)
        {
            this.parameters = parameters;
        }

        public OracleParameter Add(OracleParameter parameter)
        {
            parameters.Add(parameter.parameter);
            return parameter;
        }
    }

    public class OracleDataReader
    {
        readonly NpgsqlDataReader reader;

        internal OracleDataReader(NpgsqlDataReader reader)
        {
            this.reader = reader;
        }

        public bool HasRows
        {
            get { return reader.HasRows; }
        }

        public bool Read()
        {
            return reader.Read();
        }

        public bool IsDBNull(int i)
        {
            return reader.IsDBNull(i);
        }

        public decimal GetDecimal(int i)
        {
            return reader.GetDecimal(i);
        }

        public string GetString(int i)
        {
            return reader.GetString(i);
        }

        public void Close()
        {
            reader.Close();
        }
    }

    public class OracleDataAdapter
    {
        readonly OracleCommand selectCommand;

        public OracleDataAdapter(OracleCommand selectCommand)
        {
            this.selectCommand = selectCommand;
        }

        public int Fill(DataTable dataTable)
        {
            return new NpgsqlDataAdapter(selectCommand.command).Fill(dataTable);
        }
    }
}
