/*
 * Holds process-wide login state in static fields that all callers share, with no locking;
 * isLoggedIn starts false and decides whether the browser context menu offers a Logout entry.
 */
namespace PRIDALIN.WD
{
    static class Global
    {
        static bool _isLoggedIn = false; // Assume we are not logged in.
        static pageType _loginMode = pageType.MULTI_PAGE;

        public enum pageType
        {
            SINGLE_PAGE, MULTI_PAGE
        }

        public const string SINGLE_PAGE_LOGIN = "single-login-page";

        public static bool isLoggedIn
        {
            get { return _isLoggedIn; }
            set { _isLoggedIn = value; }
        }

        public static pageType loginMode
        {
            get { return _loginMode; }
            set { _loginMode = value; }
        }
    }
}
