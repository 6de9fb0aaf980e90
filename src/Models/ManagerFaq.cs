/*
 * Holds the FAQ list that GetFaqs returns, with its items under response.
 */
using System.Collections.Generic;

namespace IxlaTo.Models;

public class ManagerFaq
{
    public List<ManagerFaqItem> response { get; set; } = new();
}

public class ManagerFaqItem
{
    public int id { get; set; }
    public string subject { get; set; }
    public string contents { get; set; }
    public int section { get; set; }
}
