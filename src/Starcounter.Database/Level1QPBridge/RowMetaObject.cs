/*
 * Supplies the dynamic binding for Row: reading a member compiles to a call of Row.GetValue with
 * the member name as a constant, guarded by a restriction on the row's runtime type. Setting a
 * member always throws NotSupportedException.
 */
using System.Dynamic;
using System.Linq.Expressions;

namespace Starcounter.Database.Level1QPBridge
{
    internal class RowMetaObject : DynamicMetaObject    
    {

        internal RowMetaObject(Expression parameter, Row value)
            : base(parameter, BindingRestrictions.Empty, value)
        {
        }

        public override DynamicMetaObject BindGetMember(GetMemberBinder binder)
        {
            Expression[] parameters = 
            {
                Expression.Constant(binder.Name)
            };

            // The expression is converted to LimitType before the call because the bound parameter
            // expression may be typed as object.
            return new DynamicMetaObject(
                Expression.Call(
                    Expression.Convert(Expression, LimitType),
                    typeof(Row).GetMethod(nameof(Row.GetValue)),
                    parameters
                ),
                BindingRestrictions.GetTypeRestriction(Expression, LimitType)
            );
        }

        public override DynamicMetaObject BindSetMember(SetMemberBinder binder, DynamicMetaObject value)
        {
            throw new System.NotSupportedException();
        }
    }
}
