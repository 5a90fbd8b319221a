using System;
using System.Collections.Generic;
using System.Collections;


namespace WindowsSyranexInstaller.src.com.SyriNia.Utils
{
    public class Analytics
    {
        /// <summary>
        /// This is off by default and shared by the whole process.
        /// </summary>
        public static bool CaptureData = false;
        private static Dictionary<String, Object> statistics = new Dictionary<string, object>();
        private static Queue<String> pagesViewed = new Queue<string>();

        /// <summary>
        /// Logs/Overrides a statistic using a key/value
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="eventValue"></param>
        /// <returns></returns>
        public static Boolean LogStatistic(String eventName, Object eventValue)
        {

            // A repeated key keeps only the latest value, and a null key throws.
            if (statistics.ContainsKey(eventName))
            {
                statistics[eventName] = eventValue;
            }
            else
            {
                statistics.Add(eventName, eventValue);
            }

            return true;
        }
        /// <summary>
        /// Sends Statistics
        /// </summary>
        /// <returns></returns>
        public static Boolean SendStatistics()
        {
            // Printing must come before the clear so the console shows this batch. The clear runs
            // even when capturing is off, so the batch is dropped unprinted.
            if (CaptureData) EnumStatistics();
            statistics.Clear();
            return true;
        }
        /// <summary>
        /// Enumerate everything that's in the stat bin
        /// </summary>
        /// <returns></returns>
        public static Boolean EnumStatistics()
        {
            // Logging a statistic during this loop throws.
            foreach (String s in statistics.Keys)
            {
                Console.WriteLine(String.Format("Statistic [{0}] = {1}", s, statistics[s].ToString()));
            }
            return true;
        }
        public static Boolean ClearStatistics()
        {
            statistics.Clear();
            return true;
        }

        /// <summary>
        /// Logs a page view
        /// </summary>
        /// <param name="pageType"></param>
        /// <returns></returns>
        public static Boolean LogPageView(String pageType)
        {
            pagesViewed.Enqueue(pageType);
            return true;
        }
        /// <summary>
        /// Sends page views
        /// </summary>
        /// <returns></returns>
        public static Boolean SendPageViews()
        {
            // The queue is emptied whether or not it was printed.
            if(CaptureData) EnumPageViews();
            pagesViewed.Clear();
            return true;
        }
        /// <summary>
        /// Enumrate what's in the page view queue
        /// </summary>
        /// <returns></returns>
        public static Boolean EnumPageViews()
        {
            // This lists pages in visit order, repeats included, and leaves the queue as it is.
            foreach(String s in pagesViewed)
            {
                Console.WriteLine("Visited: " + s);
            }
            return true;
        }
        public static Boolean ClearPageViews()
        {
            pagesViewed.Clear();
            return true;
        }
    }
}
