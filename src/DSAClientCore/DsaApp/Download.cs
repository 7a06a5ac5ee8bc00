using System;
using System.Net;
using System.Threading.Tasks;

namespace DSAClientCore.DsaApp
{
    public static class Download
    {
        /// <summary>
        /// The content at an http(s) or file address
        /// </summary>
        public static async Task<byte[]> DownloadBinary(Uri uri)
        {
            using (var client = new WebClient())
            {
                return await client.DownloadDataTaskAsync(uri);
            }
        }
    }
}
