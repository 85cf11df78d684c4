/*
 * Backs a generic message dialog: Text plus two optional buttons with settable captions, and OK
 * and close commands that set DialogResult to true or false. A property observer registered in the
 * constructor calls CloseAction on any non-null DialogResult, so the host must assign CloseAction
 * before either command runs.
 */
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace GifClient.ViewModels
{
    public class MsgViewModel : ViewModelBase
    {
        /// <summary>
        /// Invoked with no null check as soon as DialogResult becomes non-null.
        /// </summary>
        public Action CloseAction { get; set; }

        private bool? dialogResult;
        public bool? DialogResult
        {
            get => dialogResult;
            set => SetProperty(ref dialogResult, value);
        }
        private ReactiveCommand closeCmd;
        public ReactiveCommand CloseCmd
        {
            get => closeCmd ??= new ReactiveCommand().WithSubscribe(() =>
            {
                DialogResult = false;
            }).AddTo(Disposables);
        }
        private ReactiveCommand okCmd;
        public ReactiveCommand OkCmd
        {
            get => okCmd ??= new ReactiveCommand().WithSubscribe(() =>
            {
                DialogResult = true;
            }).AddTo(Disposables);
        }

        public MsgViewModel()
        {
            // The true argument pushes the current value on subscribing; that value is null at
            // construction, so CloseAction is not called then. Assigning the same result again
            // raises no change, so a repeated press after closing does nothing more.
            this.ObserveProperty(o => o.DialogResult, true)
                .Subscribe(x =>
                {
                    if (x != null)
                    {
                        CloseAction();
                    }
                }).AddTo(Disposables);
        }

        private string text = "";
        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }
        private string buttonText1 = "buttonText1";
        public string ButtonText1
        {
            get => buttonText1;
            set => SetProperty(ref buttonText1, value);
        }
        private string buttonText2 = "buttonText2";
        public string ButtonText2
        {
            get => buttonText2;
            set => SetProperty(ref buttonText2, value);
        }
        /// <summary>
        /// Both buttons start hidden, and the caller decides which to show.
        /// </summary>
        private bool buttonText1Show = false;
        public bool ButtonText1Show
        {
            get => buttonText1Show;
            set => SetProperty(ref buttonText1Show, value);
        }
        private bool buttonText2Show = false;
        public bool ButtonText2Show
        {
            get => buttonText2Show;
            set => SetProperty(ref buttonText2Show, value);
        }
    }
}
