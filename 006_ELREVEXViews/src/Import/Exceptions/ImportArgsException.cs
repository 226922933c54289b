/*
 * Internal exception that carries only a message and adds no data.
 */
using System;

namespace ELREVEX.Views.Import.Exceptions
{
    class ImportArgsException : Exception
    {
        public ImportArgsException(string message) : base(message)
        {

        }
    }
}
