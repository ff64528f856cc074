// Stand-in for the host's status bar service.
namespace Elrovia.Kernel.Services
{
    public interface IStatusInformationService
    {
        string StatusText { set; }
    }
}
