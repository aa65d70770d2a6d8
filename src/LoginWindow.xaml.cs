/*
 * Watches each browser navigation for a query carrying an authorization code, hands its value to
 * OnAuthCodeChange subscribers, then blanks the page and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using System.Web;

namespace zalreTec
{
    public partial class LoginWindow : Window
    {
        public event Action<string> OnAuthCodeChange;

        public LoginWindow()
        {
            InitializeComponent();
        }

        private void LoginBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // This only starts a new navigation to a blank page; the current navigation is not
            // cancelled.
            if (e.Uri.AbsoluteUri.Contains("/neWeb2/mobile/home.aspx"))
            {
                LoginBrowser.Navigate("about:blank");
            }

            // These are substring checks, so any query that contains response_type is skipped even
            // when it also contains code.
            if (e.Uri.Query.Contains("code") && !e.Uri.Query.Contains("response_type"))
            {
                if (OnAuthCodeChange != null)
                {
                    OnAuthCodeChange(HttpUtility.ParseQueryString(e.Uri.Query).Get("code"));
                }

                LoginBrowser.Navigate("about:blank");
                this.Close();
            }
        }
    }
}
