// Stand-in for the .NET Framework's remoting exception (System.Runtime.Remoting), which .NET 10 does not have.
using System;

namespace System.Runtime.Remoting
{
    public class ServerException : SystemException
    {
        public ServerException(string message)
            : base(message)
        {
        }
    }
}
