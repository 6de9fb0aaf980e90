using System.Collections.Generic;

namespace IxlaTo.Models;

/// <summary>
/// The portal's list of localization teams.
/// </summary>
public class Tenants
{
    public List<TenantData> data { get; set; } = new();
}

public class TenantData
{
    public int id { get; set; }
    public string name { get; set; }
}
