/*
 * Holds either a value or, through the nested Failure type, a reason. A failure's Value stays
 * default(T), and a success's Reason stays null.
 */
namespace Sollavo.Core
{
    public class Result<T>
    {
        public Result(T value)
        {
            Value = value;
        }

        protected Result(string reason)
        {
            Reason = reason;
        }

        public T Value { get; private set; }

        public string Reason { get; private set; }

        public class Failure : Result<T>
        {
            public Failure(string reason) : base(reason)
            {
            }
        }
    }
}
