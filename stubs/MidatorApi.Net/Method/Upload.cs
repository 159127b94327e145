// Stand-in for the photo service's client library: "uploads" a photo by copying it into the
// store's upload/<album id>/ folder, in chunks, off the UI thread.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using MidatorApi.Net.Model;

namespace MidatorApi.Net.Method
{
    public class UploadProgressEventArgs : EventArgs
    {
        public IPhoto Photo { get; set; }
        public int Progress { get; set; }
        public string Result { get; set; }
    }

    public class Upload
    {
        public const string UploadCanceled = "<result>canceled</result>";

        /// <summary>
        /// Set to stop the copy in progress; the partial file is removed.
        /// </summary>
        public static bool Canceled;

        private const int ChunkSize = 64 * 1024;

        private readonly string _folder;

        public event EventHandler<UploadProgressEventArgs> Progress;
        public event EventHandler<UploadProgressEventArgs> Completed;

        public Upload(string url)
        {
            _folder = API.LocalPath(url);
        }

        /// <summary>
        /// Progress and Completed are raised on the calling thread, through the BackgroundWorker.
        /// </summary>
        public void upload(IPhoto photo, string sessionId, NameValueCollection headers)
        {
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.DoWork += (sender, e) => e.Result = Copy(photo, headers["album_id"], worker);
            worker.ProgressChanged += (sender, e) =>
                Progress?.Invoke(this, new UploadProgressEventArgs { Photo = photo, Progress = e.ProgressPercentage });
            worker.RunWorkerCompleted += (sender, e) =>
                Completed?.Invoke(this, new UploadProgressEventArgs
                {
                    Photo = photo,
                    Progress = 100,
                    Result = e.Error != null ? ErrorResult(e.Error.Message) : (string)e.Result
                });
            worker.RunWorkerAsync();
        }

        private static string ErrorResult(string code)
        {
            return "<result>error</result><error_code>" + code + "</error_code>";
        }

        private string Copy(IPhoto photo, string albumId, BackgroundWorker worker)
        {
            string album = Path.Combine(_folder, albumId ?? "");
            if (albumId == null || !Directory.Exists(album))
            {
                return ErrorResult("album not found");
            }
            string target = Path.Combine(album, photo.PhotoFile.Name);
            var buffer = new byte[ChunkSize];
            using (FileStream input = photo.PhotoFile.OpenRead())
            {
                using (FileStream output = File.Create(target))
                {
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (Canceled)
                        {
                            break;
                        }
                        output.Write(buffer, 0, read);
                        worker.ReportProgress(input.Length == 0 ? 100 : (int)(input.Position * 100 / input.Length));
                    }
                }
            }
            if (Canceled)
            {
                File.Delete(target);
                return UploadCanceled;
            }
            return "<result>ok</result>";
        }
    }
}
