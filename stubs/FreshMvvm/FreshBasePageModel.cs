// Stand-in for FreshMvvm's FreshBasePageModel (package FreshMvvm): the base of every page model.
// FreshPageModelResolver binds it to its page: CurrentPage, CoreMethods (navigation from that
// page), the page's Appearing and Disappearing, and Init with the data it was pushed with.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Navigation from this page model's page.</summary>
        public IPageModelCoreMethods CoreMethods { get; set; }

        /// <summary>The page that shows this page model.</summary>
        public Page CurrentPage { get; set; }

        /// <summary>The page model that pushed this one; it gets the data that this one pops with.</summary>
        public FreshBasePageModel PreviousPageModel { get; set; }

        /// <summary>Called once, after the page is made and before it is shown, with the pushed data.</summary>
        public virtual void Init(object initData)
        {
        }

        /// <summary>Called when a page pushed from here pops, with the data it pops with (or null).</summary>
        public virtual void ReverseInit(object returnedData)
        {
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e)
        {
        }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e)
        {
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Makes page show this page model and sends its Appearing and Disappearing here.</summary>
        internal void AttachTo(Page page)
        {
            CurrentPage = page;
            CoreMethods = new PageModelCoreMethods(page, this);
            page.BindingContext = this;
            page.Appearing += (sender, e) => ViewIsAppearing(sender, e);
            page.Disappearing += (sender, e) => ViewIsDisappearing(sender, e);
        }
    }
}
