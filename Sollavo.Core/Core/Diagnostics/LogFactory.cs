/*
 * Creates an ILog named after the class that called GetCurrentClassLogger. It climbs out of
 * compiler-generated nested types, such as lambda closures and async state machines, up to the
 * type that contains them.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Sollavo.Core.Diagnostics
{
    public static class LogFactory
    {
        /// <summary>
        /// NoInlining keeps this method as its own stack frame, so StackFrame(1) reaches the real
        /// caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILog GetCurrentClassLogger()
        {
            var type = new StackFrame(1).GetMethod().DeclaringType;
            while (type.DeclaringType != null && type.IsDefined(typeof(CompilerGeneratedAttribute), false))
            {
                type = type.DeclaringType;
            }

            return new TraceLog(type.FullName);
        }
    }
}
