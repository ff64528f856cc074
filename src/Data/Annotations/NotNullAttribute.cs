using System;

namespace Elrovia.Elster.Versendeliste.Data.Annotations
{
    /// <summary>
    /// Marks a parameter, field or property that must not be null (a hint for code analysis only).
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.ReturnValue)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
