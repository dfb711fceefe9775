/*
 * Holds the settings enums for notifications, invitations and members, nested in one class. Each
 * one puts its first member at 0, which is also the value an unset field reads as.
 */
using ValleVia.Helpers;

namespace ValleVia.Enums
{
    public class
        GPASettingsEnum
    {
        public enum NotifiationsType
        {
            /// <summary>
            /// ALL is 0, so a default NotifiationsType reads as ALL rather than as any single
            /// category.
            /// </summary>
            [GPALangDescriptionAttributeHelper ("ALL")] ALL = 0,
            [GPALangDescriptionAttributeHelper ("Invitations")] INVITATION = 1,
            [GPALangDescriptionAttributeHelper ("NotificationsCertTitle")] CERTIFICATE = 2,
            [GPALangDescriptionAttributeHelper ("System")] SYSTEM = 3,
            [GPALangDescriptionAttributeHelper ("Payments")] PAYMENTS = 4,
        }

        public enum NotifiationsDataType
        {
            /// <summary>
            /// What a notification's data is; BALANCE is also the default value 0.
            /// </summary>
            [GPALangDescriptionAttributeHelper ("BALANCE")] BALANCE = 0,
            /// <summary>
            /// PLAN and NEW_NOTIFICATIONS take the values 1 and 2 implicitly after BALANCE and
            /// carry no description attribute.
            /// </summary>
            PLAN,
            NEW_NOTIFICATIONS,
        }

        public enum InvitationsStatus
        {
            /// <summary>
            /// Explicit values from 0 keep each status's number fixed even if members are
            /// reordered.
            /// </summary>
            [GPALangDescriptionAttributeHelper ("Unknown")] UNKNOWN = 0,
            [GPALangDescriptionAttributeHelper ("Pending")] PENDING = 1,
            [GPALangDescriptionAttributeHelper ("Accepted")] ACCEPTED = 2,
            [GPALangDescriptionAttributeHelper ("Rejected")] REJECTED = 3,
            [GPALangDescriptionAttributeHelper ("Expired")] EXPIRED = 4,
            [GPALangDescriptionAttributeHelper ("Cancelled")] CANCELLED = 5,
        }

        public enum MemberStatus
        {
            [GPALangDescriptionAttributeHelper ("Unknown")] UNKNOWN = 0,
            [GPALangDescriptionAttributeHelper ("Active")] ACTIVE = 1,
            [GPALangDescriptionAttributeHelper ("Inactive")] INACTIVE = 2,
        }
    }
}
