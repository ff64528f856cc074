// Stand-in for the host's print data interfaces (sections of named values).
using System.Collections.Generic;

namespace Elrovia.Print.Interfaces
{
    public interface INamedValue
    {
        string Name { get; }

        string GetFormattedValue();
    }

    public interface INamedValueCollection : IEnumerable<INamedValue>
    {
        int Count { get; }

        INamedValue this[string name] { get; }

        INamedValue this[int index] { get; }
    }

    public interface IDataElementCollection : IEnumerable<INamedValueCollection>
    {
        int Count { get; }
    }

    public interface ISection
    {
        string Name { get; }

        IDataElementCollection DataInformations { get; }

        INamedValueCollection DocumentInformations { get; }
    }
}
