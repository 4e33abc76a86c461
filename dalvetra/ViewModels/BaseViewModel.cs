using System;
using System.Linq.Expressions;
using FreshMvvm;

namespace dalvetra.ViewModels
{
    /// <summary>
    /// Page model base that raises property changes from an expression, so a renamed property
    /// cannot leave a stale name behind.
    /// </summary>
    public class BaseViewModel : FreshBasePageModel
    {
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }
    }
}
