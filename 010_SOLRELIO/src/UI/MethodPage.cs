using System;
using SOLRELIO.Common;

namespace SOLRELIO.UI
{
    /// <summary>
    /// The wizard buttons a page asks for (IWizard.SetButtonState).
    /// </summary>
    public enum MethodPageButtonState
    {
        None,
        Start,
        InnerPage,
        Running,
        RunningSuccess,
        Failed,
        Finish,
        Back,
        BackEnabledContinueDisabled,
        Beginning,
        Cancel,
        Close,
        Disabled,
        End,
        Next,
        NextFinish,
        NoButtons,
        Run
    }

    /// <summary>
    /// A wizard: shows one page at a time with Back/Next/Finish/Cancel buttons.
    /// </summary>
    public interface IWizard
    {
        void SetButtonState(MethodPageButtonState state);
    }

    /// <summary>
    /// The widget that hosts a wizard's pages.
    /// </summary>
    public interface IWizardContainer : IWizard
    {
    }

    /// <summary>
    /// One page of a wizard: told when it is entered, left and when the wizard's buttons are used.
    /// </summary>
    public interface IMethodPage : IDisposable
    {
        IWizard Wizard { get; set; }

        IWizardContainer WizardContainer { get; set; }

        IWidgetController Controller { get; set; }

        MethodPageDefinition PageDefinition { get; set; }

        void Enter();

        void ReEnter();

        void Leave();

        /// <summary>
        /// Next was pressed; the page calls <paramref name="callback"/> when the wizard may move on.
        /// </summary>
        void OnNext(LoadNextCallback callback);

        void OnBack();

        void OnFinish();

        void OnCancel();

        void WidgetClosing();
    }

    /// <summary>
    /// A wizard page without logic of its own: Next moves on at once. Pages with logic derive
    /// from it.
    /// </summary>
    public class MethodPage : IMethodPage
    {
        public IWizard Wizard { get; set; }

        public IWizardContainer WizardContainer { get; set; }

        public IWidgetController Controller { get; set; }

        public MethodPageDefinition PageDefinition { get; set; }

        public virtual void Enter()
        {
        }

        public virtual void ReEnter()
        {
        }

        public virtual void Leave()
        {
        }

        public virtual void OnNext(LoadNextCallback callback)
        {
            if (callback != null)
                callback();
        }

        public virtual void OnBack()
        {
        }

        public virtual void OnFinish()
        {
        }

        public virtual void OnCancel()
        {
        }

        public virtual void WidgetClosing()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Wizard = null;
                WizardContainer = null;
                Controller = null;
                PageDefinition = null;
            }
        }
    }
}
