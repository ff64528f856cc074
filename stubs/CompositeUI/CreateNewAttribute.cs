// Stand-in for the object builder's [CreateNew] marker: the work item's Items.Add creates the marked property's object.
using System;

namespace Microsoft.Practices.ObjectBuilder
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public class CreateNewAttribute : Attribute
    {
    }
}
