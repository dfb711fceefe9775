using System.Security.Cryptography;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Models.Bases;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using System.Text.Json;
using System.Windows;
using Wpf.Ui.Controls;

namespace ValleVia.ViewModels.Controls.Auth.Login
{
    public partial class GPAMainLoginViewModel : GPABaseViewModel
    {
    }
}
