// Stand-in for the Composite UI smart part information (the title of a view).
namespace Microsoft.Practices.CompositeUI.SmartParts
{
    public interface ISmartPartInfo
    {
        string Title { get; }
    }

    public class SmartPartInfo : ISmartPartInfo
    {
        public string Title { get; set; }
    }
}
