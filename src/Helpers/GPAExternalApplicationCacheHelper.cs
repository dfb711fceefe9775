/*
 * Keeps one shared, observable list of up to three installed applications for WPF binding.
 * InitializeAsync fills it once, and RefreshAsync, exposed as a generated command, clears the
 * resolver cache and scans again. Both take the same one-permit semaphore, scan on pool threads
 * and replace the collection contents on the dispatcher. The scan looks for WINWORD.EXE,
 * FoxitPDFReader.exe and an Adobe reader at the same time, and adds EXCEL.EXE and POWERPNT.EXE
 * only when exactly one of those was found. HasApplications and ApplicationCount are re-raised
 * whenever the collection changes.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ValleVia.Helpers;

public partial class GPAExternalApplicationCacheHelper : ObservableObject
{
    /// <summary>
    /// Lazy builds the instance once, on first access to Instance, even under concurrent access.
    /// </summary>
    private static readonly Lazy<GPAExternalApplicationCacheHelper> _instance = new(() => new GPAExternalApplicationCacheHelper());
    /// <summary>
    /// One permit lets only one scan run at a time, whether it comes from initialization or
    /// refresh.
    /// </summary>
    private readonly SemaphoreSlim _initializeLock = new(1, 1);

    [ObservableProperty]
    private bool _isInitialized;

    [ObservableProperty]
    private bool _isInitializing;

    public static GPAExternalApplicationCacheHelper Instance => _instance.Value;

    public ObservableCollection<GPAApplicationInfo> Applications { get; } = new();

    public bool HasApplications => Applications.Count > 0;

    public int ApplicationCount => Applications.Count;

    private GPAExternalApplicationCacheHelper()
    {
        Applications.CollectionChanged += Applications_CollectionChanged;
    }

    public async Task InitializeAsync()
    {
        // A quick exit without the lock: a caller arriving during a scan returns at once and does
        // not wait, so it may still see an empty list.
        if (IsInitialized || IsInitializing)
            return;

        await _initializeLock.WaitAsync();

        try
        {
            // Checked again after the wait, because a scan that held the lock may have finished in
            // the meantime.
            if (IsInitialized)
                return;

            IsInitializing = true;

            var applications = await ScanApplicationsAsync();
            // The collection is bound to the UI, so it is replaced on the dispatcher thread; this
            // needs Application.Current to exist.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                Applications.Clear();
                foreach (var application in applications)
                {
                    Applications.Add(application);
                }

                IsInitialized = true;
            });
        }
        finally
        {
            // Cleared in the finally block so that a failed scan still releases the lock and
            // leaves IsInitialized false, and a later call can try again.
            IsInitializing = false;
            _initializeLock.Release();
        }
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        // Unlike InitializeAsync, there is no IsInitialized check, so a refresh always scans
        // again.
        if (IsInitializing)
            return;

        await _initializeLock.WaitAsync();

        try
        {
            IsInitializing = true;
            GPAApplicationInfoResolverHelper.ClearCache();

            var applications = await ScanApplicationsAsync();
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                Applications.Clear();
                foreach (var application in applications)
                {
                    Applications.Add(application);
                }

                IsInitialized = true;
            });
        }
        finally
        {
            IsInitializing = false;
            _initializeLock.Release();
        }
    }

    private static async Task<List<GPAApplicationInfo>> ScanApplicationsAsync()
    {
        // All three lookups start before any is awaited, so they run at the same time on the
        // thread pool.
        var wordTask = ResolveAsync("WINWORD.EXE");
        var foxitTask = ResolveAsync("FoxitPDFReader.exe");
        var adobeTask = ResolveAdobeAsync();

        var word = await wordTask;
        var foxit = await foxitTask;
        var adobe = await adobeTask;

        var result = new List<GPAApplicationInfo>();
        AddIfAvailable(result, word);
        AddIfAvailable(result, foxit);
        AddIfAvailable(result, adobe);

        if (result.Count == 0)
            return result;

        // With only one application found, two more are looked up so the list can still show up to
        // three.
        if (result.Count == 1)
        {
            foreach (var application in await Task.WhenAll(ResolveAsync("EXCEL.EXE"), ResolveAsync("POWERPNT.EXE")))
                AddIfAvailable(result, application);
        }

        // Duplicates are merged by executable path, ignoring case, or by name when the path is
        // blank; the first of each group is kept and the list is cut to three.
        return result
            .GroupBy(x => string.IsNullOrWhiteSpace(x.ExecutablePath)
                ? x.ExecutableName
                : x.ExecutablePath,
                StringComparer.OrdinalIgnoreCase)
            .Select(x => x.First())
            .Take(3)
            .ToList();
    }

    private static void AddIfAvailable(ICollection<GPAApplicationInfo> applications, GPAApplicationInfo application)
    {
        // Skips a null entry, which ResolveAdobeAsync returns when it finds neither program, and
        // any entry that has no icon.
        if (application is null || !application.IsApplicationFound || application.ApplicationIcon is null)
            return;

        applications.Add(application);
    }

    private static Task<GPAApplicationInfo> ResolveAsync(string executableName)
    {
        return Task.Run(() => GPAApplicationInfoResolverHelper.Resolve(executableName));
    }

    private static async Task<GPAApplicationInfo> ResolveAdobeAsync()
    {
        // Acrobat.exe is looked up only when AcroRd32.exe is missing or has no icon.
        var reader = await ResolveAsync("AcroRd32.exe");
        if (reader.IsApplicationFound && reader.ApplicationIcon is not null)
            return reader;

        var acrobat = await ResolveAsync("Acrobat.exe");

        return acrobat.IsApplicationFound && acrobat.ApplicationIcon is not null ? acrobat : null;
    }

    private void Applications_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        OnPropertyChanged(nameof(HasApplications));
        OnPropertyChanged(nameof(ApplicationCount));
    }
}
