using System;

namespace MobileClient.Annotations
{
    /// <summary>
    /// Razor attribute. Indicates that the marked method writes output. <br/>
    /// Works in CSHTML files and C# code within razor block.
    /// </summary>
    /// <seealso cref="RazorWriteMethodParameterAttribute"/>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RazorWriteMethodAttribute : Attribute { }
}
