/*
 * Groups three nested enums, each numbered from 1, so a default value of 0 matches no named
 * member.
 */
namespace ContextMenuVaultApp
{
    public class Enum
    {
        public enum Actions
        {
            /// <summary>
            /// Later members count up from 1, so WebURL is 2 and ContextFromEvent is 5.
            /// </summary>
            NoContextFromMenu = 1, WebURL, ContextFromMenu, NoContextFromEvent, ContextFromEvent
        }
        public enum Modules
        {
            DataExchange = 1, Integration, DatabaseFiles
        }

        public enum LoggerType
        {
            Debug = 1, Warning, Trace, Error, Fatal
        }

        public Enum()
        {

        }
    }
}
