/*
 * Observable holder for identity data read from a card, the portrait included. Every field, the
 * dates among them, is a nullable string kept exactly as received, and the toolkit generator turns
 * each field into a change-notifying property.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Enums;
using log4net;

namespace ValleVia.Models.Auth
{
    public partial class GPAReadCardInformationModel : ObservableObject
    {
        /// <summary>
        /// The generated property keeps this spelling and is named Protrait.
        /// </summary>
        [ObservableProperty]
        private string? _protrait;
        [ObservableProperty]
        private string? _documentNumber;
        [ObservableProperty]
        private string? _fullName;
        [ObservableProperty]
        private string? _dateOfBirth;
        [ObservableProperty]
        private string? _gender;
        [ObservableProperty]
        private string? _permanentAddress;
        [ObservableProperty]
        private string? _currentAddress;
        [ObservableProperty]
        private string? _issueDate;
        [ObservableProperty]
        private string? _expiryDate;
    }
}
