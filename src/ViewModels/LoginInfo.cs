/*
 * Holds the signed-in user's state for data binding: nickname, photo, login flag and subscription
 * end time. IsVip, ETime and ShowRenew are computed from EndTime and have no fields, so the
 * EndTime setter raises change notifications for all three by hand.
 */
using System;

namespace GifClient.ViewModels
{
    public class LoginInfo : Prism.Mvvm.BindableBase
    {
        public string Nickname
        {
            get => nickname;
            set => SetProperty(ref nickname, value);
        }

        public string UserPhoto
        {
            get => userPhoto;
            set => SetProperty(ref userPhoto, value);
        }

        public DateTime? EndTime
        {
            get => endTime;
            set
            {
                endTime = value;
                RaisePropertyChanged(nameof(EndTime));
                RaisePropertyChanged(nameof(IsVip));
                RaisePropertyChanged(nameof(ETime));
                RaisePropertyChanged(nameof(ShowRenew));
            }
        }

        /// <summary>
        /// A null end time gives the EndTime0 text, a year of exactly 2200 gives the EndTime1 text,
        /// and any other date is shown as a short date in the current culture.
        /// </summary>
        public string ETime
        {
            get
            {
                if (!EndTime.HasValue) return LanguageManager.CurrentLanguage["EndTime0"] as string;

                if (EndTime.Value.Year == 2200)
                    return LanguageManager.CurrentLanguage["EndTime1"].ToString();
                else
                    return EndTime.Value.ToShortDateString();
            }
        }

        public bool IsLogin
        {
            get => isLogin;
            set => SetProperty(ref isLogin, value);
        }

        public bool IsVip
        {
            get
            {
                if (EndTime == null)
                    return false;
                // This is true only while the end time is still later than the current UTC time.
                return EndTime.Value > DateTime.UtcNow;
            }
        }

        public bool ShowRenew
        {
            get
            {
                // This compares against the local date. An end in the year 2200 is later than
                // today plus 30 years, so it gives false, while a null end or one next year gives
                // true.
                return EndTime == null || EndTime.Value < DateTime.Today.AddYears(30);
            }
        }

        private string nickname;
        private string userPhoto;
        private DateTime? endTime;
        private bool isLogin;
    }
}
