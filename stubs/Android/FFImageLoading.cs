// Stand-in for FFImageLoading: loads an image URL with the configured HttpClient, decodes it and
// sets it on the view on the UI thread.
using System;
using System.IO;
using System.Net.Http;
using Android.Graphics;
using Android.Widget;

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public bool VerboseLogging { get; set; }
        public bool VerbosePerformanceLogging { get; set; }
        public bool VerboseMemoryCacheLogging { get; set; }
        public bool VerboseLoadingCancelledLogging { get; set; }
        public HttpClient HttpClient { get; set; }
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        internal Config.Configuration Config { get; private set; }

        public void Initialize(Config.Configuration configuration) { Config = configuration; }

        public TaskParameter LoadUrl(string url) { return new TaskParameter(this, url); }
    }

    public class TaskParameter
    {
        readonly ImageService service;
        readonly string url;

        internal TaskParameter(ImageService service, string url)
        {
            this.service = service;
            this.url = url;
        }

        public async void Into(ImageView imageView)
        {
            try
            {
                // Each call downloads the image again, with no memory or disk cache as the library
                // keeps, and a failure only writes to standard error and leaves the view as it
                // was.
                var bytes = await service.Config.HttpClient.GetByteArrayAsync(url);
                var bitmap = Bitmap.Decode(new MemoryStream(bytes));
                Android.Host.Phone.Current.Post(() => imageView.SetImageBitmap(bitmap));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("image " + url + ": " + e.Message);
            }
        }
    }
}
