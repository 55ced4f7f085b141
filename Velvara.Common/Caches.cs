/*
 * Wraps the application-wide ASP.NET cache (HttpRuntime.Cache) with key lookup, several insert
 * variants and a full clear. Every instance points at the same underlying cache, so a value stored
 * through one Caches object is visible through any other, and ClearCache empties it for all of
 * them. The insert overloads differ only in expiry: none, absolute, or sliding with a priority and
 * an optional file dependency.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
namespace Velvara.Common
{
    public class Caches
    {
        private Cache ObjCache  =HttpRuntime.Cache ;
        /// <summary>
        /// Minutes of sliding expiration used by the file-dependency and priority overloads; 720
        /// minutes keeps an item for 12 hours after its last access.
        /// </summary>
        private short TimeOut = 720;
        //索引
        public object this[string index]
        {
            get
            {
                return this.GetCache(index);
            }
            set
            {
                this.SetCache(index, value);
            }
        }


        public object GetCache(string CacheKey)
        {
            //缓存
          
            return ObjCache[CacheKey];  
        }



        public void SetCache(string CacheKey, Object CacheData)
        { 
            ObjCache.Insert(CacheKey, CacheData);
        }
        //设置记时
        public void SetCache(string CacheKey, Object CacheData, int TimeOuts)
        {
            // Absolute expiry: the item is dropped TimeOuts minutes after insertion, whether or
            // not it is read in between.
            ObjCache.Insert(CacheKey, CacheData, null, DateTime.Now.AddMinutes(TimeOuts), TimeSpan.Zero);
        }

        /// <summary>
        /// 带文件依赖
        /// </summary>
        /// <param name="CacheKey"></param>
        /// <param name="CacheData"></param>
        /// <param name="Files"></param>
        public void SetCache(string CacheKey, Object CacheData, string Files)
        {
            CacheDependency dep = new CacheDependency(Files, DateTime.Now);
            SetCache(CacheKey, CacheData, TimeOut, dep, CacheItemPriority.High );
        }
        public void SetCache(string CacheKey, Object CacheData, CacheItemPriority Priority)
        {
            SetCache(CacheKey, CacheData, TimeOut, null, Priority);
        }

        public void SetCache(string CacheKey, Object CacheData, int TimeOuts, CacheDependency CacheDep, CacheItemPriority Priority)
        {
            // Insert replaces any item already stored under the same key, and the item is also
            // removed early if the dependency reports a change.
            ObjCache.Insert(CacheKey, CacheData, CacheDep, DateTime.MaxValue, TimeSpan.FromMinutes(TimeOuts), Priority, null);
        }

        //清空缓存
        public void ClearCache()
        {

            System.Collections.IDictionaryEnumerator CacheEnum = ObjCache.GetEnumerator();
            while (CacheEnum .MoveNext ())
            {
                ObjCache.Remove(CacheEnum.Key.ToString());
            }
        }



    }
}
