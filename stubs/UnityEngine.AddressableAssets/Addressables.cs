// Stand-in for UnityEngine.AddressableAssets.Addressables: DownloadDependenciesAsync "downloads" StandInDownloadBytes
// (env ADDRESSABLES_SIZE) at StandInBytesPerSecond (env ADDRESSABLES_RATE) of frame time; a downloaded key is cached
// afterwards; StandInError (env ADDRESSABLES_ERROR) makes downloads fail with that message.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static long StandInDownloadBytes = ReadLong("ADDRESSABLES_SIZE", 48L * 1024 * 1024);
        public static long StandInBytesPerSecond = ReadLong("ADDRESSABLES_RATE", 8L * 1024 * 1024);
        public static string StandInError = Environment.GetEnvironmentVariable("ADDRESSABLES_ERROR");
        public static readonly HashSet<string> StandInDownloadedKeys = new HashSet<string>();

        static long ReadLong(string name, long fallback) => long.TryParse(Environment.GetEnvironmentVariable(name), out long v) ? v : fallback;

        /// <summary>
        /// Any key is accepted and nothing is fetched; only frame time moves the byte count, while
        /// Addressables resolves the key's bundles and fails on an unknown key. At the defaults, 48
        /// MiB at 8 MiB a second takes six seconds.
        /// </summary>
        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false)
        {
            var op = new StandInOperation();
            string name = key?.ToString() ?? "";
            op.totalBytes = StandInDownloadedKeys.Contains(name) ? 0 : StandInDownloadBytes;
            if (op.totalBytes <= 0 && StandInError == null) { op.Succeed(null); return new AsyncOperationHandle(op); }

            Action tick = null;
            tick = () =>
            {
                if (op.released) { Engine.OnFrame -= tick; return; }
                if (StandInError != null)
                    op.Fail(new Exception("Dependencies of '" + name + "' failed to download: " + StandInError));
                else
                {
                    op.downloadedBytes = Math.Min(op.totalBytes, op.downloadedBytes + (long)(StandInBytesPerSecond * (double)Time.unscaledDeltaTime));
                    if (op.downloadedBytes >= op.totalBytes) { StandInDownloadedKeys.Add(name); op.Succeed(null); }
                }
                if (op.IsDone)
                {
                    Engine.OnFrame -= tick;
                    if (autoReleaseHandle) op.released = true;
                }
            };
            Engine.OnFrame += tick;
            return new AsyncOperationHandle(op);
        }

        public static void Release(AsyncOperationHandle handle)
        {
            if (!handle.IsValid()) throw new Exception("Attempting to release an invalid operation handle");
            handle.op.released = true;
        }
    }
}
