/*
 * Holds one help entry for display, storing its fields as given but wrapping the body text in a
 * div styled with white text.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxlaTo.ViewModels;

public class FaqItemViewModel: ViewModelBase
{
	public FaqItemViewModel(int id, string subject, string contents, int section) 
	{
		Id = id;
		Subject = subject;
        Contents = "<div style='color: #FFFFFF;'>" + contents + "</div>";
		Section = section;
	}

	public int Id { get; set; }
	public string? Subject { get; set; }
	public string? Contents { get; set; }
	public int Section { get; set; }
}
