/*
 * Names the log targets; Log turns each member's name into a log file name via ToString, so
 * renaming a member sends its messages to a different file.
 */
namespace Ralnenex.Payclock.Logging
{
    public enum LoggingDestination
    {
        PayClockV6,
        FaceIN,
        AutoPolling,
        PC600Service,
        PC600Update,
        RTS,
        TerminalDiscovery,
        PayClockInstaller,
        RTSInstaller,
        PCClick,
        TerminalServiceProvider,
        DatabaseUpdater,
        RTS_UI,
        UpdateManager,
        FTMW,
        QuickbooksCommunicator,
        QuickbooksSync,
        PC100,
        WebMigration
    }
}
