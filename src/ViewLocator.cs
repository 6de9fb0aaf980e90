/*
 * Maps a view model to its view by name: "ViewModel" is replaced with "View" in the full type
 * name, and that type is created with its parameterless constructor. Only ViewModelBase instances
 * match.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using IxlaTo.ViewModels;
using System;
using CommunityToolkit.Mvvm.DependencyInjection;


namespace IxlaTo;

public class ViewLocator : IDataTemplate
{
	public Control Build(object? data)
	{
		if (data == null)
			return new TextBlock { Text = "data was null" };
		var name = data.GetType().FullName!.Replace("ViewModel", "View");
		// Without an assembly name, Type.GetType searches only this assembly and the core library.
		var type = Type.GetType(name);

		if (type != null)
		{
			return (Control)Activator.CreateInstance(type)!;
		}
		else
		{
			return new TextBlock { Text = "Not Found: " + name };
		}
	}

	public bool Match(object? data)
	{
		return data is ViewModelBase;
	}
}
