using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Graphics;
using TorteZa.Droid.CustomRenderer;
using TorteZa.Interfaces;
using TorteZa.Models;
using TorteZa.ViewModels.CommonPages;
using Xamarin.Forms;
using Xamarin.InAppBilling;
using XLabs.Platform.Services.Media;

[assembly: Dependency(typeof(TorteZa.Droid.PlatformDependentServicesImpl))]
namespace TorteZa.Droid
{
    /// <summary>
    /// Google Play purchases of the "love" packages over the billing connection that MainActivity
    /// makes, and the turning of a picked photo before it is uploaded.
    /// </summary>
    public class PlatformDependentServicesImpl : IPlatformDependentServices
    {
        /// <summary>
        /// Made once per process by MainActivity.SetupInAppBilling; its BillingHandler is null until
        /// the service is connected.
        /// </summary>
        public static InAppBillingServiceConnection _serviceConnection;

        /// <summary>
        /// Passes a purchase to the payment screen, which credits it on the server and then marks it
        /// consumed. purchaseTime is in milliseconds since 1970-01-01 UTC.
        /// </summary>
        public static void notifyTopup(bool silent, string payload, string productId, string orderId, long purchaseTime, string token, string extra)
        {
            MessagingCenter.Send(MenuViewModel2.getMenu(), "TopupCompleted", new TopupResult
            {
                Silent = silent,
                Payload = payload,
                ProductId = productId,
                OrderId = orderId,
                PurchaseDateTime = DateTimeOffset.FromUnixTimeMilliseconds(purchaseTime).UtcDateTime,
                PurchaseToken = token,
                Extra = extra
            });
        }

        public bool isApplicationBroughtToBackground()
        {
            var info = new ActivityManager.RunningAppProcessInfo();
            ActivityManager.GetMyMemoryState(info);
            return info.Importance != Importance.Foreground;
        }

        public void markAllUnconsumedAsConsumed()
        {
            if (_serviceConnection == null || !_serviceConnection.Connected)
                return;
            foreach (var purchase in _serviceConnection.BillingHandler.GetPurchases(ItemType.Product))
                _serviceConnection.BillingHandler.ConsumePurchase(purchase.PurchaseToken);
        }

        public void markAsConsumed(string orderId)
        {
            if (_serviceConnection == null || !_serviceConnection.Connected)
                return;
            var purchase = _serviceConnection.BillingHandler.GetPurchases(ItemType.Product).FirstOrDefault(p => p.OrderId == orderId);
            if (purchase != null)
                _serviceConnection.BillingHandler.ConsumePurchase(purchase.PurchaseToken);
        }

        /// <summary>
        /// Starts buying the package "love" + volume (love5, love20, love50, love100) with the user
        /// id as payload, which the payment screen checks. The purchase itself arrives later through
        /// OnProductPurchased. Returns 0 when the purchase was started and 1 when the market cannot
        /// sell: not connected, or the package not offered.
        /// </summary>
        public int topupLovePackage(int volume, int userId)
        {
            var sku = "love" + volume;
            if (_serviceConnection == null || !_serviceConnection.Connected)
                return 1;
            var products = _serviceConnection.BillingHandler.QueryInventoryAsync(new List<string> { sku }, ItemType.Product).Result;
            if (products == null || !products.Any(p => p.ProductId == sku))
                return 1;
            _serviceConnection.BillingHandler.BuyProduct(sku, ItemType.Product, userId.ToString());
            return 0;
        }

        /// <summary>
        /// Saves the photo to a file, reads it back turned by its EXIF orientation and no larger than
        /// the screen, and returns it as JPEG.
        /// </summary>
        public Stream rotate(MediaFile mf)
        {
            var path = System.IO.Path.GetTempFileName();
            using (var file = File.Create(path))
                mf.Source.CopyTo(file);
            var bitmap = RenderHelper.LoadAndResizeBitmap(path, (int)AppHelper.ScreenSizePixels.Width, (int)AppHelper.ScreenSizePixels.Height);
            File.Delete(path);

            var stream = new MemoryStream();
            bitmap.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
            stream.Position = 0;
            return stream;
        }
    }
}
