/*
 * Installs, registers, unregisters and uninstalls an application URL protocol handler.
 */
namespace GitHub.Helpers
{
    public interface IUrlProtocolInstaller
    {
        void Install();
        void RegisterUrlProtocol();
        void UnRegisterUrlProtocol();
        void Uninstall();
    }
}
