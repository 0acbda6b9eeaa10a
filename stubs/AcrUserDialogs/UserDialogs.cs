// Stand-in for Acr.UserDialogs (not served here): only the progress dialogs the app uses.
// No native overlay: the shown dialogs are listed in UserDialogs.Shown (and Changed is raised),
// so the phone host can print them and run their cancel action.
namespace Acr.UserDialogs
{
    using System;
    using System.Collections.Generic;

    public enum MaskType
    {
        Black,
        Gradient,
        Clear,
        None
    }

    public class ProgressDialogConfig
    {
        public string Title { get; set; }

        public bool IsDeterministic { get; set; }

        public bool AutoShow { get; set; } = true;

        public MaskType MaskType { get; set; }

        /// <summary>
        /// No default here, so a cancel set without text has a null label; the library's config
        /// starts CancelText from its default text, Cancel.
        /// </summary>
        public string CancelText { get; set; }

        public Action OnCancel { get; set; }

        public ProgressDialogConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public ProgressDialogConfig SetIsDeterministic(bool isDeterministic)
        {
            IsDeterministic = isDeterministic;
            return this;
        }

        public ProgressDialogConfig SetAutoShow(bool autoShow)
        {
            AutoShow = autoShow;
            return this;
        }

        public ProgressDialogConfig SetMaskType(MaskType maskType)
        {
            MaskType = maskType;
            return this;
        }

        public ProgressDialogConfig SetCancel(string cancelText = null, Action onCancel = null)
        {
            CancelText = cancelText;
            OnCancel = onCancel;
            return this;
        }
    }

    /// <summary>
    /// The library's IProgressDialog also has PercentComplete and IsShowing; this stub's interface
    /// has only Title, Show and Hide, so IsDeterministic is stored but never acted on.
    /// </summary>
    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }

        void Show();

        void Hide();
    }

    public interface IUserDialogs
    {
        IProgressDialog Progress(ProgressDialogConfig config);
    }

    public class UserDialogs : IUserDialogs
    {
        private static readonly List<ProgressDialog> shown = new List<ProgressDialog>();

        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        /// <summary>Raised (on the calling thread) when a dialog is shown, hidden or retitled.</summary>
        public static event EventHandler Changed;

        /// <summary>The progress dialogs now on screen, oldest first.</summary>
        public static IReadOnlyList<ProgressDialog> Shown
        {
            get
            {
                lock (shown)
                {
                    return shown.ToArray();
                }
            }
        }

        public IProgressDialog Progress(ProgressDialogConfig config)
        {
            var dialog = new ProgressDialog(config);
            if (config.AutoShow)
            {
                dialog.Show();
            }

            return dialog;
        }

        internal static void SetShown(ProgressDialog dialog, bool isShowing)
        {
            lock (shown)
            {
                if (shown.Contains(dialog) == isShowing)
                {
                    return;
                }

                if (isShowing)
                {
                    shown.Add(dialog);
                }
                else
                {
                    shown.Remove(dialog);
                }
            }

            RaiseChanged();
        }

        internal static void RaiseChanged()
        {
            Changed?.Invoke(null, EventArgs.Empty);
        }
    }

    public class ProgressDialog : IProgressDialog
    {
        private readonly ProgressDialogConfig config;
        private string title;

        public ProgressDialog(ProgressDialogConfig config)
        {
            this.config = config;
            title = config.Title;
        }

        public string Title
        {
            get => title;
            set
            {
                title = value;
                if (IsShowing)
                {
                    UserDialogs.RaiseChanged();
                }
            }
        }

        public bool IsShowing { get; private set; }

        public MaskType MaskType => config.MaskType;

        /// <summary>Text of the cancel button, null when the dialog has none.</summary>
        public string CancelText => config.OnCancel == null ? null : config.CancelText;

        public void Show()
        {
            IsShowing = true;
            UserDialogs.SetShown(this, true);
        }

        public void Hide()
        {
            IsShowing = false;
            UserDialogs.SetShown(this, false);
        }

        /// <summary>The user taps the cancel button: the dialog closes and its cancel action runs.</summary>
        public void Cancel()
        {
            Hide();
            config.OnCancel?.Invoke();
        }

        public void Dispose()
        {
            Hide();
        }
    }
}
