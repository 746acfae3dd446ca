/*
 * Factories for the welcome, main and login pages. Each GetDefault invokes a static closure that
 * must be assigned beforehand, and the login factory passes its success action to that closure
 * unchanged.
 */
using System;

namespace IxriLia.App.Pages
{
    public class WelcomePageFactory
    {
        public static Func<WelcomePage> CreationClosure;

        public WelcomePage GetDefault()
        {
            return CreationClosure();
        }
    }

    public class MainPageFactory
    {
        public static Func<MainMasterDetailPage> CreationClosure;

        public MainMasterDetailPage GetDefault()
        {
            return CreationClosure();
        }
    }

    public class LoginPageFactory
    {
        public static Func<Action, LoginPage> CreationClosure;

        public LoginPage GetDefault(Action successAction)
        {
            return CreationClosure(successAction);
        }
    }
}
