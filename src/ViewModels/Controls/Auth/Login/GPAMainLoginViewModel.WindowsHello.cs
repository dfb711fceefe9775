/*
 * Runs a Windows user-consent check (PIN, face or fingerprint, through UserConsentVerifier) and,
 * once it is verified, reloads the stored session, fetches the signed-in user's info and passes
 * control to either AddIdCardNumberCommand or LoginCommand. Tokens from the reloaded session are
 * copied into the shared _keycloakTokenObj field, which stays set on the view model after the
 * method returns. The local loCloseLoading tracks whether this method still has to close the
 * loading overlay it opened. The finally block runs on every path, so the window always ends
 * enabled and focused.
 */
using CommunityToolkit.Mvvm.Input;
using Fleck;
using ValleVia.API.Object.Normal.Keycloak;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.Configurations;
using ValleVia.Configurations.OAuth;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Setting;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Auth.Logout;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Net.Mime;
using System.Threading.Tasks;
using System.Windows;
using System.Text.Json;
using System.IdentityModel.Tokens.Jwt;
using Windows.Security.Authentication.Web.Core;
using Windows.Storage;
using System.Security.Claims;
using System.Net.NetworkInformation;

#pragma warning disable IDE0300
#pragma warning disable IDE0090
#pragma warning disable IDE0028
#pragma warning disable IDE0059
#pragma warning disable CS8602
#pragma warning disable CS8605

namespace ValleVia.ViewModels.Controls.Auth.Login
{
    public partial class GPAMainLoginViewModel
    {
        /// <summary>
        /// The toolkit generates a RelayFaceLoginCommand property from this method; the command
        /// parameter arrives as obj and is forwarded unchanged to LoginCommand.
        /// </summary>
        [RelayCommand]
        private async Task RelayFaceLogin(object obj)
        {
            // Becomes true once the overlay is shown and goes back to false only when LoginCommand
            // takes over.
            var loCloseLoading = false;

            try
            {
                // UserConsentVerifier needs Windows 10 build 10240 or later; on older systems the
                // method only re-enables and focuses the window.
                if (OperatingSystem.IsWindowsVersionAtLeast(10, 0, 10240))
                {
                    var loUserConsentVerifierAvailability = await global::Windows.Security.Credentials.UI.UserConsentVerifier.CheckAvailabilityAsync();

                    // Any other availability value, such as no device, disabled by policy or not
                    // set up for the user, skips the prompt without showing a message.
                    if (loUserConsentVerifierAvailability == global::Windows.Security.Credentials.UI.UserConsentVerifierAvailability.Available)
                    {
                        var loUserConsentVerificationResult = await global::Windows.Security.Credentials.UI.UserConsentVerifier.RequestVerificationAsync("GoPaperless Agent passowrd manager and digital wallett");

                        switch (loUserConsentVerificationResult)
                        {
                            case global::Windows.Security.Credentials.UI.UserConsentVerificationResult.Verified:
                                // The overlay opens only after verification, so a cancelled or
                                // failed prompt never shows it.
                                await GPAHelper.ShowLoadingAsync();
                                loCloseLoading = true;
                                await GPASessionService.Instance.LoadSession(false);

                                // If either dependency is null, loCloseLoading is still true and
                                // the finally block closes the overlay.
                                if (_navigationService != null && SharedDataModel != null)
                                {
                                    SharedKeycloakUserInfo = await GPAOAuth2ReceiverV2.Instance.GetUserInfoAsync(true);
                                    // The username is assigned before IsSuccess is checked, so a
                                    // failed lookup still writes whatever PreferredUsername the
                                    // response holds.
                                    UsernameInput = SharedKeycloakUserInfo.PreferredUsername;

                                    if (SharedKeycloakUserInfo.IsSuccess == true)
                                    {
                                        // With no citizen id on the identity, the user is sent to
                                        // add one; loCloseLoading stays true, so the overlay
                                        // closes in finally.
                                        if (string.IsNullOrEmpty(SharedKeycloakUserInfo.Identity?.CitizenPid))
                                        {
                                            AddIdCardNumberCommand.Execute(null);
                                        }
                                        else
                                        {
                                            if (GPASessionService.Instance.SessionLoaded != null)
                                            {
                                                // The field is created lazily and then overwritten,
                                                // so values from an earlier login are replaced
                                                // rather than merged.
                                                if (_keycloakTokenObj == null)
                                                {
                                                    _keycloakTokenObj = new GPAKeycloakTokenObj();
                                                }

                                                // A null token falls back to empty strings, zero
                                                // expiry and the "Bearer" type; if SessionLoaded is
                                                // null, the field keeps its previous values.
                                                _keycloakTokenObj.AccessToken = GPASessionService.Instance.SessionLoaded.Token?.AccessToken ?? string.Empty;
                                                _keycloakTokenObj.RefreshToken = GPASessionService.Instance.SessionLoaded.Token?.RefreshToken ?? string.Empty;
                                                _keycloakTokenObj.ExpiresIn = GPASessionService.Instance.SessionLoaded.Token?.ExpiresIn ?? 0;
                                                _keycloakTokenObj.TokenType = GPASessionService.Instance.SessionLoaded.Token?.TokenType ?? "Bearer";
                                                _keycloakTokenObj.IdToken = GPASessionService.Instance.SessionLoaded.Token?.IdToken ?? string.Empty;
                                            }

                                            loCloseLoading = false;
                                            // Execute does not await the command, so the finally
                                            // block may run before the login finishes.
                                            LoginCommand.Execute(obj);
                                        }
                                    }
                                    else
                                    {
                                        // An error balloon appears only when the refresh token is
                                        // not expired and an internet connection is detected;
                                        // otherwise this failure is silent.
                                        if (!SharedKeycloakUserInfo.IsExpiredRefreshToken)
                                        {
                                            if (await GPAHelper.HasInternetAsync())
                                            {
                                                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], BalloonIcon.Error);
                                            }
                                        }
                                    }
                                }
                                break;

                            case global::Windows.Security.Credentials.UI.UserConsentVerificationResult.Canceled:
                                // A cancelled prompt leaves no message and no overlay.
                                break;

                            default:
                                // Covers every other result, such as a busy device or exhausted
                                // retries.
                                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgLoginWindowHelloFailed"], BalloonIcon.Error);
                                break;
                        }
                    }
                    else
                    {
                        GPAHelper.EnableWindow();
                        GPAHelper.WindowFocus();
                    }
                }
                else
                {
                    GPAHelper.EnableWindow();
                    GPAHelper.WindowFocus();
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
                // The one-second pause comes after logging and before the window is re-enabled;
                // the finally block then enables and focuses it again.
                await Task.Delay(1000);

                GPAHelper.EnableWindow();
                GPAHelper.WindowFocus();
            }
            finally
            {
                GPAHelper.EnableWindow();
                // Unlike the other paths, this focus call passes true.
                GPAHelper.WindowFocus(true);
                
                // The loading overlay is closed here when the refresh token is known to be
                // expired or when no follow-up command took it over; otherwise it stays open for
                // the command that runs next.
                if (loCloseLoading || (GPASessionService.Instance.RefreshTokenExpired.HasValue == true && GPASessionService.Instance.RefreshTokenExpired.Value == true))
                {
                    await GPAHelper.CloseLoadingAsync();
                }
            }
        }
    }
}
