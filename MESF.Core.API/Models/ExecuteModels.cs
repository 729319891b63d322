namespace MESF.Core.API.Models;

/// <summary>A call of a stored procedure: "SCHEMA.Procedure" and its parameters by name.</summary>
public class ExecuteRequest {
    public string Method { get; set; } = string.Empty;
    public List<Parameter> Parameters { get; set; } = new();
}

public class Parameter {
    public string Name { get; set; } = string.Empty;
    public object? Value { get; set; }
}

/// <summary>Every result set of the procedure, in order.</summary>
public class ExecuteResponse {
    public List<ExecuteTable> Tables { get; set; } = new();
}

/// <summary>One result set: each row maps a column name to its value.</summary>
public class ExecuteTable {
    public List<Dictionary<string, object>> Rows { get; set; } = new();
}
