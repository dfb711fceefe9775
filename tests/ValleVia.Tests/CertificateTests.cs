/*
 * Drives the add-certificate view model over a shared dialog model, with no view. Setting the
 * provider, the package and the policy flag in turn shows how the filtered packages and CanAction
 * follow from them.
 */
using System.Collections.ObjectModel;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.ViewModels.Dialogs.Certificate;

namespace ValleVia.Tests;

/// <summary>
/// The certificate screen's steps below their views: adding a certificate.
/// </summary>
public class CertificateTests
{
    /// <summary>
    /// Builds a profile that carries only what the screen reads: the provider's name, the package's
    /// name and the price.
    /// </summary>
    private static GPAWorkflowCertProfileDataObj Profile(string provider, string package, double price) => new()
    {
        IssuingProvider = new() { Name = provider },
        CertificateProfile = new() { Name = package },
        TotalPrice = price,
    };

    [Fact]
    public void AddingACertificateTakesTheProvidersChosenPackageOnceThePolicyIsAccepted()
    {
        // Three profiles from two providers. "CA One" has two packages and "CA Two" has one.
        var dialog = new GPADialogActionCertSharedDataModel
        {
            CertificateProfiles = new ObservableCollection<GPAWorkflowCertProfileDataObj>
            {
                Profile("CA One", "1 year", 500000), Profile("CA One", "2 years", 900000), Profile("CA Two", "1 year", 0),
            },
        };
        // Constructing the view model fills CertificateProviders at once (353), one entry per
        // provider name in first-seen order, so "CA One" appears only once.
        var add = new GPAActionCertViewModel(null!, dialog);
        Assert.Equal(["CA One", "CA Two"], dialog.CertificateProviders!.Select(p => p.Name));

        // A provider with several packages leaves the package to the user.
        dialog.SelectedCertificateProvider = dialog.CertificateProviders![0];
        // Selecting a provider narrows FilteredCertificatePackages to that provider's profiles,
        // kept in their original order.
        Assert.Equal(["1 year", "2 years"], dialog.FilteredCertificatePackages!.Select(p => p.CertificateProfile.Name));
        Assert.Null(dialog.SelectedCertificatePackage);
        // CanAction needs both a chosen package and the policy to be accepted; the lines below
        // turn each on and off in turn.
        Assert.False(add.CanAction);
        add.CheckedPolicy = true;
        Assert.False(add.CanAction);
        dialog.SelectedCertificatePackage = dialog.FilteredCertificatePackages![1];
        Assert.True(add.CanAction);
        add.CheckedPolicy = false;
        Assert.False(add.CanAction);
    }
}
