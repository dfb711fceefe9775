/*
 * Holds one signing session's data as observable properties, so bound views update when any value
 * changes. Countdown values change only through UpdateTrustedSICCountdown, which keeps the
 * seconds, the text and the running flag consistent. Read-only properties derive application info
 * from SourceAppName and map free-text algorithm names to constant identifiers.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Enums;
using ValleVia.Helpers;

namespace ValleVia.Models.Controls.TrustedSIC;

public partial class GPATrustedSICSharedDataModel: ObservableObject
{
    [ObservableProperty]
    private GPAGUIEnum.TrustedSICCurrentState _trustedSICCurrentState = GPAGUIEnum.TrustedSICCurrentState.WEBVIEW_MANAGEMENT;

    [ObservableProperty]
    private DateTime? _trustedSICSessionStartedTime = null;

    [ObservableProperty]
    private int _trustedSICTimeoutSeconds = 0;

    [ObservableProperty]
    private int _trustedSICRemainingSeconds = 0;

    [ObservableProperty]
    private string _trustedSICCountdownText = "00:00";

    [ObservableProperty]
    private bool _isTrustedSICCountdownRunning = false;

    [ObservableProperty]
    private Guid _trustedSICSessionId;

    [ObservableProperty]
    private string _requestId;

    [ObservableProperty]
    private string _sAD;

    [ObservableProperty]
    private Guid _pipeClientId;

    [ObservableProperty]
    private string _credentialId;

    [ObservableProperty]
    private string _hashDataToBeSign;

    [ObservableProperty]
    private string _sourceAppName;
    
    [ObservableProperty]
    private string _selectedCertTitle;

    [ObservableProperty]
    private string _alorithm;

    [ObservableProperty]
    private string _hashAlorithm;

    [ObservableProperty]
    private string _transactionCode;

    [ObservableProperty]
    private string _requestTime;

    [ObservableProperty]
    private string _signingTime;

    /// <summary>
    /// Stores the raw value but clamps it to zero for the text. For example, 125 gives "02:05" and
    /// running; -3 gives "00:00" and not running. Hours are not shown, so 3700 gives "01:40".
    /// </summary>
    public void UpdateTrustedSICCountdown(int remainingSeconds)
    {
        TrustedSICRemainingSeconds = remainingSeconds;
        var timeSpan = TimeSpan.FromSeconds(Math.Max(0, remainingSeconds));
        TrustedSICCountdownText = $"{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
        IsTrustedSICCountdownRunning = remainingSeconds > 0;
    }

    /// <summary>
    /// Resolves again on every read. When no match is found, the raw SourceAppName is used as the
    /// display name, and null becomes empty.
    /// </summary>
    public GPAApplicationInfo ApplicationInfo
    {
        get
        {
            var applicationInfo = GPAApplicationInfoResolverHelper.Resolve(SourceAppName);

            if (!applicationInfo.IsApplicationFound)
            {
                applicationInfo.ApplicationName = SourceAppName ?? string.Empty;
            }

            return applicationInfo;
        }
    }

    /// <summary>
    /// Tests run in order with case-sensitive Contains: empty gives empty, "ECD" wins over "RSA",
    /// and any other non-empty text, including "rsa", falls back to ECDSA.
    /// </summary>
    public string SignAlorithmOID
    {
        get
        {
            if (string.IsNullOrEmpty(Alorithm))
            {
                return string.Empty;
            }
            else if (Alorithm.Contains("ECD"))
            {
                return Constants.GPAAPIConstants.TrustedSICEndpoints.SIGN_ALGO_ECDSA;
            }
            else if (Alorithm.Contains("RSA"))
            {
                return Constants.GPAAPIConstants.TrustedSICEndpoints.SIGN_ALGO_RSA;
            }
            else return Constants.GPAAPIConstants.TrustedSICEndpoints.SIGN_ALGO_ECDSA;
        }
    }

    /// <summary>
    /// Order matters: "256" is tested first, so "SHA512/256" maps to SHA-256. SHA1 is tested before
    /// the longer digests, and unmatched non-empty text falls back to SHA-256.
    /// </summary>
    public string HashAlorithmOID
    {
        get
        {
            if (string.IsNullOrEmpty(HashAlorithm))
            {
                return string.Empty;
            }
            else if (HashAlorithm.Contains("256"))
            {
                return Constants.GPAAPIConstants.TrustedSICEndpoints.HASH_ALGO_SHA256;
            }
            else if (HashAlorithm.Contains("SHA1") || HashAlorithm.Contains("SHA-1"))
            {
                return Constants.GPAAPIConstants.TrustedSICEndpoints.HASH_ALGO_SHA1;
            }
            else if (HashAlorithm.Contains("224"))
            {
                return Constants.GPAAPIConstants.TrustedSICEndpoints.HASH_ALGO_SHA224;
            }
            else if (HashAlorithm.Contains("384"))
            {
                return Constants.GPAAPIConstants.TrustedSICEndpoints.HASH_ALGO_SHA384;
            }
            else if (HashAlorithm.Contains("512"))
            {
                return Constants.GPAAPIConstants.TrustedSICEndpoints.HASH_ALGO_SHA512;
            }
            else return Constants.GPAAPIConstants.TrustedSICEndpoints.HASH_ALGO_SHA256;
        }
    }
}
