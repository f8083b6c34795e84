using System;

namespace Valrovel.View
{
    /// <summary>
    /// What a screen shows in the persistent header while it is shown.
    /// </summary>
    public interface IHeaderData
    {
        string GetTitle(out bool localise);
        bool ShowResources();
    }

    /// <summary>
    /// What a screen's back and continue buttons in the persistent footer do; a null action hides
    /// the button.
    /// </summary>
    public interface IFooterData
    {
        Action BackAction();
        IFooterActionData ContinueAction();
    }

    /// <summary>
    /// The footer's continue button: its action, label tag and interactable test.
    /// </summary>
    public struct IFooterActionData
    {
        public Action action;
        public string tag;
        public Func<bool> isInteractable;
    }

    /// <summary>
    /// The persistent header element.
    /// </summary>
    public interface IHeader
    {
    }

    /// <summary>
    /// The persistent footer element.
    /// </summary>
    public interface IFooter
    {
    }

    /// <summary>
    /// An element that shows data given by the other elements of the view state.
    /// </summary>
    public interface IDataReceiver<T>
    {
        void SetData(T data);
    }
}
