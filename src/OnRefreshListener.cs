using System.Collections.Generic;

namespace Quaveno
{
    /// <summary>
    /// Told by the dashboard when a pull to refresh brings new lists.
    /// </summary>
    public interface OnRefreshListener
    {
        void onBreakingNewsRefreshed(List<News> breakingNews);
        void onLatestNewsRefreshed(List<News> latestNews);
    }
}
