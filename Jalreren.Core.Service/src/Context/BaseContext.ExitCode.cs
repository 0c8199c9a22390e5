namespace Jalreren.Core.Service.Context
{
    /// <summary>
    /// AsService parses it from the name of the service host's exit code.
    /// </summary>
    public enum ServiceExitCode
    {
        Ok = 0,

        AbnormalExit = 1
    }
}
