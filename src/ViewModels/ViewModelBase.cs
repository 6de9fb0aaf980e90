using CommunityToolkit.Mvvm.ComponentModel;

namespace IxlaTo.ViewModels;

public partial class ViewModelBase : ObservableObject
{
	
}
