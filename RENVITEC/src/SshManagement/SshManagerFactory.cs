/*
 * Creates managers that all share the one Linux configurator built with the factory.
 */
namespace SshManagement;

public class SshManagerFactory
{
    private ISshConfigurator _sshConfigurator;
    
    public SshManagerFactory()
    {
        _sshConfigurator = new LinuxSshConfigurator();
    }

    public ISshManager Create()
    {
        return new SshManager(_sshConfigurator);
    }
}
