using System;

namespace MobileClient.Annotations
{
    /// <summary>
    /// Razor attribute. Indicates that the marked parameter is an output parameter. <br/>
    /// Works in CSHTML files except Layout pages. <br/>
    /// Has no affect on C# code in razor blocks - use <seealso cref="RazorWriteMethodAttribute"/> for that.
    /// </summary>
    /// <seealso cref="RazorWriteLiteralMethodAttribute"/>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class RazorWriteMethodParameterAttribute : Attribute { }
}
