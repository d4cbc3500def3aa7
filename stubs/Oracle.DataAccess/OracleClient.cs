// Stand-in for the Oracle client library (ODP.NET), which can't be had here. Only the members
// that the service calls, each handing the work on to Npgsql against PostgreSQL: the connection
// string and the SQL go through unchanged, and Npgsql takes the :name placeholders as they are.
using System;
using System.Globalization;
using Npgsql;
using Oracle.DataAccess.Types;

namespace Oracle.DataAccess.Client {
    public class OracleConnection : IDisposable {

        internal readonly NpgsqlConnection connection;

        public OracleConnection(String connectionString) {
            connection = new NpgsqlConnection(connectionString);
        }

        public void Open() {
            connection.Open();
        }

        public void Dispose() {
            connection.Dispose();
        }
    }

    public class OracleParameter : NpgsqlParameter {

        public OracleParameter(String parameterName, Object value) : base(parameterName, value) {
        }
    }

    public class OracleCommand : IDisposable {

        private readonly NpgsqlCommand command;

        public OracleCommand(String commandText, OracleConnection connection) {
            command = new NpgsqlCommand(commandText, connection.connection);
        }

        public NpgsqlParameterCollection Parameters {
            get { return command.Parameters; }
        }

        // Npgsql binds named placeholders by name either way.
        public Boolean BindByName { get; set; }

        public OracleDataReader ExecuteReader() {
            return new OracleDataReader(command.ExecuteReader());
        }

        public void Dispose() {
            command.Dispose();
        }
    }

    public class OracleDataReader : IDisposable {

        private readonly NpgsqlDataReader reader;

        internal OracleDataReader(NpgsqlDataReader reader) {
            this.reader = reader;
        }

        public Boolean Read() {
            return reader.Read();
        }

        public Int32 GetOrdinal(String name) {
            return reader.GetOrdinal(name);
        }

        public String GetString(Int32 i) {
            return reader.GetString(i);
        }

        public Boolean IsDBNull(Int32 i) {
            return reader.IsDBNull(i);
        }

        public OracleDecimal GetOracleDecimal(Int32 i) {
            return new OracleDecimal(reader.GetDecimal(i));
        }

        public void Dispose() {
            reader.Dispose();
        }
    }
}

namespace Oracle.DataAccess.Types {
    public struct OracleDecimal {

        private readonly Decimal value;

        public OracleDecimal(Decimal value) {
            this.value = value;
        }

        // The plain number, such as "42", whatever the culture.
        public override String ToString() {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
