using System;
using Ixdavo.Phone;

namespace Ixdavo.Tests.Support
{
    /// <summary>
    /// The one phone that runs inside the test process (the platform's state is static), for the
    /// tests that must call the app's own code: it starts once, against its own server.
    /// </summary>
    public static class InProcessPhone
    {
        private static readonly Lazy<PhoneSession> Session = new Lazy<PhoneSession>(() =>
        {
            var server = Server = new ServerProcess();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Dispose();
            Environment.SetEnvironmentVariable("IXDAVO_API", server.Address);
            Ixdavo.App.Data.Services.RestService.Host = server.Address;
            var phone = new PhoneSession(Build.TempDir());
            phone.Start();
            return phone;
        });

        public static PhoneSession Phone => Session.Value;

        /// <summary>The phone's server (once Phone has started it).</summary>
        public static ServerProcess Server { get; private set; }
    }
}
