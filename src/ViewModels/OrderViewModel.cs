/*
 * Backs the account and order panel. The constructor copies the user's profile from UserConfig,
 * wires close and logout, and starts a background load of the order list into Items. Any non-null
 * DialogResult calls CloseAction, which the caller sets after construction. Loading starts true
 * and is cleared once the load ends either way, and a failed load also sets DialogResult to false,
 * closing the panel.
 */
using GifClient.Util;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Reactive.Bindings.Notifiers;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Windows;

namespace GifClient.ViewModels
{
   public class OrderViewModel : ViewModelBase
   {
      public Action CloseAction { get; set; }

      private bool? dialogResult;
      public bool? DialogResult
      {
         get => dialogResult;
         set => SetProperty(ref dialogResult, value);
      }

      private bool loading = true;
      public bool Loading
      {
         get => loading;
         set => SetProperty(ref loading, value);
      }
      private string userPhoto = "";
      public string UserPhoto
      {
         get => userPhoto;
         set => SetProperty(ref userPhoto, value);
      }
      private string nickname ="";
      public string Nickname
      {
         get => nickname;
         set => SetProperty(ref nickname, value);
      }
      private DateTime? endTime;
      public DateTime? EndTime
      {
         get => endTime;
         set => SetProperty(ref endTime, value);
      }
      private bool isVip = false;
      public bool IsVip
      {
         get => isVip;
         set => SetProperty(ref isVip, value);
      }
      public ObservableCollection<Order> Items { get; } = new ObservableCollection<Order>();
      public ReactiveCommand LogoutCmd { get; }
      /// <summary>
      /// Deletes the stored config and publishes "logout", so MainViewModel resets its Login, then
      /// closes this panel.
      /// </summary>
      public void Logout()
      {
         UserConfig.Delete();
         MessageBroker.Default.Publish("logout");
         DialogResult = false;
      }
      private ReactiveCommand closeCmd;
      public ReactiveCommand CloseCmd
      {
         get => closeCmd ??= new ReactiveCommand().WithSubscribe(() =>
         {
            DialogResult = false;
         }).AddTo(Disposables);
      }
      public OrderViewModel()
      {
         // Because CloseAction is called with ?., a close raised before the host assigns it, such
         // as a fast load failure, is skipped.
         this.ObserveProperty(o => o.DialogResult, true)
            .Subscribe(x =>
            {
               if (x != null)
               {
                  CloseAction?.Invoke();
               }
            }).AddTo(Disposables);

         UserPhoto = UserConfig.Instance.Photo;
         Nickname = UserConfig.Instance.Nickname;
         IsVip = UserConfig.Instance.IsVip;
         EndTime = UserConfig.Instance.EndTime;
         LogoutCmd = new ReactiveCommand().WithSubscribe(() => Logout()).AddTo(Disposables);
         // Returns at once, and the fetch carries on in the background.
         LoadData();
      }
      private void LoadData()
      {
         // StartNew with an async lambda returns a task wrapping the inner task, and neither is
         // awaited; the try/finally inside the lambda is what clears Loading on the UI thread.
         Task.Factory.StartNew(async () =>
         {
            try
            {
               var url = $"{UrlHelp.BaseUrl}/api/v1/order";
               var headers = UrlHelp.GetHeaders(await UserConfig.Instance.GetAccessToken());

               #region 正式
               var txt = await UrlHelp.GetJsonAsync<string>(url, headers);
               var jsonDoc = JsonSerializer.Deserialize<JsonElement>(txt);
               // Expects {"status":200,"data":{"data":[...]}}. Any other status adds no orders and
               // throws nothing, leaving the panel open with an empty list.
               if (jsonDoc.TryGetProperty("status", out JsonElement statusElement) && statusElement.GetInt32() == 200)
               {
                  var data = jsonDoc.GetProperty("data").GetProperty("data");
                  foreach (var item in data.EnumerateArray())
                  {
                     var order = new Order();
                     // The product is the name of the first entry in "items"; a missing property
                     // or an empty items array throws and ends in the catch. ordered_at holds Unix
                     // seconds, and .DateTime gives UTC clock time with Kind Unspecified.
                     order.Product = item.GetProperty("items")[0].GetProperty("name").ToString();
                     order.No = item.GetProperty("number").ToString();
                     order.Payment = item.GetProperty("format_total").ToString();
                     order.Status = item.GetProperty("status").ToString();
                     order.OrderDate = DateTimeOffset.FromUnixTimeSeconds(item.GetProperty("ordered_at").GetInt64()).DateTime;
                     // Each order is added on the UI thread as it is parsed, because the bound
                     // ObservableCollection must change on the dispatcher.
                     Application.Current.Dispatcher.Invoke(() =>
                     {
                        Items.Add(order);
                     });
                  }
               }
               #endregion
            }
            catch (Exception e)
            {
               LogUtil.Error(e, "加载订单错误");
               Application.Current.Dispatcher.Invoke(() => DialogResult = false);
            }
            finally
            {
               Application.Current.Dispatcher.Invoke(() => Loading = false);
            }
         });
      }
      /// <summary>
      /// One row of the order list, filled only by LoadData.
      /// </summary>
      public class Order
      {
         public string No { get; set; }
         public string Product { get; set; }
         public string Payment { get; set; }
         public DateTime OrderDate { get; set; }
         public string Status { get; set; }
      }
   }
}
