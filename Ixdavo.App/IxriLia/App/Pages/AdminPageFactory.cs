/*
 * Returns an AdminPage built by a static closure that must be assigned first.
 */
using System;

namespace IxriLia.App.Pages
{
    public class AdminPageFactory
    {
        public static Func<AdminPage> CreationClosure;

        public AdminPage GetDefault()
        {
            return CreationClosure();
        }
    }
}
