/*
 * Exception for a declined access; the one-argument form puts the given object name in front of
 * its message.
 */
using System;

namespace Valritix.Auto.Exceptions
{
    public class AccessDeclinedException : Exception
    {
        public AccessDeclinedException() : base("this access be declined")
        {
        }

        public AccessDeclinedException(string objectName) : base(objectName + " decline this access")
        {
        }
    }
}
