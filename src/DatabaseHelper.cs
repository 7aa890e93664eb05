/*
 * Keeps one SQLite connection to news.db3 in the app's local data folder and gives each table the
 * same three calls: a check for rows, a delete of every row and an insert of one row. The
 * constructor opens the file and creates the tables, so an instance is ready at once, and each
 * later call runs straight on that one connection.
 */
using System;
using System.IO;
using SQLite;

namespace Quaveno
{
    /// <summary>
    /// The local copy of the feeds: one SQLite file in the app's data folder with a table each for
    /// the latest news, the categories, the banners and the social media links.
    /// </summary>
    public class DatabaseHelper
    {
        private SQLiteConnection database;

        public DatabaseHelper()
        {
            // SpecialFolderOption.Create makes the folder when it does not exist yet, so opening
            // the file works on a first run.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "news.db3");
            database = new SQLiteConnection(path);
            // CreateTable leaves a table that already exists, and its rows, in place, so stories
            // stored on an earlier run survive a restart.
            database.CreateTable<News>();
            database.CreateTable<Category>();
            database.CreateTable<BannerImage>();
            database.CreateTable<SocialMediaResponse>();
        }

        public bool isNewsTableEmpty()
        {
            return database.Table<News>().Count() == 0;
        }

        public void truncateNewsTable()
        {
            database.DeleteAll<News>();
        }

        public void insertIntoNewsTable(News news)
        {
            database.Insert(news);
        }

        public bool isCategoryTableEmpty()
        {
            return database.Table<Category>().Count() == 0;
        }

        public void truncateCategoryTable()
        {
            database.DeleteAll<Category>();
        }

        public void insertIntoCategoryTable(Category category)
        {
            database.Insert(category);
        }

        public bool isBannerTableEmpty()
        {
            return database.Table<BannerImage>().Count() == 0;
        }

        public void truncateBannerTable()
        {
            database.DeleteAll<BannerImage>();
        }

        public void insertIntoBannerTable(BannerImage bannerImage)
        {
            database.Insert(bannerImage);
        }

        public bool isSocialMediaTableEmpty()
        {
            return database.Table<SocialMediaResponse>().Count() == 0;
        }

        public void truncateSocialMediaTable()
        {
            database.DeleteAll<SocialMediaResponse>();
        }

        /// <summary>
        /// Only the link is kept, in the data property of a new SocialMediaResponse row.
        /// </summary>
        public void insertIntoSocialMediaTable(string link)
        {
            database.Insert(new SocialMediaResponse { data = link });
        }
    }
}
