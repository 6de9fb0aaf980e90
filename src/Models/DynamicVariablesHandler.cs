using System.Collections.Generic;

namespace IxlaTo.Models;

public class DynamicVariable
{
    public string Name { get; set; }
    public long Value { get; set; }
}

/// <summary>
/// Values that install tasks store for later tasks, such as an offset found by search_binary. A task
/// names a variable "|offset|" and another reads it as "offset": the bars are not part of the name.
/// </summary>
public class DynamicVariablesHandler
{
    private readonly Dictionary<string, DynamicVariable> _variables = new();

    public void AddVariable(DynamicVariable variable) => _variables[variable.Name.Trim('|')] = variable;

    public DynamicVariable GetVariable(string name) => _variables.GetValueOrDefault(name.Trim('|'));
}
