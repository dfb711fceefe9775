/*
 * Holds two deep-link enums nested in one class. Neither assigns values, so each starts at 0 with
 * DEFAULT, which is also its default value.
 */
namespace ValleVia.Enums
{
    public class
        GPAServiceEnum
    {
        public enum DeeplinkState
        {
            DEFAULT,
            APP_ACTIONS,
            INFO,
            WARN,
            ERROR,
            WEB_LOGIN,
            PREPARE_WEB_LOGIN,
        }

        public enum DeeplinkCodeAction
        {
            DEFAULT,
            LOGIN_REQUIRED,
            NOTIFICATION,
        }
    }
}
