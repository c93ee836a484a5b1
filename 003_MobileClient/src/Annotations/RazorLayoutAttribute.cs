using System;

namespace MobileClient.Annotations
{
    /// <summary>
    /// Indicates that the marked property is a Layout page used by Razor Pages(See https://docs.microsoft.com/en-us/aspnet/core/mvc/views/layout).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RazorLayoutAttribute : Attribute { }
}
