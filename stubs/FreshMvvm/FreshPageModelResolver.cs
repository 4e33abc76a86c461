// Stand-in for FreshMvvm's FreshPageModelResolver (package FreshMvvm): makes the page for a page
// model. The page of XxxViewModel is the class XxxPage of the page model's assembly (in the same
// namespace, else in any). The page model comes from FreshIOC (a new one each time unless one is
// registered) and is bound to the page (see FreshBasePageModel), then Init gets the data.
using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace FreshMvvm
{
    public static class FreshPageModelResolver
    {
        public static Page ResolvePageModel<T>(object data = null) where T : FreshBasePageModel
        {
            return ResolvePageModel<T>(data, null);
        }

        internal static Page ResolvePageModel<T>(object data, FreshBasePageModel previousPageModel) where T : FreshBasePageModel
        {
            var pageType = FindPageType(typeof(T));
            var page = (Page)Activator.CreateInstance(pageType);
            var pageModel = FreshIOC.Container.Resolve<T>();

            pageModel.PreviousPageModel = previousPageModel;
            pageModel.AttachTo(page);
            pageModel.Init(data);
            return page;
        }

        private static Type FindPageType(Type pageModelType)
        {
            var name = pageModelType.Name;
            if (!name.EndsWith("ViewModel", StringComparison.Ordinal))
            {
                throw new InvalidOperationException(name + " does not end in ViewModel, so it names no page.");
            }
            var pageName = name.Substring(0, name.Length - "ViewModel".Length) + "Page";

            var candidates = pageModelType.Assembly.GetTypes()
                .Where(t => t.Name == pageName && typeof(Page).IsAssignableFrom(t) && !t.IsAbstract)
                .ToList();
            var found = candidates.FirstOrDefault(t => t.Namespace == pageModelType.Namespace)
                ?? candidates.FirstOrDefault();
            if (found == null)
            {
                throw new InvalidOperationException("No page " + pageName + " for " + name + " in " + pageModelType.Assembly.GetName().Name + ".");
            }
            return found;
        }
    }
}
