/*
 * Default resolver base: unless a subclass overrides them, Entry returns false and Resolve returns
 * -1.
 */
using System;

namespace Valritix.Auto.Exceptions
{
    public abstract class ExceptionResolver : IExceptionResolver
    {
        //keep silence:means return false
        public virtual bool Entry(Exception ex)
        {
            return false;
        }
        public virtual int Resolve(Exception ex)
        {
            return -1;
        }
    }
}
