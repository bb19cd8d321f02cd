// Stand-in for the ASCOM Platform's exception classes that the drivers throw.
using System;

namespace ASCOM
{
    /// <summary>
    /// ASCOM derives these from DriverException, with an error number; this stub uses plain
    /// Exception.
    /// </summary>
    public class NotConnectedException : Exception
    {
        public NotConnectedException() : base("The device is not connected") { }
    }

    public class PropertyNotImplementedException : Exception
    {
        public PropertyNotImplementedException(string propertyName, bool accessorSet)
            : base("Property " + propertyName + (accessorSet ? " write" : " read") + " is not implemented in this driver") { }
    }

    public class MethodNotImplementedException : Exception
    {
        public MethodNotImplementedException(string method) : base("Method " + method + " is not implemented in this driver") { }
    }

    public class ActionNotImplementedException : Exception
    {
        public ActionNotImplementedException(string message) : base(message) { }
    }
}
