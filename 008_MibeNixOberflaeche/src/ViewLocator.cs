/*
 * Builds a view for a view model by replacing "ViewModel" with "View" in its full type name and
 * creating that type; Match accepts only ObservableObject instances.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using CommunityToolkit.Mvvm.ComponentModel;

namespace MibeNix.Oberflaeche;

public class ViewLocator : IDataTemplate
{
    public Control? Build(object? param)
    {
        if (param is null)
            return null;

        // Every occurrence is replaced, so A.ViewModels.MainViewModel becomes A.Views.MainView.
        var name = param.GetType().FullName!
            .Replace("ViewModel", "View", StringComparison.Ordinal);
        var type = Type.GetType(name);

        if (type != null)
        {
            return (Control)Activator.CreateInstance(type)!;
        }

        return new TextBlock { Text = "Not Found: " + name };
    }

    public bool Match(object? data)
    {
        return data is ObservableObject;
    }
}
