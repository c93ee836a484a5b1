using System;

namespace MobileClient.Annotations
{
    /// <summary>
    /// Indicates that the marked method builds dynamic content. <br/>
    /// Allows IDE to correctly provide code insights on CSHTML files. <br/>
    /// Example: RazorHelperCommon.PropertyName(child, "GrandChild", (childProperty) => RazorWriteLiteral("Written by helper: " + childProperty))
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RazorHelperCommonAttribute : Attribute { }
}
