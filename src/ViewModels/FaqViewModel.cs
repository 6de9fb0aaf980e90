/*
 * Fills four help-entry lists for the FAQ screen: the constructor starts an asynchronous load that
 * fetches entries from the API service and routes each one into a list by its section number. The
 * load is not awaited, so the lists fill after construction, and the view sees the additions
 * through the observable collections.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using IxlaTo.Services;
using System;
using System.Collections.ObjectModel;

namespace IxlaTo.ViewModels;

public partial class FaqViewModel : ViewModelBase
{
	/// <summary>
	/// Sections map 1 to manager questions, 2 to localizations, 3 to alpha and 5 to support; any
	/// other section, such as 4, is dropped.
	/// </summary>
	public async void LoadData()
	{
		var faqs = await ApiService?.GetFaqs();

		// A null result adds nothing and leaves all lists empty.
		if(faqs != null)
		{
			foreach(var faq in faqs.response)
			{
				if(faq.section == 1)
				{
					var faqItem = new FaqItemViewModel(faq.id,
						faq.subject,
						faq.contents, faq.section
						);
					ManagerFAQs?.Add(faqItem);
				}
				else if(faq.section == 2)
				{
                    var faqItem = new FaqItemViewModel(faq.id,
                        faq.subject,
                        faq.contents, faq.section
                        );
					Localizations?.Add(faqItem);
                }
				else if(faq.section == 3)
				{
					var faqItem = new FaqItemViewModel(faq.id,
						faq.subject,
						faq.contents, faq.section
						);
						Alpha?.Add(faqItem);
                }
                else if(faq.section == 5)
				{
                    var faqItem = new FaqItemViewModel(faq.id,
                        faq.subject,
                        faq.contents, faq.section
                        );
                    Support?.Add(faqItem);

                }
			}
		}
	}

    IAPIService ApiService { get; set; } = Ioc.Default.GetRequiredService<IAPIService>();

    [ObservableProperty]
	private ObservableCollection<FaqItemViewModel> managerFAQs = new();

    [ObservableProperty]
	private ObservableCollection<FaqItemViewModel> localizations = new();

    [ObservableProperty]
	private ObservableCollection<FaqItemViewModel> support = new();

    [ObservableProperty]
	private ObservableCollection<FaqItemViewModel> alpha = new();

    public FaqViewModel()
	{
		LoadData();
	}
}
