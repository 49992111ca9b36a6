/*
 * An exception with no message or data of its own, so it is told apart by its type alone.
 */
using System;

namespace NTDownload
{
    public class FileBeModifiedException :Exception
    {
        public FileBeModifiedException()
        {

        }
    }
}
