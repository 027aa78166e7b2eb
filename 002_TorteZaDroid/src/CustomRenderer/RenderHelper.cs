/*
 * Shared static caches and image loading for the Android renderers. assignImage puts a picture
 * from a URI into an ImageView, answering from CachedBitmapsDictionary when it can. Otherwise it
 * records in ImageQueueDictionary the URL the view now waits for, keyed by the view's native
 * handle. It then downloads through the Forms image handlers, caches the result and shows it only
 * if the view still waits for that URL. The remaining methods decode bitmaps from a URL, an
 * embedded resource or a file on disk; a file is also shrunk and turned upright from its EXIF
 * orientation.
 */
using Android.Graphics.Drawables;
using Android.Webkit;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CP = TorteZa.Views.CommonPages;
using Xamarin.Forms.Platform.Android;
using System.Reflection;
using System.IO;
using Android.Graphics;
using Xamarin.Forms;
using Android.OS;
using Android.Content.Res;
using System.Collections.Concurrent;
using TorteZa.DAL;
using System.Linq;
using Plugin.Connectivity;

namespace TorteZa.Droid.CustomRenderer
{
    public class RenderHelper
    {
        /// <summary>
        /// Keyed by font asset file name and filled the first time a renderer asks for that name.
        /// </summary>
        public static Dictionary<string, Typeface> TypefaceCache = new Dictionary<string, Typeface>();
        /// <summary>
        /// Maps an ImageView's native handle to the one URL it should show. Only the latest request
        /// for each view is kept, so an older download that finishes late is not shown.
        /// </summary>
        public static ConcurrentDictionary<IntPtr, string> ImageQueueDictionary = new ConcurrentDictionary<IntPtr, string>();
        static object lockObject = new object();
        public static ConcurrentDictionary<string, PhotoCacheItem> CachedBitmapsDictionary = new ConcurrentDictionary<string, PhotoCacheItem>();

        /// <summary>
        /// ItemIndex counts insertions since the picture was cached: it is 1 when added and rises
        /// by 1 for each later new picture. Reading a cached picture does not reset it, so eviction
        /// goes by insertion age.
        /// </summary>
        public class PhotoCacheItem
        {
            public int ItemIndex;
            public Bitmap Image;
        }

        public static async void assignImage(ImageView imageView, Android.App.Activity context, Uri uri)
        {
            try
            {
                // No picture clears the view, and drops its pending download, so a reused view does
                // not keep the picture of the row it showed before.
                if (uri == null) { ImageQueueDictionary.TryRemove(imageView.Handle, out _); imageView.SetImageDrawable(null); return; }
                // A protocol-relative address starting with // gets its scheme prefix from
                // Constant.HttpsHttp.
                if (uri.OriginalString.StartsWith("//"))
                    uri = new Uri(Constant.HttpsHttp + uri.OriginalString);

                // When offline it shows the no-connection notice, waits 3 seconds and starts
                // again; the new call is not awaited, so this call ends at once.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    BaseDAL.NotifyNoConnection(false);
                    await Task.Delay(3000);
                    assignImage(imageView, context, uri);
                    return;
                }

                if (uri != null)
                {
                    if (ImageQueueDictionary.ContainsKey(imageView.Handle))
                    {
                        ImageQueueDictionary.TryRemove(imageView.Handle, out _);
                    }
                    // A cache hit is shown at once, and the view is left with no queued request.
                    if (CachedBitmapsDictionary.ContainsKey(uri.AbsoluteUri))
                    {
                        var cache = CachedBitmapsDictionary[uri.AbsoluteUri];
                        imageView.SetImageBitmap(cache.Image);
                        return;
                    }
                    else
                    {
                        ImageQueueDictionary.TryAdd(imageView.Handle, uri.AbsoluteUri);

                        // The continuation runs on the caller's synchronization context, so the
                        // view is updated on the same thread that called assignImage.
                        await GetBitmapAsync(new UriImageSource() { Uri = uri }, context).ContinueWith(t =>
                        {
                            Android.Graphics.Bitmap bitmap;
                            // A failed load falls back to the embedded no-photo image, and that
                            // placeholder is cached under the requested URL as well.
                            if (t.Result == null)
                            {
                                using (var stream = Assembly.GetAssembly(typeof(App)).GetManifestResourceStream(Constant.ImagePathNoPhotoBigM))
                                {
                                    bitmap = BitmapFactory.DecodeStream(stream);
                                }
                            }
                            else bitmap = t.Result;

                            if (bitmap != null)
                            {
                                lock (lockObject)
                                {
                                    // Another download of the same URL may have cached it first.
                                    // In that case the existing entry stays and only the view is
                                    // updated.
                                    if (!CachedBitmapsDictionary.ContainsKey(uri.AbsoluteUri))
                                    {
                                        var items = CachedBitmapsDictionary.Keys.ToList();
                                        foreach (var item in items)
                                        {
                                            CachedBitmapsDictionary[item].ItemIndex += 1;
                                        }


                                        // Each new picture ages every entry by 1, and entries past
                                        // 100 are dropped, so at most 100 remain. An entry reaches
                                        // 101 on the 100th later insertion and is removed in that
                                        // same step.
                                        var expiredKeys = CachedBitmapsDictionary.
                                                    Where(x => x.Value.ItemIndex > 100).
                                                    Select(x => x.Key).
                                                    ToList();
                                        foreach (var cachedItem in expiredKeys)
                                        {
                                            CachedBitmapsDictionary.TryRemove(cachedItem, out _);
                                        }

                                        CachedBitmapsDictionary.TryAdd(uri.AbsoluteUri, new PhotoCacheItem() { Image = bitmap, ItemIndex = 1 });
                                    }

                                    if (ImageQueueDictionary.ContainsKey(imageView.Handle))
                                    {
                                        // The bitmap is shown only if the view still waits for
                                        // this URL; a view that has moved on to another URL keeps
                                        // its newer request.
                                        if (uri.AbsoluteUri == ImageQueueDictionary[imageView.Handle])
                                        {
                                            imageView.SetImageBitmap(bitmap);
                                            ImageQueueDictionary.TryRemove(imageView.Handle, out _);

                                        }
                                    }
                                }
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                }
                else imageView.SetImageDrawable(null);
            }
            catch (Exception ex)
            {
                // Any error retries with the same arguments after 1 second, or after 4 seconds
                // when offline, for as long as the call keeps throwing.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    BaseDAL.NotifyNoConnection(false);
                    await Task.Delay(3000);
                }
                await Task.Delay(1000);
                assignImage(imageView, context, uri);
            }
        }



        /// <summary>
        /// Picks the Forms handler that matches the source type and lets it load the bitmap with
        /// the given context.
        /// </summary>
        public static async Task<Bitmap> GetBitmapAsync(ImageSource source, Android.Content.Context context)
        {
            return await GetHandler(source).LoadImageAsync(source, context);
        }


        public static async Task<Android.Graphics.Bitmap> GetImageBitmapFromUrlAsync(string url)
        {
            Bitmap imageBitmap = null;

            using (var httpClient = new System.Net.Http.HttpClient())
            {
                var imageBytes = await httpClient.GetByteArrayAsync(url);
                // An empty body gives null, and BitmapFactory also returns null for bytes it
                // cannot decode.
                if (imageBytes != null && imageBytes.Length > 0)
                {
                    imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                }
            }

            return imageBitmap;
        }



        public static Stream GetEmbeddedResourceStream(string resourceFileName)
        {
            // Looks the name up in the assembly that holds MenuPage2. The name must be the full
            // manifest resource name, and an unknown name gives null.
            return typeof(CP.MenuPage2).GetTypeInfo().Assembly.GetManifestResourceStream(resourceFileName);
        }

        #region private

        public static Bitmap LoadAndResizeBitmap(string fileName, int width, int height)
        {
            // First we get the the dimensions of the file on disk
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
            // With InJustDecodeBounds set, only the size is read and no pixels are allocated, so
            // the sample size can be chosen before the real decode.
            BitmapFactory.DecodeFile(fileName, options);

            // Next we calculate the ratio that we need to resize the image by
            // in order to fit the requested dimensions.
            int outHeight = options.OutHeight;
            int outWidth = options.OutWidth;
            int inSampleSize = 1;

            if (outHeight > height || outWidth > width)
            {
                // The shorter side is divided by its requested size, using integer division. A
                // 4000x3000 file asked for 800x600 gives 3000/600 = 5, which the decoder rounds
                // down to a power of two, 4, for a 1000x750 result. A file already within bounds
                // keeps 1.
                inSampleSize = outWidth > outHeight
                                   ? outHeight / height
                                   : outWidth / width;
            }

            // Now we will load the image and have BitmapFactory resize it for us.
            options.InSampleSize = inSampleSize;
            options.InJustDecodeBounds = false;
            Bitmap resizedBitmap = BitmapFactory.DecodeFile(fileName, options);

            Matrix matrix = new Matrix();

            var exif = new Android.Media.ExifInterface(fileName);

            var orientation = exif.GetAttribute(Android.Media.ExifInterface.TagOrientation);
            // "6" rotates 90 and "8" rotates -90. "1", "3", "0" (undefined) and a missing tag are
            // kept as they are. Any other value rotates 90.
            switch (orientation)
            {
                case "6":
                    matrix.PreRotate(90);
                    // The rotated copy has its width and height swapped; the matrix is disposed
                    // once it has been used.
                    resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, matrix, false);
                    matrix.Dispose();
                    matrix = null;

                    break;
                case "8":
                    matrix.PreRotate(-90);
                    resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, matrix, false);
                    matrix.Dispose();
                    matrix = null;

                    break;
                case null:
                case "0":
                case "1":
                    break;
                case "3":
                    break;
                default:
                    matrix.PreRotate(90);
                    resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, matrix, false);
                    matrix.Dispose();
                    matrix = null;
                    break;
            }

            return resizedBitmap;
        }

        /// <summary>
        /// Only Uri, file and stream sources get a handler; any other source returns null.
        /// </summary>
        private static Xamarin.Forms.Platform.Android.IImageSourceHandler GetHandler(ImageSource source)
        {
            Xamarin.Forms.Platform.Android.IImageSourceHandler returnValue = null;
            if (source is UriImageSource)
            {
                returnValue = new ImageLoaderSourceHandler();
            }
            else if (source is FileImageSource)
            {
                returnValue = new FileImageSourceHandler();
            }
            else if (source is StreamImageSource)
            {
                returnValue = new StreamImagesourceHandler();
            }
            return returnValue;
        }

        #endregion
    }



}
