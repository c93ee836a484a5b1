using System;

namespace MobileClient.Annotations
{
    /// <summary>
    /// Razor attribute. Indicates that the marked method writes output. <br/>
    /// Works in CSHTML files except Layout pages. <br/>
    /// Has no affect on C# code in razor blocks - use <seealso cref="RazorWriteMethodAttribute"/> for that.
    /// </summary>
    /// <seealso cref="RazorWriteMethodParameterAttribute"/>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RazorWriteLiteralMethodAttribute : Attribute { }
}
