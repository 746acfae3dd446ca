// Stand-in for the .NET Framework's System.Web.Services namespaces (ASMX web services). The app only
// imports them (GeolocationError.cs, Notification.cs) and calls nothing in them, so each holds one
// attribute type just so the namespace exists.
using System;

namespace System.Web.Services
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class WebServiceAttribute : Attribute
    {
    }
}

namespace System.Web.Services.Protocols
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SoapDocumentMethodAttribute : Attribute
    {
    }
}
