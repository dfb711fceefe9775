/*
 * Tracks an app update's versions, size text and download progress for binding.
 */
namespace ValleVia.Models.Generals
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows.Media.Animation;
    using CommunityToolkit.Mvvm.ComponentModel;

    public partial class GPAUpdateAppModel : ObservableObject
    {
        [ObservableProperty]
        private string _currentVersion = string.Empty;

        [ObservableProperty]
        private string _newVersion = string.Empty;

        [ObservableProperty]
        private string _sizeText = string.Empty;

        // Giá trị phần trăm
        public double Percentage => TotalBytes > 0 ? Math.Round(BytesReceived * 100d / TotalBytes, 2) : 0;

        /// <summary>
        /// Both byte counts also notify Percentage. For example, 512 of 2048 bytes gives 25; a zero
        /// TotalBytes gives 0.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Percentage))]
        private long _bytesReceived = 0;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Percentage))]
        private long _totalBytes = 0;
    }

}
