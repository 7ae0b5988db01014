/*
 * An observable label whose generated Text and Rot properties raise change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace MibeNix.Contracts.Companies;

public sealed partial class Fahrtmarke : ObservableObject
{
    [ObservableProperty] private string _text = "";
    [ObservableProperty] private bool _rot;
}
