/*
 * Holds two process-wide session values in static fields: an active flag and a status text.
 */
namespace App.Session
{
    internal class SessionState
    {
        #region Private Variables

        private static bool isActive;

        private static string statusText;

        #endregion Private Variables

        /// <summary>
        /// Runs once before first use, so readers see false and an empty string, not a null text,
        /// until a value is assigned.
        /// </summary>
        static SessionState()
        {
            IsActive = false;
            StatusText = string.Empty;
        }

        #region Getter / Setter

        public static bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        public static string StatusText
        {
            get { return statusText; }
            set { statusText = value; }
        }

        #endregion Getter / Setter
    };
} // namespace App.Session
