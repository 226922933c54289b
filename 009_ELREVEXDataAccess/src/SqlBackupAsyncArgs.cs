/*
 * Pairs an SMO Server with the Backup to run on it.
 */
using Microsoft.SqlServer.Management.Smo;
namespace ELREVEX.DataAccess
{
    class SqlBackupAsyncArgs
    {
        public Server Server;
        public Backup Backup;
    }
}
