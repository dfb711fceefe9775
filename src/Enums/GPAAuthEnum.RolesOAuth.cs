/*
 * Holds the enums for account roles, plan tiers, enterprise membership, sign-in providers and
 * OAuth callback handling. Entries shown to users carry a GPALangDescriptionAttributeHelper key,
 * while identifier-like entries use a Description string.
 */
using ValleVia.Helpers;
using System.ComponentModel;

namespace ValleVia.Enums {
    public partial class GPAAuthEnum {
        /// <summary>
        /// UNKNOWN is value 0, so an unset UserRole reads as unknown.
        /// </summary>
        public enum UserRole {
            [GPALangDescriptionAttributeHelper("Unknown")]
            UNKNOWN,
            [GPALangDescriptionAttributeHelper("UserRolePersonal")]
            PERSONAL,
            [GPALangDescriptionAttributeHelper("UserRoleEnterprise")]
            ENTERPRISE
        }

        /// <summary>
        /// The two unprefixed members come first, then the PERSONAL_ and ENTERPRISE_ groups. Values
        /// follow declaration order, so inserting a member shifts the number of every later one.
        /// </summary>
        public enum UserRoleLevel {
            [GPALangDescriptionAttributeHelper("UserRoleLevelUnknown")]
            UNKNOWN_ROLE,
            [GPALangDescriptionAttributeHelper("UserRoleLevelNoPlan")]
            NO_PLAN,
            [GPALangDescriptionAttributeHelper("UserRoleLevelBasic")]
            PERSONAL_BASIC,
            [GPALangDescriptionAttributeHelper("UserRoleLevelPro")]
            PERSONAL_PROFESSIONAL,
            [GPALangDescriptionAttributeHelper("UserRoleLevelUnlimited")]
            PERSONAL_PAY_AS_YOU_SIGN,
            [GPALangDescriptionAttributeHelper("UserRoleLevelSmall")]
            ENTERPRISE_SMALL,
            [GPALangDescriptionAttributeHelper("UserRoleLevelMedium")]
            ENTERPRISE_MEDIUM,
            [GPALangDescriptionAttributeHelper("UserRoleLevelLarge")]
            ENTERPRISE_LARGE,
            [GPALangDescriptionAttributeHelper("UserRoleLevelExtraLarge")]
            ENTERPRISE_EXTRA_LARGE,
            [GPALangDescriptionAttributeHelper("UserRoleLevelPayAsYouSign")]
            ENTERPRISE_PAY_AS_YOU_SIGN,
        }

        public enum EnterpriseIndustry {
            [Description("None")]
            NONE,
            [Description("YT_GD")]
            YT_GD,
            [Description("TC_BH")]
            TC_BH
        }

        /// <summary>
        /// NONE, not UNKNOWN, is value 0 and therefore the default. INVITEE_OWNER and
        /// INVITEE_MANAGER have no attribute, so no description string is attached to them.
        /// </summary>
        public enum EnterpriseUserType {
            [Description("None")]
            NONE,
            [GPALangDescriptionAttributeHelper("Unknown")]
            UNKNOWN,
            [GPALangDescriptionAttributeHelper("AccountTypeUser")]
            USER,
            [GPALangDescriptionAttributeHelper("AccountTypeOwner")]
            OWNER,
            [GPALangDescriptionAttributeHelper("AccountTypeAdmin")]
            ADMIN,
            INVITEE_OWNER,
            INVITEE_MANAGER
        }

        /// <summary>
        /// The GOOGLE_ and MID_ variants are separate members, not flags meant to be combined.
        /// </summary>
        public enum OAuthProvider {
            GOOGLE_LOGIN,
            GOOGLE_PARSE_TOKEN,
            GOOGLE_LOGIN_MID,
            GOOGLE_PARSE_TOKEN_MID,
            MICROSOFT_LOGIN,
            FACEBOOK_LOGIN,
            GITHUB_LOGIN,
            VNEID_LOGIN,
            MID_LOGIN,
            MID_SIGN_UP,
            MID_SHARE_INFO
        }

        /// <summary>
        /// These are the two ways to receive the OAuth redirect: a listener on the local host or a
        /// custom URL protocol.
        /// </summary>
        public enum GPAOAuthReceiveMode {
            LOCAL_HOST_LISTENER,
            CUSTOM_PROTOCOL
        }

        public enum AccountSwitchRoleType {
            SWITCH_ACCOUNT,
            BY_NEW_PLAN,
            SWITCH_ACCOUNT_CAUSE_KICKED
        }
    }
}
