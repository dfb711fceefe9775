using System.Security.Cryptography;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using WelnoNix.Paperless.RestfulWebApiTrigger.Shared.DBModels.Common;
using WelnoNix.Paperless.RestfulWebApiTrigger.Shared.DBModels.Envelope_2;
using WelnoNix.Paperless.RestfulWebApiTrigger.Shared.ResultModels.Common;
using ValleVia.Dialogs.Common;
using ValleVia.Dialogs.RestfulApiAccessViaHardDisk.Models;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Messages;
using ValleVia.Models.Bases;
using ValleVia.Services;
using ValleVia.Services.Common;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Auth.BindingCheck;
using ValleVia.ViewModels.Controls.Common;
using GPAIntegratedAPIs.JWT.Common;
using GPAIntegratedAPIs.RestfulApiHelper.Common;
using GPAIntegratedAPIs.RestfulApiHelper.HardDiskReading.Models;
using GPALibraryCS.Enums;
using GPALibraryCS.Exceptions;
using GPALibraryCS.Tool;
using GPALibraryCS.Types;
using GPARaidenServices.Gmail;
using GPARaidenServices.LineNotify.Models;
using GPAWebApiHelper.Clients.Providers;
using GPAWebApiHelper.Enums;
using RestSharp;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using ValleVia.ViewModels.Controls.Social.Update.Common;
using System.Windows;
using ValleVia.Dialogs.RestfulApiAccessViaHardDisk;
using Wpf.Ui.Controls;
using ValleVia.Dialogs.Common.OpenTextFile.Libraries.TXT;
using ValleVia.Views.Controls.Social;
using ValleVia.ViewModels.Controls.Auth.Register;

namespace ValleVia.ViewModels.Controls.Auth.Login
{
    public partial class GPAMainLoginViewModel : GPABaseViewModel
    {
    }
}
