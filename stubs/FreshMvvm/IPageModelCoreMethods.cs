// Stand-in for FreshMvvm's IPageModelCoreMethods (package FreshMvvm): the navigation that a page
// model starts from its own page.
using System.Threading.Tasks;

namespace FreshMvvm
{
    public interface IPageModelCoreMethods
    {
        /// <summary>Shows the page of a new T, made with data: modally, or on this page's navigation.</summary>
        Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel;

        Task PopPageModel(bool modal = false, bool animate = true);

        /// <summary>Closes this page and hands data to the ReverseInit of the page model shown again.</summary>
        Task PopPageModel(object data, bool modal = false, bool animate = true);

        /// <summary>Selects the tab whose page shows a T.</summary>
        Task SwitchSelectedTab<T>() where T : FreshBasePageModel;
    }
}
