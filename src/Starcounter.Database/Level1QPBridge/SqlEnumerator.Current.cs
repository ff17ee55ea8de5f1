using Starcounter.Query.Execution;
using Starcounter.QueryProcessor.Interfaces;

namespace Starcounter.Database.Level1QPBridge
{
    public partial class SqlEnumerator<T>
    {
        /// <summary>
        /// The current item as user code sees it: the database object behind a proxy, a
        /// <see cref="Row"/> for a row of several columns, otherwise the value itself.
        /// </summary>
        public T Current
        {
            get
            {
                var value = source.Current;
                if (value is IObjectSurrogate surrogate)
                    value = surrogate.RealObject;
                else if (value is RowImpl row)
                    value = new Row(row);
                return (T)value;
            }
        }
    }
}
