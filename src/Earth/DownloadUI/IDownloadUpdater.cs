/*
 * Contract for reporting a download's title message, progress, file count and completion to
 * whatever implements it.
 */
namespace Earth.DownloadUI
{
    public interface IDownloadUpdater
    {
        void UpdateTitle(string msgId);

        void UpdateProgress(float percent);

        void UpdateProgress(long size);

        void UpdateProgress(long size, long maxSize);

        void UpdateFileCount(long count);

        void UpdateFileCount(long count, long maxCount);

        void SetComplete();
    }
}
