/*
 * ProgressData is a progress value with an optional context. ProgressObject computes Value by
 * calling a supplied function on every read and returns the supplied context. ProgressValue
 * returns a stored number that starts at 0.
 */
namespace DraroVia.Common.Progress
{
    public abstract class ProgressData
    {
        public abstract uint Value { get; }

        public virtual object Context { get; } = null;

        protected ProgressData() { }

    }

    public class ProgressValue : ProgressData
    {
        public override uint Value => _progressValue;
        private uint _progressValue = 0;


        public ProgressValue()
        {
        }
    }

    public class ProgressObject : ProgressData
    {
        private global::System.Func<uint> _progressValue;
        private object _progressContext;
        

        /// <summary>
        /// The function is called on every read, so the value can change between reads.
        /// </summary>
        public override uint Value => _progressValue();
        public override object Context => _progressContext;

        /// <summary>
        /// Create sets the private function and context through an object initializer, which works
        /// because it runs inside the class.
        /// </summary>
        public static ProgressObject Create(object data, global::System.Func<uint> progressValue)
        {
            return
            new ProgressObject
            {
                _progressContext = data,
                _progressValue = progressValue
            };
        }



        /// <summary>
        /// This constructor leaves the function unset, so Create is the way to get a usable
        /// instance.
        /// </summary>
        public ProgressObject()
        {
        }
    }
}
