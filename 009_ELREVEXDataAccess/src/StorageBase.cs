/*
 * Holds the Unity container shared by the storage classes and logs exceptions, optionally also
 * showing the message to the user.
 */
using System;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure;
using Unity;

namespace ELREVEX.DataAccess
{
    public class StorageBase
    {
        /// <summary>
        /// This field is static, so each new storage overwrites it, and every static storage method
        /// resolves its contexts from the most recently set container.
        /// </summary>
        public static IUnityContainer Container;

        public StorageBase(IUnityContainer container)
        {
            Container = container;
        }

        public static void LogException(Exception e, bool informUser = true)
        {
            Logger.WriteLine("Exception: " + e.StackTrace + " - " + e.Message, Infrastructure.Logging.LogCategory.Error);

            if (informUser)
            {
                User.Tell("Exception: " + e.Message, MessageTypes.Error, false);
            }
        }
    }
}
