// Stand-in for Prism.Forms (Prism.Services.Dialogs), written for this project from its callers; not the maker's code.
using System;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Services.Dialogs
{
    /// <summary>
    /// Shows a registered dialog view over the current page: the page's Content is put into a
    /// <see cref="DialogContainer"/> together with a mask and the dialog, and put back when the dialog's
    /// IDialogAware raises RequestClose after it was opened (and CanCloseDialog agrees).
    /// </summary>
    public class DialogService : IDialogService
    {
        private readonly IContainerProvider _container;

        public DialogService(IContainerProvider container)
        {
            _container = container;
        }

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            try
            {
                parameters = parameters ?? new DialogParameters();
                var view = (View)_container.Resolve(typeof(View), name);
                var viewModelType = ViewModelLocationProvider.GetViewModelType(view.GetType());
                if (viewModelType != null) view.BindingContext = _container.Resolve(viewModelType);
                var dialogAware = view.BindingContext as IDialogAware ?? view as IDialogAware
                    ?? throw new InvalidOperationException($"The dialog '{name}' has no IDialogAware view model and is not one itself.");

                var page = PageUtilities.GetCurrentPage(Application.Current) as ContentPage
                    ?? throw new InvalidOperationException($"The dialog '{name}' needs a ContentPage to be shown over.");
                var dialogContainer = new DialogContainer(page, view);

                Action<IDialogParameters> close = result =>
                {
                    dialogContainer.Close();
                    dialogAware.OnDialogClosed();
                    callback?.Invoke(new DialogResult { Parameters = result ?? new DialogParameters() });
                };
                Action<IDialogParameters> requestClose = null;
                requestClose = result =>
                {
                    if (!dialogAware.CanCloseDialog()) return;
                    dialogAware.RequestClose -= requestClose;
                    close(result);
                };
                // The page going away (navigation destroys it) takes the dialog with it, closed without a result.
                dialogContainer.Dismiss = () =>
                {
                    dialogAware.RequestClose -= requestClose;
                    close(null);
                };
                // Shown, then heard and told it is open: a close asked for while opening closes it.
                dialogContainer.Open();
                dialogAware.RequestClose += requestClose;
                dialogAware.OnDialogOpened(parameters);
            }
            catch (Exception e)
            {
                callback?.Invoke(new DialogResult { Exception = e });
            }
        }
    }

    /// <summary>
    /// What a page shows while a dialog is open over it: the page's own content, a mask over it, and the
    /// dialog on top, centred. A page's Content being a DialogContainer means a dialog is open.
    /// </summary>
    public class DialogContainer : Grid
    {
        private readonly ContentPage _page;

        public DialogContainer(ContentPage page, View dialog)
        {
            _page = page;
            Dialog = dialog;
            Mask = new BoxView { BackgroundColor = Color.FromRgba(0, 0, 0, 0.5) };
            var maskStyle = DialogLayout.GetMaskStyle(dialog);
            if (maskStyle != null && maskStyle.TargetType.IsAssignableFrom(typeof(BoxView))) Mask.Style = maskStyle;
            dialog.HorizontalOptions = LayoutOptions.Center;
            dialog.VerticalOptions = LayoutOptions.Center;
            var relativeWidth = DialogLayout.GetRelativeWidthRequest(dialog);
            if (relativeWidth > 0 && page.Width > 0) dialog.WidthRequest = page.Width * relativeWidth;
        }

        /// <summary>The page's content under the dialog (itself a DialogContainer when dialogs are stacked).</summary>
        public View PageContent { get; private set; }

        public BoxView Mask { get; }

        public View Dialog { get; }

        /// <summary>Closes the dialog without a result, as when its page is destroyed.</summary>
        internal Action Dismiss { get; set; }

        internal void Open()
        {
            PageContent = _page.Content;
            _page.Content = this;
            if (PageContent != null) Children.Add(PageContent);
            Children.Add(Mask);
            Children.Add(Dialog);
        }

        /// <summary>Puts back what was under the dialog, also when a dialog opened later is still open above it.</summary>
        internal void Close()
        {
            var content = PageContent;
            Children.Clear();
            if (ReferenceEquals(_page.Content, this))
            {
                _page.Content = content;
                return;
            }
            for (var above = _page.Content as DialogContainer; above != null; above = above.PageContent as DialogContainer)
            {
                if (!ReferenceEquals(above.PageContent, this)) continue;
                above.Children.Remove(this);
                above.PageContent = content;
                if (content != null) above.Children.Insert(0, content);
                return;
            }
        }
    }
}
