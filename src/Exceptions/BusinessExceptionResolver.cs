using System;

namespace Valritix.Auto.Exceptions
{
    /// <summary>
    /// 异常处理接口
    /// </summary>
    public interface IExceptionResolver
    {
        /// <summary>
        /// Returns whether this resolver takes the exception; see ExceptionResolver for the
        /// default.
        /// </summary>
        bool Entry(Exception ex);
        /// <summary>
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        int Resolve(Exception ex);
    }
    public interface IBusinessExceptionResolver : IExceptionResolver
    {
        /// <summary>
        /// 
        /// 业务异常的上级异常处理 使用隔离Model层
        /// It's means we should reject the Model calling the IExceptionResolved 
        /// helped oneself deal with ex which is not in our concern.
        /// 
        /// </summary>
        IExceptionResolver ModelExceptionResolver { get; set; }
    }
    /// <summary>
    /// T names the model-level resolver type; ModelExceptionResolverType exposes it so the matching
    /// ModelExceptionResolver can be created and assigned.
    /// </summary>
    public abstract class BusinessExceptionResolver<T> : ExceptionResolver, IBusinessExceptionResolver
        where T : IExceptionResolver
    {
        public IExceptionResolver ModelExceptionResolver { get; set; }

        public static Type ModelExceptionResolverType => typeof(T);
    }
}
