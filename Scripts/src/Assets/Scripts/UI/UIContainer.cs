using System;
using Assets.Scripts.Riders;
using Assets.Scripts.Utils.Log;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// The ride's overlay: loading text, error dialog, pedaling notices. Nothing is drawn; the
    /// state is kept for whoever shows it.
    /// </summary>
    public class UIContainer : MonoBehaviourWithLog
    {
        private Action errorDialogClosed;

        public string ErrorDialogText { get; private set; }
        public bool Initialized { get; private set; }

        public void Initialize()
        {
            Initialized = true;
        }

        public void ShowLoadingInfoText(string text)
        {
            logger.Debug(text);
        }

        public void ShowErrorDialog(string text, Action onClose)
        {
            ErrorDialogText = text;
            errorDialogClosed = onClose;
            logger.Error(text);
        }

        /// <summary>
        /// The user closes the error dialog.
        /// </summary>
        public void CloseErrorDialog()
        {
            var onClose = errorDialogClosed;
            ErrorDialogText = null;
            errorDialogClosed = null;
            onClose?.Invoke();
        }

        public void OnPedalingChanged(object sender, PedalingChange change)
        {
            logger.Info("Pedaling " + change.ChangeType);
        }

        public void Destroy()
        {
            Initialized = false;
            ErrorDialogText = null;
            errorDialogClosed = null;
        }
    }
}
