using System.Data;
using MESF.Core.API.Models;
using MySqlConnector;

namespace MESF.Core.API.Services;

/// <summary>
/// Runs each request's Method as the MariaDB stored procedure of that name ("MMS.GetAssetPath" is
/// procedure GetAssetPath of database MMS) and returns every result set it selects.
/// </summary>
public class ExecutionService : IExecutionService {
    private readonly string _connectionString;

    public ExecutionService(string connectionString) {
        _connectionString = connectionString;
    }

    public ExecuteResponse ExecuteWithoutUser(ExecuteRequest request) {
        using var connection = new MySqlConnection(_connectionString);
        connection.Open();
        using var command = new MySqlCommand(request.Method, connection) { CommandType = CommandType.StoredProcedure };
        foreach (var parameter in request.Parameters) {
            command.Parameters.AddWithValue(parameter.Name, parameter.Value);
        }
        var response = new ExecuteResponse();
        using var reader = command.ExecuteReader();
        do {
            var table = new ExecuteTable();
            while (reader.Read()) {
                var row = new Dictionary<string, object>();
                for (int i = 0; i < reader.FieldCount; i++) {
                    row[reader.GetName(i)] = reader.GetValue(i);
                }
                table.Rows.Add(row);
            }
            response.Tables.Add(table);
        } while (reader.NextResult());
        return response;
    }
}
